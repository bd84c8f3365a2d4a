// Stand-in for Android.Webkit: a WebView keeps its settings, its client and the address it shows;
// nothing is rendered. Loading an address is a plain GET off the UI thread that does not follow
// redirects: the redirect target is offered to the client's ShouldOverrideUrlLoading on the UI
// thread and, unless the client takes it, loaded the same way. CookieManager holds the cookies
// those requests send and receive.
using System.Net;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>True keeps the WebView from loading the address itself.</summary>
        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        internal CookieContainer Cookies { get; private set; } = new CookieContainer();

        [Obsolete("deprecated")]
        public void RemoveAllCookie() => this.Cookies = new CookieContainer();
    }

    public class WebView : ViewGroup
    {
        private WebViewClient client;

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The address of the page shown (the last one loaded or being loaded).</summary>
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            this.Url = url;
            _ = Task.Run(async () =>
            {
                string target;
                try
                {
                    using var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = CookieManager.Instance.Cookies };
                    using var http = new HttpClient(handler);
                    using var response = await http.GetAsync(url);
                    var location = response.Headers.Location;
                    if ((int)response.StatusCode / 100 != 3 || location == null)
                    {
                        return;
                    }
                    target = (location.IsAbsoluteUri ? location : new Uri(new Uri(url), location)).OriginalString;
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    // The page could not be reached: the WebView stays on the failed address.
                    return;
                }
                Device.Current.Loop.Enqueue(() =>
                {
#pragma warning disable CS0618
                    if (this.client?.ShouldOverrideUrlLoading(this, target) != true)
#pragma warning restore CS0618
                    {
                        this.LoadUrl(target);
                    }
                });
            });
        }
    }
}
