/*
 * Glide bitmap transformation that scales a bitmap to cover the requested size, as a centre crop
 * does, but picks the part that survives the crop from a focal point given as fractions of the
 * source width and height. Equals, GetHashCode and UpdateDiskCacheKey are all built from the fixed
 * id and the two focal coordinates. As a result, Glide treats two instances with equal coordinates
 * as the same cache entry.
 */
using Android.Graphics;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Resource.Bitmap;
using System;
using Math = System.Math;
using BitConverter = System.BitConverter;
using Encoding = System.Text.Encoding;

namespace PrileFen.App.Android.Common.Services.Imaging;

public partial class ImagingService
{
	private class FocalPointTransformation : BitmapTransformation
	{
		/// <summary>
		/// Fixed id that goes into both the hash string and the disk cache digest; idBytes holds
		/// its UTF-8 bytes, computed once.
		/// </summary>
		private static string id = "PrileFen.App.Android.Common.Services.Imaging.FocalPointTransformation";

		private static byte[] idBytes = Encoding.UTF8.GetBytes(id);

		private static Paint defaultPaint = new Paint(PaintFlags.FilterBitmap | PaintFlags.Dither);

		private readonly float focalPointX;

		private readonly float focalPointY;

		public FocalPointTransformation(double focalPointX, double focalPointY)
		{
			this.focalPointX = (float)focalPointX;
			this.focalPointY = (float)focalPointY;
		}

		public override int GetHashCode()
		{
			return $"{id}-{focalPointX}-{focalPointY}".GetHashCode();
		}

		public override bool Equals(Java.Lang.Object? obj)
		{
			return obj is FocalPointTransformation other && focalPointX == other.focalPointX && focalPointY == other.focalPointY;
		}

		public override void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest)
		{
			messageDigest.Update(idBytes);
			// The raw float bytes of each coordinate go into the digest, so a change in either one
			// gives a different disk cache key.
			messageDigest.Update(BitConverter.GetBytes(focalPointX));
			messageDigest.Update(BitConverter.GetBytes(focalPointY));
		}

		protected override Bitmap Transform(Bumptech.Glide.Load.Engine.BitmapRecycle.IBitmapPool pool, Bitmap inBitmap, int width, int height)
		{
			// A source that is already the target size is returned as is, with no focal
			// adjustment.
			if (inBitmap.Width == width && inBitmap.Height == height)
			{
				return inBitmap;
			}
			float scale;
			float dx;
			float dy;
			// Aspect ratios compared by cross-multiplying: when the source is relatively wider,
			// its height is matched and excess width is cropped; otherwise its width is matched
			// and excess height is cropped.
			if (inBitmap.Width * height > width * inBitmap.Height)
			{
				scale = (float)height / (float)inBitmap.Height;
				float scaledWidth = (float)inBitmap.Width * scale;
				float maxDx = 0f;
				float centeredStartX = (float)width * 0.5f;
				float minDx = (float)width - scaledWidth;
				float centeredEndX = minDx - centeredStartX;
				// Works out to width/2 - focalPointX*scaledWidth, which puts the focal point at
				// the output centre. Example: 200x100 into 100x100 gives scale 1 and scaledWidth
				// 200; focalPointX 0.5 gives -50, 0 gives 50 and 1 gives -150.
				dx = centeredStartX - focalPointX * (centeredStartX - centeredEndX);
				// Clamped to the range width - scaledWidth to 0, so the image always covers the
				// output; in the example 50 becomes 0 and -150 becomes -100.
				dx = Math.Min(maxDx, Math.Max(minDx, dx));
				dy = 0f;
			}
			else
			{
				scale = (float)width / (float)inBitmap.Width;
				float scaledHeight = (float)inBitmap.Height * scale;
				float maxDy = 0f;
				float centeredStartY = (float)height * 0.5f;
				float minDy = (float)height - scaledHeight;
				float centeredEndY = minDy - centeredStartY;
				dx = 0f;
				dy = centeredStartY - focalPointY * (centeredStartY - centeredEndY);
				dy = Math.Min(maxDy, Math.Max(minDy, dy));
			}
			Matrix matrix = new Matrix();
			matrix.SetScale(scale, scale);
			// Translation is applied after scaling and becomes whole pixels by adding 0.5 and
			// truncating.
			matrix.PostTranslate((int)(dx + 0.5f), (int)(dy + 0.5f));
			Bitmap.Config config = ((inBitmap.GetConfig() != null) ? inBitmap.GetConfig() : Bitmap.Config.Argb8888);
			Bitmap bitmap = pool.Get(width, height, config);
			TransformationUtils.SetAlpha(inBitmap, bitmap);
			// Drawing happens under Glide's bitmap drawable lock; the finally block releases it
			// even if drawing throws.
			TransformationUtils.BitmapDrawableLock.Lock();
			try
			{
				Canvas canvas = new Canvas(bitmap);
				canvas.DrawBitmap(inBitmap, matrix, defaultPaint);
				canvas.SetBitmap(null);
				return bitmap;
			}
			finally
			{
				TransformationUtils.BitmapDrawableLock.Unlock();
			}
		}
	}
}
