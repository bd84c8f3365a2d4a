/*
 * A WebView client that lets a caller decide, per URL, whether the WebView should skip loading it.
 */
using System;
using Android.Graphics;
using Android.Webkit;

namespace PrileFen.App.Android.Common.WebKit
{
	public class Client : WebViewClient
    {
		public Func<string, bool> UrlLoadedHandler { get; set; }

        [Obsolete("deprecated")]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // With a handler set, its result is returned as is: true stops the WebView from
            // loading the URL. Otherwise the base WebViewClient decides.
            if (url != null && UrlLoadedHandler != null)
            {
                return UrlLoadedHandler(url);
            }
            return base.ShouldOverrideUrlLoading(view, url);
        }
    }
}
