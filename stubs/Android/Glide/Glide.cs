// Stand-in for the Glide binding (Bumptech.Glide): a request keeps what it was given (the model:
// uri, resource id, bitmap; size and options) and, on Into, puts a drawable saying so into the
// ImageView and tells its listeners the resource is ready. Nothing is downloaded or decoded.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;

namespace Bumptech.Glide
{
    public static class Glide
    {
        public static RequestManager With(Context context) => new RequestManager();

        public static RequestManager With(AndroidX.Fragment.App.Fragment fragment) => new RequestManager();

        public static RequestManager With(View view) => new RequestManager();

        public static RequestManager With(Android.App.Activity activity) => new RequestManager();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string model) => new RequestBuilder(model);

        public RequestBuilder Load(Android.Net.Uri model) => new RequestBuilder(model);

        public RequestBuilder Load(Java.Lang.Integer model) => new RequestBuilder(model);

        public RequestBuilder Load(int resourceId) => new RequestBuilder(new Java.Lang.Integer(resourceId));

        public RequestBuilder Load(Bitmap bitmap) => new RequestBuilder(bitmap);

        public RequestBuilder Load(Drawable drawable) => new RequestBuilder(drawable);

        public RequestBuilder Load(Java.IO.File file) => new RequestBuilder(file);

        /// <summary>
        /// AsBitmap gives a builder with no model, and Into here still shows a drawable. In Glide
        /// it gives a bitmap request.
        /// </summary>
        public RequestBuilder AsBitmap() => new RequestBuilder(null);

        /// <summary>
        /// Clear does nothing in this stub, so a load already queued by Into still sets the image.
        /// Glide cancels the view's request and frees its resource.
        /// </summary>
        public void Clear(View view)
        {
        }

        public void Clear(ITarget target)
        {
        }
    }

    public class RequestBuilder : Java.Lang.Object
    {
        private readonly List<IRequestListener> listeners = new List<IRequestListener>();

        public RequestBuilder(Java.Lang.Object model)
        {
            this.Model = model;
        }

        public Java.Lang.Object Model { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public RequestBuilder Load(string model) => this.With(() => this.Model = model);

        public RequestBuilder Load(Android.Net.Uri model) => this.With(() => this.Model = model);

        private RequestBuilder With(Action change)
        {
            change();
            return this;
        }

        /// <summary>
        /// Options, caching, cropping, placeholders, error images, transforms and transitions are
        /// all ignored here. Glide applies them to the load and to the image it shows.
        /// </summary>
        public RequestBuilder Apply(BaseRequestOptions options) => this;

        public RequestBuilder SkipMemoryCache(bool skip) => this;

        public RequestBuilder SetDiskCacheStrategy(DiskCacheStrategy strategy) => this;

        public RequestBuilder CenterCrop() => this;

        public RequestBuilder CenterInside() => this;

        public RequestBuilder FitCenter() => this;

        public RequestBuilder CircleCrop() => this;

        public RequestBuilder DontAnimate() => this;

        public RequestBuilder Placeholder(int resourceId) => this;

        public RequestBuilder Placeholder(Drawable drawable) => this;

        public RequestBuilder Error(int resourceId) => this;

        /// <summary>
        /// The size is kept, but Into never uses it. Glide loads the image at this size.
        /// </summary>
        public RequestBuilder Override(int width, int height) => this.With(() =>
        {
            this.Width = width;
            this.Height = height;
        });

        public RequestBuilder Transform(params ITransformation[] transformations) => this;

        public RequestBuilder Transform(ITransformation transformation) => this;

        public RequestBuilder Transition(TransitionOptions options) => this;

        public RequestBuilder Listener(IRequestListener listener) => this.With(() =>
        {
            this.listeners.Clear();
            this.listeners.Add(listener);
        });

        public RequestBuilder AddListener(IRequestListener listener) => this.With(() => this.listeners.Add(listener));

        /// <summary>Shows the model in the view (on the next turn of the UI queue, as Glide would) and tells the listeners.</summary>
        public ViewTarget Into(ImageView view)
        {
            var target = new ImageViewTarget(view);
            var model = this.Model;
            Device.Current.Loop.Enqueue(() =>
            {
                // A null model reaches the listeners as a ready null drawable and then clears the
                // view. Glide reports it through OnLoadFailed instead.
                Drawable drawable = model switch
                {
                    Bitmap bitmap => new BitmapDrawable(view.Resources, bitmap),
                    Drawable given => given,
                    Java.Lang.Integer resourceId => new ResourceDrawable(resourceId.IntValue()),
                    null => null,
                    _ => new UriDrawable(model.ToString())
                };
                var handled = false;
                foreach (var listener in this.listeners)
                {
                    // DataSource is always Remote, the first-resource flag is always true, and
                    // OnLoadFailed is never called here. Glide reports where the resource really
                    // came from.
                    handled |= listener.OnResourceReady(drawable, model, target, DataSource.Remote, true);
                }
                if (!handled)
                {
                    view.SetImageDrawable(drawable);
                }
            });
            return target;
        }
    }

    public class GlideException : Java.Lang.Exception
    {
        public GlideException(string message) : base(message)
        {
        }
    }

    public abstract class TransitionOptions : Java.Lang.Object
    {
    }
}

