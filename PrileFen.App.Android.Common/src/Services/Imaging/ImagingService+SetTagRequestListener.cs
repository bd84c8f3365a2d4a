/*
 * Glide request listener that, after a successful load, stores the model's string form in the
 * ImageView's tag, so callers can tell which image the view is showing.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Util;
using AndroidX.Fragment.App;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using PrileFen.App.Common.Services.Imaging;
using PrileFen.App.Common.Services.Vod;
using Java.Interop;
using Java.IO;
using Java.Lang;
using Svg.Skia;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks.Dataflow;
using Uri = Android.Net.Uri;
using XmlReader = System.Xml.XmlReader;

namespace PrileFen.App.Android.Common.Services.Imaging;

public partial class ImagingService
{
	private class SetTagRequestListener : Java.Lang.Object, IRequestListener, global::Android.Runtime.IJavaObject, System.IDisposable, IJavaPeerable
	{
		public bool OnResourceReady(Java.Lang.Object? p0, Java.Lang.Object? p1, ITarget? p2, DataSource p3, bool p4)
		{
			// p1 is the loaded model; only ImageView targets get a tag, and a null model sets the
			// tag to null.
			if (p2 is ImageViewTarget imageViewTarget)
			{
				((ViewTarget)imageViewTarget).View.Tag = ((p1 != null) ? new Java.Lang.String(p1.ToString()) : null);
			}
			return false;
		}

		public bool OnLoadFailed(GlideException? p0, Java.Lang.Object? p1, ITarget? p2, bool p3)
		{
			// A failed load leaves the tag as it was and lets Glide handle the error normally.
			return false;
		}
	}
}
