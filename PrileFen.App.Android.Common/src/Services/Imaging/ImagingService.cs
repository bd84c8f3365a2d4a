/*
 * Loads images into Android ImageViews for fragments through Glide, and renders SVG images to
 * bitmaps with its own memory and disk cache. URI and JPEG loads go straight to Glide, and the
 * view's tag records the model it shows, so a repeat request for that same model is skipped. SVG
 * loads are keyed by URI and size. Lookups and the pending-download table are handled one action
 * at a time on cacheActionBlock, while downloads run on downloadActionBlock. Each result returns
 * to cacheActionBlock, which notifies the waiters and stores the bitmap.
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
using SkiaSharp;
using Svg.Skia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Uri = Android.Net.Uri;
using XmlReader = System.Xml.XmlReader;

namespace PrileFen.App.Android.Common.Services.Imaging;

public partial class ImagingService : PrileFen.App.Common.Services.Imaging.ImagingService
{
	/// <summary>
	/// Supplies CacheDirectory for the disk cache.
	/// </summary>
	private readonly ImagingServiceOptions options;

	private readonly HttpClient httpClient;

	/// <summary>
	/// Parallelism 1, and ActionBlock awaits each async action before it starts the next, so
	/// downloadCompletionHandlers, md5 and the lazy creation of diskCache are only touched by one
	/// action at a time.
	/// </summary>
	private readonly ActionBlock<Func<Task>> cacheActionBlock;

	private readonly ActionBlock<Func<Task>> downloadActionBlock;

	/// <summary>
	/// Maps an SVG cache id to the handlers waiting on its download; when a key is present a
	/// download is already running, so repeat requests wait here instead of downloading again.
	/// </summary>
	private readonly Dictionary<string, List<Action<Bitmap>>> downloadCompletionHandlers;

	private readonly LruCache inMemoryCache;

	/// <summary>
	/// HashAlgorithm instances are not safe for concurrent use; this one is only used inside the
	/// two cache methods, which run within cacheActionBlock actions.
	/// </summary>
	private readonly MD5 md5;

	/// <summary>
	/// Created on first use by whichever cache method runs first, with a size argument of 52428800
	/// (50 × 1024 × 1024).
	/// </summary>
	private LanriLin.Cache.DiskLruCache? diskCache;

	private SetTagRequestListener setTagRequestListener;

	public ImagingService(ImagingServiceOptions options, HttpClient httpClient)
	{
		cacheActionBlock = new ActionBlock<Func<Task>>(async delegate (Func<Task> action)
		{
			await action();
		}, new ExecutionDataflowBlockOptions
		{
			MaxDegreeOfParallelism = 1
		});
		downloadActionBlock = new ActionBlock<Func<Task>>(async delegate (Func<Task> action)
		{
			await action();
		}, new ExecutionDataflowBlockOptions
		{
			MaxDegreeOfParallelism = 5
		});
		downloadCompletionHandlers = new Dictionary<string, List<Action<Bitmap>>>();
		md5 = MD5.Create();
		setTagRequestListener = new SetTagRequestListener();
		this.options = options;
		this.httpClient = httpClient;
		// One tenth of the maximum heap, in KB to match InMemoryCache.SizeOf; a 512 MB heap gives
		// 52428.
		inMemoryCache = new InMemoryCache((int)(Runtime.GetRuntime()!.MaxMemory() / 1024 / 10));
	}

	private async Task<Bitmap?> GetCachedSvgBitmapAsync(string id)
	{
		try
		{
			Bitmap bitmap = inMemoryCache.Get(id) as Bitmap;
			if (bitmap != null)
			{
				return bitmap;
			}
			// The disk file name is the uppercase hex MD5 of the id, 32 characters long.
			string fileName = string.Concat(from b in md5.ComputeHash(Encoding.UTF8.GetBytes(id))
				select b.ToString("X2"));
			if (diskCache == null)
			{
				diskCache = await Task.Run(() => LanriLin.Cache.DiskLruCache.Create(options.CacheDirectory, 52428800L));
			}
			Java.IO.File file = diskCache.Get(fileName);
			if (file == null)
			{
				return null;
			}
			// A disk hit is decoded and moved into the memory cache, so the next lookup for this
			// id is served from memory.
			bitmap = await BitmapFactory.DecodeFileAsync(file.AbsolutePath);
			inMemoryCache.Put(id, bitmap);
			return bitmap;
		}
		catch
		{
			// Any exception is reported as a miss, and the caller then downloads again.
			return null;
		}
	}

	private async Task SetCachedSvgBitmapAsync(string id, Stream data, Bitmap bitmap)
	{
		try
		{
			// The memory entry is stored first, so it is in place even if the disk write fails.
			inMemoryCache.Put(id, bitmap);
			string fileName = string.Concat(from b in md5.ComputeHash(Encoding.UTF8.GetBytes(id))
				select b.ToString("X2"));
			if (diskCache == null)
			{
				diskCache = await Task.Run(() => LanriLin.Cache.DiskLruCache.Create(options.CacheDirectory, 52428800L));
			}
			// The stream is copied in 1 MiB chunks to a temporary file, which goes to the disk
			// cache under the hashed name and is then deleted.
			Java.IO.File temporaryFile = Java.IO.File.CreateTempFile(fileName, null);
			using (FileOutputStream fileOutputStream = new FileOutputStream(temporaryFile))
			{
				byte[] writeBuffer = new byte[1048576];
				int read;
				while ((read = await data.ReadAsync(writeBuffer, 0, writeBuffer.Length)) > 0)
				{
					await fileOutputStream.WriteAsync(writeBuffer, 0, read);
				}
			}
			diskCache.Put(fileName, temporaryFile);
			temporaryFile.Delete();
		}
		catch
		{
		}
		finally
		{
			// The stream is disposed on every path, including when an exception was swallowed.
			data?.Dispose();
			data = null;
		}
	}

	public void LoadImage(Uri uri, double width, double height, Fragment fragment, ImageView imageView, bool transition)
	{
		if (fragment == null || imageView == null)
		{
			return;
		}
		// Only when the view already shows something: if its tag, set by setTagRequestListener
		// after a successful load, equals this URI, nothing happens; otherwise the old request,
		// drawable and tag are cleared.
		if (imageView.Drawable != null)
		{
			if (imageView.Tag is Java.Lang.String tag && tag.ContentEquals(new Java.Lang.String(uri.ToString())))
			{
				return;
			}
			{
				Glide.With(fragment).Clear((View)imageView);
				imageView.SetImageDrawable(null);
				((View)imageView).Tag = null;
			}
		}
		// URI loads bypass Glide's own memory and disk caches, are sized to the given dimensions
		// and are centre-cropped.
		RequestBuilder requestBuilder = Glide.With(fragment).Load(uri).SkipMemoryCache(skip: true)
			.SetDiskCacheStrategy(DiskCacheStrategy.None)
			.Override((int)width, (int)height)
			.CenterCrop();
		if (transition)
		{
			requestBuilder = requestBuilder.Transition(DrawableTransitionOptions.WithCrossFade());
		}
		requestBuilder.AddListener(setTagRequestListener);
		requestBuilder.Into(imageView);
	}

	/// <summary>
	/// Convenience overloads that pass no focal point and no transition.
	/// </summary>
	public void LoadImage(JpegImage image, double width, double height, Fragment fragment, ImageView imageView)
	{
		LoadImage(image, width, height, fragment, imageView, transition: false);
	}

	public void LoadImage(JpegImage image, double width, double height, Fragment fragment, ImageView imageView, bool transition)
	{
		LoadImage(image, width, height, fragment, imageView, null, null, transition);
	}

	public void LoadImage(JpegImage image, double width, double height, Fragment fragment, ImageView imageView, double? focalPointX, double? focalPointY)
	{
		LoadImage(image, width, height, fragment, imageView, focalPointX, focalPointY, transition: false);
	}

	public void LoadImage(JpegImage image, double width, double height, Fragment fragment, ImageView imageView, double? focalPointX, double? focalPointY, bool transition)
	{
		if (fragment == null || imageView == null)
		{
			return;
		}
		// SelectImage picks the URL for the requested size; when it returns none, the view is
		// emptied and nothing is loaded.
		string text = SelectImage(image, width, height);
		if (text == null)
		{
			Glide.With(fragment).Clear((View)imageView);
			imageView.SetImageDrawable(null);
			((View)imageView).Tag = null;
			return;
		}
		if (imageView.Drawable != null)
		{
			// Same skip check as the URI overload, compared against the selected URL.
			if (imageView.Tag is Java.Lang.String tag && tag.ContentEquals(new Java.Lang.String(text)))
			{
				return;
			}
			{
				Glide.With(fragment).Clear((View)imageView);
				imageView.SetImageDrawable(null);
				((View)imageView).Tag = null;
			}
		}
		RequestBuilder requestBuilder = Glide.With(fragment).Load(text).Override((int)width, (int)height);
		// Either coordinate alone turns on focal cropping, and the missing one defaults to 0.5,
		// the centre; with neither, a plain centre crop is used.
		if (focalPointX.HasValue || focalPointY.HasValue)
		{
			requestBuilder = requestBuilder.Transform(new FocalPointTransformation(focalPointX ?? 0.5, focalPointY ?? 0.5));
		}
		else
		{
			requestBuilder = requestBuilder.Transform(Array.Empty<ITransformation>()).CenterCrop();
		}
		if (transition)
		{
			requestBuilder = requestBuilder.Transition(DrawableTransitionOptions.WithCrossFade());
		}
		requestBuilder.AddListener(setTagRequestListener);
		requestBuilder.Into(imageView);
	}

	protected override SKPicture LoadSvg(XmlReader xmlReader)
	{
		return new SKSvg().Load(xmlReader);
	}

	/// <summary>
	/// Forwarding overloads; the Action variant wraps the handler so that it ignores the bitmap.
	/// </summary>
	public void LoadImage(SvgImage image, double width, double height, Fragment fragment)
	{
		LoadImage(image, width, height, fragment, null, null, transition: false);
	}

	public void LoadImage(SvgImage image, double width, double height, Fragment fragment, ImageView imageView)
	{
		LoadImage(image, width, height, fragment, imageView, null, transition: false);
	}

	public void LoadImage(SvgImage image, double width, double height, Fragment fragment, ImageView imageView, bool transition)
	{
		LoadImage(image, width, height, fragment, imageView, null, transition);
	}

	public void LoadImage(SvgImage image, double width, double height, Fragment fragment, ImageView imageView, Action completionHandler)
	{
		LoadImage(image, width, height, fragment, imageView, completionHandler: new Action<Bitmap>(delegate
		{
			completionHandler();
		}), transition: false);
	}

	public void LoadImage(SvgImage image, double width, double height, Fragment fragment, ImageView imageView, Action<Bitmap> completionHandler)
	{
		LoadImage(image, width, height, fragment, imageView, completionHandler, transition: false);
	}

	public void LoadImage(SvgImage image, double width, double height, Fragment fragment, Action<Bitmap> completionHandler)
	{
		LoadImage(image, width, height, fragment, null, completionHandler);
	}

	public void LoadImage(SvgImage image, double width, double height, Fragment fragment, ImageView imageView, Action<Bitmap> completionHandler, bool transition)
	{
		if (fragment == null)
		{
			return;
		}
		if (image == null || image.Uri == null)
		{
			if (imageView != null)
			{
				Glide.With(fragment).Clear((View)imageView);
				imageView.SetImageDrawable(null);
				((View)imageView).Tag = null;
			}
			return;
		}
		// Key for the caches and the download table, so each size is rendered and cached on its
		// own, for example {uri}-120-40 and {uri}-240-80.
		string id = $"{image.Uri}-{width}-{height}";
		// SVG loads have no tag-based skip: the view is always cleared and loaded again.
		if (imageView != null && imageView.Drawable != null)
		{
			Glide.With(fragment).Clear((View)imageView);
			imageView.SetImageDrawable(null);
			((View)imageView).Tag = null;
		}
		Action<Bitmap>? dispatchCompletionHandler = null;
		if (imageView != null)
		{
			// A new GUID tag marks this request; a later request on the same view replaces it, so
			// this request's result is dropped when it arrives.
			Java.Lang.String tag = new Java.Lang.String(System.Guid.NewGuid().ToString());
			((View)imageView).Tag = tag;
			dispatchCompletionHandler = delegate(Bitmap downloadedBitmap)
			{
				if (fragment != null && imageView != null)
				{
					// Posted to the fragment's view so the Glide call runs on the UI thread; if
					// there is no view, the fragment is not resumed or the tag has changed,
					// nothing is shown and completionHandler is not called.
					fragment.View?.Post(delegate
					{
						if (fragment.IsResumed && ((View)imageView).Tag == tag)
						{
							// The bitmap is already rendered at its final size, so Glide caching
							// is skipped and CenterInside fits it.
							RequestBuilder requestBuilder = Glide.With(fragment).Load(downloadedBitmap).SkipMemoryCache(skip: true)
								.SetDiskCacheStrategy(DiskCacheStrategy.None)
								.CenterInside();
							if (transition)
							{
								requestBuilder = requestBuilder.Transition(DrawableTransitionOptions.WithCrossFade());
							}
							if (completionHandler != null)
							{
								// The handler runs once Glide has finished displaying the bitmap,
								// whether that succeeded or failed.
								requestBuilder = requestBuilder.Listener(new RequestListener(delegate
								{
									completionHandler(downloadedBitmap);
								}));
							}
							requestBuilder.Into(imageView);
						}
					});
				}
			};
		}
		else
		{
			// Without a view, the bitmap goes straight to completionHandler on the UI thread, and
			// only while the fragment is resumed.
			dispatchCompletionHandler = delegate(Bitmap downloadedBitmap)
			{
				if (fragment != null)
				{
					fragment.View?.Post(delegate
					{
						if (fragment.IsResumed)
						{
							completionHandler?.Invoke(downloadedBitmap);
						}
					});
				}
			};
		}
		cacheActionBlock.Post(async delegate
		{
			Bitmap bitmap = await GetCachedSvgBitmapAsync(id);
			if (bitmap != null)
			{
				dispatchCompletionHandler?.Invoke(bitmap);
			}
			else
			{
				if (downloadCompletionHandlers.ContainsKey(id))
				{
					if (dispatchCompletionHandler != null)
					{
						downloadCompletionHandlers[id].Add(delegate(Bitmap downloadedBitmap)
						{
							dispatchCompletionHandler(downloadedBitmap);
						});
					}
				}
				else
				{
					// The first request for an id registers its waiter list before posting the
					// download, so later requests on cacheActionBlock join the list.
					downloadCompletionHandlers.Add(id, new List<Action<Bitmap>>());
					if (dispatchCompletionHandler != null)
					{
						downloadCompletionHandlers[id].Add(delegate(Bitmap downloadedBitmap)
						{
							dispatchCompletionHandler(downloadedBitmap);
						});
					}
					downloadActionBlock.Post(async delegate
					{
						Stream? imageStream = null;
						Bitmap? downloadedBitmap = null;
						try
						{
							// Fetches the SVG text, renders it to image data with SvgToPng at the
							// requested size and decodes it; the stream is rewound so the same
							// bytes can be written to disk.
							string svg = await httpClient.GetStringAsync(image.Uri);
							imageStream = SvgToPng(svg, width, height);
							downloadedBitmap = await BitmapFactory.DecodeStreamAsync(imageStream);
							imageStream.Seek(0L, SeekOrigin.Begin);
						}
						catch
						{
							imageStream?.Dispose();
							imageStream = null;
						}
						// Results go back through cacheActionBlock, so the waiter table is only
						// changed there.
						cacheActionBlock.Post(async delegate
						{
							List<Action<Bitmap>> list = downloadCompletionHandlers[id];
							// The entry is removed whether or not the download succeeded, so the
							// next request starts a fresh download; after a failure the waiters
							// are dropped without being called.
							downloadCompletionHandlers.Remove(id);
							if (downloadedBitmap != null)
							{
								foreach (Action<Bitmap> item in list)
								{
									item(downloadedBitmap);
								}
								// Waiters are notified before the disk write, so showing the image
								// does not wait for it.
								await SetCachedSvgBitmapAsync(id, imageStream!, downloadedBitmap);
							}
						});
					});
				}
			}
		});
	}

	/// <summary>
	/// The task completes only when completionHandler runs; if the handler is never called, the
	/// task stays pending.
	/// </summary>
	public Task LoadImageAsync(SvgImage image, double width, double height, Fragment fragment, ImageView imageView)
	{
		TaskCompletionSource<bool> source = new TaskCompletionSource<bool>();
		LoadImage(image, width, height, fragment, imageView, delegate()
		{
			source.SetResult(result: true);
		});
		return source.Task;
	}

	public void UnloadImage(Fragment fragment, ImageView imageView)
	{
		// The tag is cleared as well, so the next LoadImage for the same image is not skipped.
		if (fragment != null && imageView != null)
		{
			Glide.With(fragment).Clear((View)imageView);
			imageView.SetImageDrawable(null);
			((View)imageView).Tag = null;
		}
	}
}