namespace Bumptech.Glide.Load
{
    public sealed class DataSource : Java.Lang.Object
    {
        private DataSource()
        {
        }

        public static DataSource Local { get; } = new DataSource();

        public static DataSource Remote { get; } = new DataSource();

        public static DataSource MemoryCache { get; } = new DataSource();
    }

    public interface ITransformation : Android.Runtime.IJavaObject
    {
    }

    public interface IKey : Android.Runtime.IJavaObject
    {
        void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest);
    }
}

namespace Bumptech.Glide.Load.Engine
{
    public sealed class DiskCacheStrategy : Java.Lang.Object
    {
        private DiskCacheStrategy()
        {
        }

        public static DiskCacheStrategy None { get; } = new DiskCacheStrategy();

        public static DiskCacheStrategy All { get; } = new DiskCacheStrategy();

        public static DiskCacheStrategy Data { get; } = new DiskCacheStrategy();

        public static DiskCacheStrategy Resource { get; } = new DiskCacheStrategy();

        public static DiskCacheStrategy Automatic { get; } = new DiskCacheStrategy();
    }
}

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
    public interface IBitmapPool : Android.Runtime.IJavaObject
    {
        Bitmap Get(int width, int height, Bitmap.Config config);
    }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    using Bitmap = Android.Graphics.Bitmap;

    public abstract class BitmapTransformation : Java.Lang.Object, ITransformation, IKey
    {
        public abstract void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest);

        protected abstract Bitmap Transform(Bumptech.Glide.Load.Engine.BitmapRecycle.IBitmapPool pool, Bitmap toTransform, int outWidth, int outHeight);

        public virtual bool Equals(Java.Lang.Object obj) => ReferenceEquals(this, obj);
    }

    public static class TransformationUtils
    {
        public static Java.Util.Concurrent.Locks.ILock BitmapDrawableLock { get; } = new Java.Util.Concurrent.Locks.ReentrantLock();

        public static void SetAlpha(Bitmap inBitmap, Bitmap outBitmap)
        {
        }
    }
}

namespace Bumptech.Glide.Load.Resource.Drawable
{
    public class DrawableTransitionOptions : Bumptech.Glide.TransitionOptions
    {
        public static DrawableTransitionOptions WithCrossFade() => new DrawableTransitionOptions();

        public static DrawableTransitionOptions WithCrossFade(int duration) => new DrawableTransitionOptions();
    }
}

namespace Bumptech.Glide.Request
{
    public interface IRequestListener : Android.Runtime.IJavaObject
    {
        bool OnResourceReady(Java.Lang.Object resource, Java.Lang.Object model, Target.ITarget target, DataSource dataSource, bool isFirstResource);
        bool OnLoadFailed(GlideException e, Java.Lang.Object model, Target.ITarget target, bool isFirstResource);
    }

    public class BaseRequestOptions : Java.Lang.Object
    {
    }

    public class RequestOptions : BaseRequestOptions
    {
    }
}

namespace Bumptech.Glide.Request.Target
{
    public interface ITarget : Android.Runtime.IJavaObject
    {
    }

    public class ViewTarget : Java.Lang.Object, ITarget
    {
        public ViewTarget(View view)
        {
            this.View = view;
        }

        public View View { get; }
    }

    public class ImageViewTarget : ViewTarget
    {
        public ImageViewTarget(ImageView view) : base(view)
        {
        }
    }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
        private readonly System.Security.Cryptography.IncrementalHash hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);

        public void Update(byte[] input) => this.hash.AppendData(input);

        public byte[] Digest() => this.hash.GetHashAndReset();
    }
}

namespace Java.Util.Concurrent.Locks
{
    public interface ILock : Android.Runtime.IJavaObject
    {
        void Lock();
        void Unlock();
    }

    public class ReentrantLock : Java.Lang.Object, ILock
    {
        private readonly object gate = new object();

        public void Lock() => Monitor.Enter(this.gate);

        public void Unlock() => Monitor.Exit(this.gate);
    }
}
