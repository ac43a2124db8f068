/*
 * Shows an image from a URL in an Android ImageView. Setting ImageUrl, whether directly, from XML
 * attributes or through an MvvmCross binding, cancels the earlier load, puts up a placeholder and
 * starts a background task. That task does one of three things: it raises events for an empty or
 * unchanged URL, shows an already cached file, or calls SetImageUrlAsync2. SetImageUrlAsync2 may
 * wait the throttle delay, then fetches the file through IImageCacheService and passes the bitmap
 * to OnImageChanged. OnImageChanged raises BeforeImageChanged, lets OnImageChanging swap the
 * drawable on the UI thread, raises AfterImageChanged and recycles the replaced bitmap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Valvonix.Lib.Services;
using Valvonix.Services;

namespace Valvonix.Droid.Lib.MvxUi
{
    /// <summary>
    /// Gives the Java peer class this name so layouts can refer to it.
    /// </summary>
    [Register("valvonix.droid.lib.mvxui.MvxImageView2")]
    public class MvxImageView2 : ImageView
    {
        /// <summary>
        /// Each instance takes the next number from this static counter; the id is used to tag
        /// trace and warning messages.
        /// </summary>
        private static int nextImageId = 1;
        public readonly int ImageId = nextImageId++;
        /// <summary>
        /// Resolved from the MvvmCross container when the view is constructed, so
        /// IImageCacheService has to be registered by then.
        /// </summary>
        private readonly IImageCacheService cacheService = Mvx.Resolve<IImageCacheService>();
        /// <summary>
        /// Source for the load in progress. Each SetImageUrl cancels it and replaces it, while the
        /// background work keeps its own reference, so older requests see a cancelled token.
        /// </summary>
        private CancellationTokenSource cancelLoad;
        /// <summary>
        /// Last requested URL. It is stored before loading starts, so ImageUrl reads back the new
        /// value at once; SetImageUrlAsync2 resets it to null when its load is cancelled.
        /// </summary>
        private string imageUrlLoading;

        /// <summary>
        /// Used when wrapping an existing Java object; it skips Init, so attributes are not read.
        /// </summary>
        protected MvxImageView2(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MvxImageView2(Context context) : base(context)
        {
            Init(context);
        }

        public MvxImageView2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public MvxImageView2(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context, attrs, defStyleAttr);
        }

        public MvxImageView2(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context, attrs, defStyleAttr, defStyleRes);
        }

        public event EventHandler<ImageEventArgs> BeforeImageChanged;

        public event EventHandler<ImageEventArgs> AfterImageChanged;

        public Action<MvxImageView2, Bitmap, ImageHelperState> BeforeImageChangedAction { get; set; }

        public Action<MvxImageView2, Bitmap, ImageHelperState> AfterImageChangedAction { get; set; }

        /// <summary>
        /// Delay in milliseconds before downloading a URL that the first cache lookup did not
        /// return. 0 disables both that lookup in SetImageUrl and the delay.
        /// </summary>
        public int ImageLoadThrottleMilliseconds { get; set; }
        /// <summary>
        /// Placeholder shown while a URL loads and when the cache returns no file; RecycleBitmap
        /// skips it, so it survives across loads.
        /// </summary>
        protected Bitmap DefaultThrottleImage { get; set; }
        /// <summary>
        /// Size of the last bitmap passed to OnImageChanging, recorded before PrepareImageAsync;
        /// the cache shortcut in SetImageUrl does not update it.
        /// </summary>
        public float ImageHeight { get; private set; }
        public float ImageWidth { get; private set; }

        public bool UseAspectFill { get; set; }
        /// <summary>
        /// DefaultShown while the placeholder is up, HttpImageShown once a loaded bitmap is shown
        /// or about to be; SetImageUrl uses it to decide whether a repeated URL must load again.
        /// </summary>
        public ImageHelperState ImageState { get; protected set; }
        public bool TraceEnabled { get; set; }
        /// <summary>
        /// When true, OnImageChanging cross-fades from the current drawable to a loaded HTTP image
        /// over 250 ms.
        /// </summary>
        public virtual bool AnimateTransition { get; set; }

        public string ImageUrl
        {
            get => imageUrlLoading;
            set
            {
                if (TraceEnabled)
                    Vap.Trace("MvxImageView2 ({0}) ImageUrl request received to set to {1}, currently is {2}", ImageId, value ?? "(null)", ImageUrl ?? "(null)");
                SetImageUrl(value);
                RequestLayout();
            }
        }

        /// <summary>
        /// Makes ImageUrl the default binding property for this view type, overwriting any earlier
        /// entry, so a binding that names no property targets ImageUrl.
        /// </summary>
        public static void Register(IMvxBindingNameRegistry registry)
        {
            registry.AddOrOverwrite(typeof(MvxImageView2), nameof(ImageUrl));
        }

        /// <summary>
        /// Shared constructor body: applies defaults first, then any styled attributes.
        /// </summary>
        private void Init(Context context, IAttributeSet attrs = null, int defStyleAttr = 0, int defStyleRes = 0)
        {
            InitializeImageHelper();

            if (attrs != null)
            {
                // Values are read by index within the MvxImageView2 styleable: 0 is the trace
                // flag, 1 the throttle and 2 the URL. Each falls back to the current value when
                // absent.
                using (TypedArray a = context.ObtainStyledAttributes(attrs, Jalvarex.Droid.Resource.Styleable.MvxImageView2, defStyleAttr, defStyleRes))
                {
                    TraceEnabled = a.GetBoolean(0, TraceEnabled);
                    ImageLoadThrottleMilliseconds = a.GetInt(1, ImageLoadThrottleMilliseconds);
                    // The URL is applied last so the trace flag and throttle read above already
                    // govern the first load. A missing attribute still runs SetImageUrl, and null
                    // to null counts as the same empty value, so no placeholder is set.
                    ImageUrl = a.GetString(2) ?? ImageUrl;
                }
            }
        }

        private void InitializeImageHelper()
        {
            AnimateTransition = false;
            ImageLoadThrottleMilliseconds = 0;
        }

        private void SetImageUrl(string value)
        {
            var previousUrl = imageUrlLoading;
            imageUrlLoading = value;
            var isEmpty = string.IsNullOrWhiteSpace(value);
            // Example: setting the URL already shown (state HttpImageShown), or going from null to
            // whitespace, is a same value; setting a URL whose load is still running is not, so
            // that load restarts.
            var isSameValue = (previousUrl == value && ImageState == ImageHelperState.HttpImageShown) || (isEmpty && string.IsNullOrWhiteSpace(previousUrl));
            // Only traced: the same URL requested again before its image was shown.
            var prematureLoadingRequest = previousUrl == value && !isSameValue;

            var shouldThrottle = false;
            var isSetFromCache = false;
            if (TraceEnabled)
            {
                Vap.Trace("MvxImageView2 ({0}) setting image url isEmpty={1} isSame={2} throttle={3} url='{4}' old='{5}'"
                    , ImageId, isEmpty, isSameValue, ImageLoadThrottleMilliseconds, value, previousUrl);
                if (prematureLoadingRequest)
                    Vap.Trace($"MvxImageView2 ({ImageId}) loading could be optimized");
            }

            // Cancelling first stops the earlier task, its throttle delay and any pending UI post
            // at their next check. The local cancel is captured, so the closures test this
            // request's token, not whatever cancelLoad holds later.
            cancelLoad?.Cancel();
            var cancel = cancelLoad = new CancellationTokenSource();

            // A new URL shows the placeholder at once with state DefaultShown; a same value keeps
            // the current image.
            if (!isSameValue)
                SetDefaultThrottleImage();

            #pragma warning disable 4014
            try
            {
                // Not awaited, so the setter returns at once. Passing the token means the task
                // never starts if a newer URL has already cancelled this one.
                Task.Run(async () =>
                {
#pragma warning restore 4014
                    if (!cancel.IsCancellationRequested)
                    {
                        // An empty URL loads nothing; marking it as set sends it to the event-only
                        // branch below with isEmpty true.
                        if (isEmpty)
                        {
                            isSetFromCache = true;
                        }
                        else if (ImageLoadThrottleMilliseconds != 0 && !isSameValue)
                        {
                            //check before doing the possibly lengthy throttling operation
                            var cachedFile = await cacheService.GetImageAsync(value, false, cancel.Token).ConfigureAwait(false);
                            if (cancel.IsCancellationRequested)
                                return;
                            // Nothing cached yet, so SetImageUrlAsync2 will wait the throttle
                            // delay before fetching.
                            if (cachedFile == null)
                            {
                                if (TraceEnabled)
                                    Vap.Trace("MvxImageView2 ({0}) throttling waiting for download", ImageId);
                                shouldThrottle = true;
                            }
                            else
                            {
                                // A cached file is decoded and shown here directly, bypassing
                                // SetImageUrlAsync2 and OnImageChanging.
                                var img = LoadBitmap(cachedFile);
                                if (cancel.IsCancellationRequested)
                                    return;
                                // An undecodable file only logs a warning; the null bitmap is
                                // still prepared and set.
                                if (img == null)
                                {
                                    Vap.Warn("MvxImageView2 ({0}) Can not find cached file {1}", ImageId, cachedFile);
                                }

                                if (TraceEnabled)
                                    Vap.Trace($"MvxImageView2 ({ImageId}) set from cache");
                                ImageState = ImageHelperState.HttpImageShown;
                                var prepared = await PrepareImageAsync(img).ConfigureAwait(false);
                                if (cancel.IsCancellationRequested)
                                    return;

                                // Runs on the UI thread. The old drawable and its bitmap are read
                                // before SetImage replaces them, so they can be recycled and
                                // disposed afterwards.
                                Action action = () =>
                                {
                                    if (cancel.IsCancellationRequested)
                                        return;
                                    if (TraceEnabled)
                                        Vap.Trace($"MvxImageView2 ({ImageId}) setting image on main thread");
                                    var oldDrawable = Drawable;
                                    var oldDrawableBitmap = (Drawable as BitmapDrawable)?.Bitmap;
                                    SetImage(prepared);
                                    RecycleBitmap(oldDrawableBitmap);
                                    oldDrawable?.Dispose();
                                    if (cancel.IsCancellationRequested)
                                        return;
                                    isSetFromCache = true;
                                    if (TraceEnabled)
                                        Vap.Trace($"MvxImageView2.SetImageUrlAsync2 ({ImageId}) is set from cache");
                                    
                                    // The null image makes OnImageChanged raise only
                                    // BeforeImageChanged, carrying the bitmap now on the view and
                                    // state HttpImageShown.
                                    if (BeforeImageChanged != null || AfterImageChanged != null)
                                    {
                                        try
                                        {
                                            Task.Run(() => OnImageChanged(cancel.Token, null), cancel.Token);
                                        }
                                        catch (TaskCanceledException)
                                        {
                                        }
                                    }
                                };
                                // With no Handler (the view is not attached to a window) the
                                // action runs on the current thread.
                                if (Handler == null)
                                    action();
                                else
                                    Handler.Post(action);
                                return;
                            }
                        }
                    }
                    else
                        return;

                    // isSetFromCache can only be true here for an empty URL, since the cache
                    // branch returns. Both cases just raise events: state DefaultShown for empty,
                    // HttpImageShown for an unchanged URL.
                    if (isSameValue || isSetFromCache)
                    {
                        if (TraceEnabled)
                        {
                            if (isEmpty)
                                Vap.Trace($"MvxImageView2.SetImageUrlAsync2 ({ImageId}) is empty");
                            else if (isSetFromCache)
                                Vap.Trace($"MvxImageView2.SetImageUrlAsync2 ({ImageId}) is set from cache");
                            else
                                Vap.Trace($"MvxImageView2.SetImageUrlAsync2 ({ImageId}) is same value [{value}]");
                        }
                        if (BeforeImageChanged != null || AfterImageChanged != null)
                        {
                            if (!cancel.IsCancellationRequested)
                                await OnImageChanged(cancel.Token, null, isEmpty).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // A new URL: with throttle 0 it loads without delay; after a cache miss,
                        // it loads after the throttle delay.
                        if (!cancel.IsCancellationRequested)
                            await SetImageUrlAsync2(value, cancel.Token, shouldThrottle).ConfigureAwait(false);
                    }
                }, cancelLoad.Token);
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Overridable. It also resets ImageState, so a later request for the same URL loads again
        /// instead of counting as shown.
        /// </summary>
        protected virtual void SetDefaultThrottleImage()
        {
            SetImageBitmap(DefaultThrottleImage);
            ImageState = ImageHelperState.DefaultShown;
        }

        /// <summary>
        /// Hook for transforming a bitmap before display. It runs off the UI thread, in the cache
        /// path and in OnImageChanging; the base returns the bitmap unchanged.
        /// </summary>
        protected virtual Task<Bitmap> PrepareImageAsync(Bitmap image)
        {
            return Task.FromResult(image);
        }

        /// <summary>
        /// Used for every loaded bitmap except the cross-fade, which calls OnImageSet itself.
        /// </summary>
        protected virtual void SetImage(Bitmap image)
        {
            SetImageBitmap(image);
            OnImageSet(image != null);
        }
        
        /// <summary>
        /// Called after a bitmap or cross-fade is put on the view, with false when the bitmap was
        /// null; empty in the base.
        /// </summary>
        protected virtual void OnImageSet(bool hasImage)
        {
        }

        /// <summary>
        /// Cancellation at the start or during the delay clears the stored URL and returns without
        /// raising events.
        /// </summary>
        private async Task SetImageUrlAsync2(string value, CancellationToken cancel, bool shouldThrottle)
        {
            if (cancel.IsCancellationRequested)
            {
                imageUrlLoading = null;
                if (TraceEnabled)
                    Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) cancelled ({1})", ImageId, value);
                return;
            }
            if (TraceEnabled)
                Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) throttle={1} url='{2}'", ImageId, shouldThrottle, value);
            if (shouldThrottle)
            {
                if (TraceEnabled)
                    Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) Throttling", ImageId);
                try
                {
                    // Cancelling the token ends the delay early with TaskCanceledException.
                    await Task.Delay(ImageLoadThrottleMilliseconds, cancel).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    if (TraceEnabled)
                        Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) Throttling cancelled", ImageId);
                    imageUrlLoading = null;
                    return;
                }
            }

            if (TraceEnabled)
                Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) ImageHelper.LoadImage {1}", ImageId, value);

            var imageFile = await cacheService.GetImageAsync(value, true, cancel).ConfigureAwait(false);
            Bitmap image;
            // Without a file, the placeholder goes on as the image with state DefaultShown, so
            // OnImageChanging shows the placeholder.
            if (imageFile != null)
            {
                image = LoadBitmap(imageFile);
                ImageState = ImageHelperState.HttpImageShown;
            }
            else
            {
                image = DefaultThrottleImage;
                ImageState = ImageHelperState.DefaultShown;
            }

            if (TraceEnabled)
                Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) loaded", ImageId);
            // isEmpty is true in the placeholder case; it only matters when DefaultThrottleImage
            // is null and the image passed is null.
            await OnImageChanged(cancel, image, ImageState == ImageHelperState.DefaultShown).ConfigureAwait(false);
            if (TraceEnabled)
                Vap.Trace("MvxImageView2.SetImageUrlAsync2 ({0}) changed", ImageId);
        }

        /// <summary>
        /// Decodes in two passes: the first reads only the dimensions, the second decodes a mutable
        /// bitmap downsampled to the view size. DecodeFile returns null for a file it cannot
        /// decode.
        /// </summary>
        private Bitmap LoadBitmap(string imageFile)
        {
            if (TraceEnabled)
                Vap.Trace($"MvxImageView2.LoadBitmap ({ImageId}) view size:{Width}x{Height}");

            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(imageFile, options);
            options.InJustDecodeBounds = false;
            options.InSampleSize = GetBestSampleSize(options);
            options.InMutable = true;
            var bitmap = BitmapFactory.DecodeFile(imageFile, options);
            options.InDither = false; // Disable Dithering mode
            return bitmap;
        }

        private void RecycleBitmap(Bitmap replacedImage)
        {
            if (replacedImage == null || replacedImage == DefaultThrottleImage)
                return;
            replacedImage.Recycle();
            replacedImage.Dispose();
        }

        /// <summary>
        /// Largest power of two that keeps the decoded size at least the view size. Example: a
        /// 4000x3000 image in a 500x400 view gives halves 2000x1500. The sample size goes 1→2, 2→4,
        /// then stops because 1500/4=375&lt;400, so 4 is returned and the decode is 1000x750.
        /// </summary>
        private int GetBestSampleSize(BitmapFactory.Options options)
        {
            int imageHeight = options.OutHeight;
            int imageWidth = options.OutWidth;
            var sampleSize = 1;

            var viewHeight = Height;
            var viewWidth = Width;

            // && binds tighter than ||, so it downsamples when either measured side is smaller
            // than the image. An unmeasured 0x0 view decodes at full size.
            if (viewHeight != 0 && imageHeight > viewHeight || viewWidth != 0 && imageWidth > viewWidth)
            {
                int halfHeight = imageHeight / 2;
                int halfWidth = imageWidth / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((viewHeight == 0 || halfHeight / sampleSize >= viewHeight)
                       && (viewWidth == 0 || halfWidth / sampleSize >= viewWidth))
                    sampleSize *= 2;
            }
            return sampleSize;
        }

        /// <summary>
        /// A null image changes nothing and raises BeforeImageChanged only. With an image,
        /// OnImageChanging shows it and AfterImageChanged follows, unless cancellation came before
        /// the drawable changed.
        /// </summary>
        private async Task OnImageChanged(CancellationToken cancel, Bitmap image, bool isEmpty = false)
        {
            if (cancel.IsCancellationRequested)
                return;

            // The current ImageState for a real image; otherwise DefaultShown for an empty URL and
            // HttpImageShown for an unchanged or cache-set one.
            var state = image != null
                ? ImageState
                : isEmpty
                    ? ImageHelperState.DefaultShown
                    : ImageHelperState.HttpImageShown;

            if (TraceEnabled)
            {
                if (image != null)
                    Vap.Trace($"Image ({ImageId}) changed with state {state}");
                else
                    Vap.Trace($"Image ({ImageId}) not changed, simply triggering events");
            }
            // Captured before the change so the old bitmap can be recycled afterwards and, when no
            // image is given, reported in the events.
            var oldDrawable = Drawable;
            var oldDrawableBitmap = (Drawable as BitmapDrawable)?.Bitmap;

            var eventBitmap = image ?? oldDrawableBitmap;
            
            BeforeImageChanged?.Invoke(this, new ImageEventArgs(eventBitmap, state));
            if (image != null)
            {
                try
                {
                    await OnImageChanging(image, state, cancel).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Failures other than cancellation are logged and rethrown, skipping
                    // AfterImageChanged and the recycling.
                    Vap.Error("OnImageChanging failed", ex);
                    throw;
                }
                // If the swap already happened despite cancellation, it is still reported.
                if (cancel.IsCancellationRequested && oldDrawable == Drawable)
                    return;

                AfterImageChanged?.Invoke(this, new ImageEventArgs(eventBitmap, state));
            }

            // gc
            if (oldDrawableBitmap != null && oldDrawableBitmap != image && oldDrawable != Drawable)
            {
                // Recycling happens only when the view shows a different drawable and the old
                // bitmap is not the new one; a full garbage collection is then forced.
                RecycleBitmap(oldDrawableBitmap);
                oldDrawable.Dispose();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Posts the swap to the UI thread and awaits tks until that work has finished, so the
        /// drawable comparison in OnImageChanged sees the result.
        /// </summary>
        protected virtual async Task OnImageChanging(Bitmap image, ImageHelperState state, CancellationToken cancel)
        {
            if (image == null || cancel.IsCancellationRequested)
                return;

            if (TraceEnabled)
                Vap.Trace($"Image {ImageId} with state {state} OnImageChanging");

            ImageHeight = image.Height;
            ImageWidth = image.Width;

            var tks = new TaskCompletionSource<bool>();
            image = await PrepareImageAsync(image).ConfigureAwait(false);
            if (cancel.IsCancellationRequested)
                return;

            #pragma warning disable 4014
            // Not attached: set directly on the current thread; a non-HTTP state shows the
            // placeholder.
            if (Handler == null)
            {
                if (state != ImageHelperState.HttpImageShown)
                    SetDefaultThrottleImage();
                else
                    SetImage(image);
                return;
            }

            Handler.Post(async () =>
            {
                try
                {
#pragma warning restore 4014
                    if (cancel.IsCancellationRequested)
                        return;

                    // The cross-fade needs an existing drawable to fade from. The delay keeps the
                    // using block open for the 250 ms transition, or less if cancelled.
                    if (AnimateTransition && state == ImageHelperState.HttpImageShown && Drawable != null)
                    {
                        using (var td = new TransitionDrawable(new[] {Drawable, new BitmapDrawable(image)}) {CrossFadeEnabled = true})
                        {
                            SetImageDrawable(td);
                            OnImageSet(true);
                            td.StartTransition(250);
                            try
                            {
                                await Task.Delay(250, cancel).ConfigureAwait(false);
                            }
                            catch (TaskCanceledException)
                            {
                            }
                            return;
                        }
                    }

                    // In placeholder state the placeholder is shown via SetDefaultThrottleImage,
                    // which also resets ImageState.
                    if (state != ImageHelperState.HttpImageShown)
                        SetDefaultThrottleImage();
                    else
                        SetImage(image);
                }
                finally
                {
                    // Set in finally so the awaiting caller resumes even when the posted work
                    // returns early or throws.
                    tks.SetResult(true);
                }
            });

            await tks.Task.ConfigureAwait(false);
        }
    }
}
