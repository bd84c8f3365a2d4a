/*
 * Glide request listener that runs one action when a load ends, whether it succeeded or failed.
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
	private class RequestListener : Java.Lang.Object, IRequestListener, global::Android.Runtime.IJavaObject, System.IDisposable, IJavaPeerable
	{
		private readonly Action handler;

		public RequestListener(Action handler)
		{
			this.handler = handler;
		}

		public bool OnResourceReady(Java.Lang.Object? p0, Java.Lang.Object? p1, ITarget? p2, DataSource p3, bool p4)
		{
			handler.Invoke();
			// Returning false keeps Glide's normal handling, so the target still receives the
			// resource.
			return false;
		}

		public bool OnLoadFailed(GlideException? p0, Java.Lang.Object? p1, ITarget? p2, bool p3)
		{
			handler.Invoke();
			// Returning false lets Glide carry on with its normal failure handling; the handler
			// gets no signal that tells failure apart from success.
			return false;
		}
	}
}
