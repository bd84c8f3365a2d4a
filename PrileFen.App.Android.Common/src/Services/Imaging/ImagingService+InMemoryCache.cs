/*
 * LRU cache of bitmaps that counts their size in kilobytes of allocated memory and recycles each
 * bitmap as it leaves the cache.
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
	private class InMemoryCache : LruCache
	{
		public InMemoryCache(int maxSize)
			: base(maxSize)
		{
		}

		protected override int SizeOf(Java.Lang.Object key, Java.Lang.Object? value)
		{
			if (value != null && value is Bitmap bitmap)
			{
				// Size is in KB to match the KB limit that ImagingService passes in; a 4 MB bitmap
				// counts 4096, and non-bitmap values count 0.
				return bitmap.AllocationByteCount / 1024;
			}
			return 0;
		}

		protected override void EntryRemoved(bool evicted, Java.Lang.Object key, Java.Lang.Object? oldValue, Java.Lang.Object? newValue)
		{
			base.EntryRemoved(evicted, key, oldValue, newValue);
			// Runs on eviction and also when an entry is replaced or removed; the old bitmap's
			// pixel memory is released at once unless it is already recycled.
			if (oldValue != null && oldValue is Bitmap bitmap && !bitmap.IsRecycled)
			{
				bitmap.Recycle();
			}
		}
	}
}
