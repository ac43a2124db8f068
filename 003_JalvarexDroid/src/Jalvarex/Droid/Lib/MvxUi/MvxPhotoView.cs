/*
 * A circular avatar view built on MvxImageView2 that shows either the loaded image or, when none
 * is available, initials over a blue vertical gradient. The result is clipped to a circle with one
 * or two stroke rings around it. Style attributes read in Init set anti-aliasing, colors and
 * stroke sizes. Each draw first renders into an offscreen bitmap sized in OnSizeChanged, then uses
 * that bitmap as a BitmapShader to paint a circle on the real canvas. SetDefaultThrottleImage
 * enables initials when any are set; a real image in OnImageSet leaves placeholder mode, and an
 * HTTP image in OnImageChanging clears the initials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Jalvarex.Droid.Lib.MvxUi;
using Valvonix.Droid.Lib;
using Valvonix.Droid.Lib.MvxUi;
using Valvonix.Services;

namespace Jalvarex.Droid.Lib.MvxUi
{
    /// <summary>
    /// The registered Java class name is what layout XML uses to refer to this view.
    /// </summary>
    [Register("jalvarex.droid.lib.mvxui.MvxPhotoView")]
    public class MvxPhotoView : MvxImageView2
    {
        private Paint shaderPaint;

        /// <summary>
        /// Never null, because the Initials setter maps null to an empty string.
        /// </summary>
        private string initials = string.Empty;
        /// <summary>
        /// True once the default placeholder has been requested and false again after a real image
        /// is set; while true, setting Initials redraws immediately.
        /// </summary>
        private bool shouldDisplayInitials;
        /// <summary>
        /// Decides in OnDraw whether initials are painted instead of the base image content.
        /// </summary>
        private bool hasInitials;

        /// <summary>
        /// Stroke sizes are converted with DpPxUtils.DpToPx in OnDraw before drawing.
        /// </summary>
        private int strokePadding = 1;
        private int strokeMargin;
        private int strokeWidth = 1;
        public Color InnerStrokeColor;
        public Color StrokeColor;
        private readonly int InnerStrokeWidth = 1;

        private bool isAntialiased = true;
        private Color antiAliasingColor;

        /// <summary>
        /// Offscreen bitmap the size of the view, recreated in OnSizeChanged; OnDraw renders into
        /// it and then uses it as the shader source for the circular clip.
        /// </summary>
        private Bitmap original;

        /// <summary>
        /// JNI constructor used when the runtime wraps an existing Java instance; it skips Init, so
        /// the fields keep their declared defaults.
        /// </summary>
        protected MvxPhotoView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MvxPhotoView(Context context) : base(context)
        {
            Init(context);
        }

        public MvxPhotoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public MvxPhotoView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context, attrs, defStyleAttr);
        }

        public MvxPhotoView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context, attrs, defStyleAttr, defStyleRes);
        }

        private void Init(Context context, IAttributeSet attrs = null, int defStyleAttr = 0, int defStyleRes = 0)
        {
            // With no style resource given, the view's own default style supplies the fallback
            // values.
            if (defStyleRes == 0)
            {
                defStyleRes = Resource.Style.MvxPhotoView;
            }

            // Without an attribute set, only the style resource is consulted. Each Get call passes
            // the current field as its default, so missing attributes keep the initializer values.
            using (var a = attrs != null
                     ? context.ObtainStyledAttributes(attrs, Resource.Styleable.MvxPhotoView, defStyleAttr, defStyleRes)
                     : context.ObtainStyledAttributes(defStyleRes, Resource.Styleable.MvxPhotoView))
            {
                isAntialiased = a.GetBoolean(Resource.Styleable.MvxPhotoView_isAntialiased, isAntialiased);
                antiAliasingColor = a.GetColor(Resource.Styleable.MvxPhotoView_antiAliasingColor, antiAliasingColor);

                StrokeColor = a.GetColor(Resource.Styleable.MvxPhotoView_strokeColor, StrokeColor);
                InnerStrokeColor = a.GetColor(Resource.Styleable.MvxPhotoView_strokeColor, InnerStrokeColor);
                strokeMargin = a.GetDimensionPixelSize(Resource.Styleable.MvxPhotoView_strokeMargin, strokeMargin);
                strokePadding = a.GetDimensionPixelSize(Resource.Styleable.MvxPhotoView_strokePadding, strokePadding);
                strokeWidth = a.GetDimensionPixelSize(Resource.Styleable.MvxPhotoView_strokeWidth, strokeWidth);

                a.Recycle();
            }
        }

        // animate transition cause no transition with initials (retry)
        public override bool AnimateTransition
        {
            // The getter always returns false and the setter discards its value, so callers cannot
            // turn animation on.
            get => false;
            set { }
        }

        public string Initials
        {
            get => initials;
            set
            {
                initials = value ?? string.Empty;
                // Redraws only while the placeholder is showing; otherwise the value is just
                // stored and used the next time SetDefaultThrottleImage runs.
                if (shouldDisplayInitials)
                {
                    if (TraceEnabled)
                        Vap.Trace("Photo ({0}) initials set to {1}, shoulddisplay=true", ImageId, initials);
                    SetDefaultThrottleImage();
                }
                else
                {
                    if (TraceEnabled && !string.IsNullOrWhiteSpace(initials))
                        Vap.Trace("Photo ({0}) initials set to {1}, but shoulddisplay=false", ImageId, initials);
                }
            }
        }

        protected override void SetDefaultThrottleImage()
        {
            // Marks placeholder mode so later Initials changes redraw at once. ClearInitials then
            // resets the flag left by any previous call before the choice is made again.
            shouldDisplayInitials = true;
            ClearInitials();
            // Whitespace-only initials count as none and fall back to the base placeholder image.
            if (string.IsNullOrWhiteSpace(Initials))
            {
                if (TraceEnabled)
                    Vap.Trace("Photo ({0}) has no initials", ImageId);


                base.SetDefaultThrottleImage();
            }
            else
            {
                if (TraceEnabled)
                    Vap.Trace("Photo {0} displaying initials {1}", ImageId, initials);
                DisplayInitials();
                // ImageState is set here because this path skips the base placeholder method.
                ImageState = ImageHelperState.DefaultShown;
            }
        }

        protected override void OnImageSet(bool hasImage)
        {
            if (TraceEnabled)
                Vap.Trace("Photo ({0}) OnImageSet, hasImage={1}", ImageId, hasImage);
            // Only a real image leaves placeholder mode; with hasImage false, any initials stay
            // visible.
            if (hasImage)
            {
                shouldDisplayInitials = false;
                ClearInitials();
            }
            PostInvalidate();
        }

        private void DisplayInitials()
        {
            hasInitials = true;
            PostInvalidate();
        }

        private void ClearInitials()
        {
            if (hasInitials)
            {
                hasInitials = false;
                PostInvalidate();
            }
        }

        private void DrawInitials(Canvas canvas)
        {
            // Reads through the property; the local shadows the field of the same name.
            var initials = Initials;
            if (string.IsNullOrEmpty(initials))
                return; // this happens when user is on contact page, while the photo is flat gray

            // The starting color is overridden by the gradient shader for the background fill.
            using (var paint = new Paint(PaintFlags.AntiAlias | PaintFlags.LinearText) {Color = antiAliasingColor})
            {
                // Initials only make sense in forms with width=height ar Text box with small height

                // draw background   
                var linearGradient = new LinearGradient(Width/2f, 0f, Width/2f, Height, new Color(30, 95, 166), new Color(40, 128, 218), Shader.TileMode.Clamp);
                // DrawPaint fills the whole offscreen canvas, which OnDraw later clips to a
                // circle.
                paint.SetShader(linearGradient);
                canvas.DrawPaint(paint);

                // Draw text

                // unset the gradient
                paint.SetShader(null);                    
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = Color.White;
                paint.TextAlign = Paint.Align.Left;

                // Text size is 40% of the view height; for example, a 100 px tall view uses 40 px
                // text.
                paint.TextSize = Height*40/100f;
                var textWidth = paint.MeasureText(initials, 0, initials.Length);
                var textHeight = paint.Descent() - paint.Ascent();
                var textX = (Width - textWidth)/2;
                // Centers the text box vertically; Ascent is negative, so subtracting it moves
                // from the box top to the baseline. For example, with height 100, ascent -30 and
                // descent 10, textHeight is 40, the box top is 30 and the baseline is 60.
                var textY = (Height - textHeight)/2 - paint.Ascent();
                canvas.DrawText(initials, textX, textY, paint);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (TraceEnabled)
                Vap.Trace("Photo {0} onSizeChanged", ImageId);
            // The offscreen bitmap must match the new size, so the paint and bitmap are rebuilt on
            // every size change.
            ClearShaderPaint();
            CreateShaderPaint(w, h);
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        private void CreateShaderPaint(int w, int h)
        {
            // Recycle frees the old native pixels before the replacement bitmap is allocated.
            original?.Recycle();
            original?.Dispose();
            original = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            shaderPaint = new Paint(PaintFlags.AntiAlias);

            if (isAntialiased)
            {
                shaderPaint.Color = antiAliasingColor;
            }
        }

        private void ClearShaderPaint()
        {
            if (shaderPaint == null)
                return;

            // The shader is detached before it is disposed, so the paint never references a
            // disposed object.
            var shader = shaderPaint.Shader;
            shaderPaint.SetShader(null);
            shader?.Dispose();
            shaderPaint.Dispose();
            shaderPaint = null;
        }

        protected override Task OnImageChanging(Bitmap image, ImageHelperState state, CancellationToken cancel)
        {
            // no initials as soon as an image is downloaded (even not visible), to allow image cache to work:
            // cache works with width/height/image
            if (state == ImageHelperState.HttpImageShown)
                ClearInitials();
         
            return base.OnImageChanging(image, state, cancel);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Relies on OnSizeChanged having already created original; both the trace line and the
            // offscreen canvas read it.
            if (TraceEnabled)
                Vap.Trace($"Photo ({ImageId}) onDraw {original.Width}x{original.Height}, hasInitials={hasInitials}, imageState={ImageState}");

            // View content goes into the offscreen bitmap rather than the real canvas, so it can
            // be clipped to a circle afterward.
            using (var comp = new Canvas(original))
            {
                base.OnDraw(comp);
                if (hasInitials)
                    DrawInitials(comp); // for initials only
                else
                    base.OnDraw(comp);
            }

            // The previous shader is disposed only after the new one is installed, so the paint is
            // never left pointing at a disposed shader.
            var lastShader = shaderPaint.Shader;
            // Use the 2 bitmaps as shaders
            var shader = new BitmapShader(original, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            shaderPaint.SetShader(shader);
            if (lastShader != null)
                lastShader.Dispose();

            // Border width is stroke width plus padding, converted from dp to pixels.
            var borderSize = DpPxUtils.DpToPx(strokeWidth + strokePadding);

            canvas.DrawColor(Android.Graphics.Color.Transparent);
            // Radius of the image circle; for example, Width 100 and borderSize 4 give radius 46
            // centered at 50. The center's y uses the same value as x, so the circle is laid out
            // for a square view.
            var rectRadius = (Width - (borderSize*2))/2;
            canvas.DrawCircle(rectRadius + borderSize, rectRadius + borderSize, rectRadius, shaderPaint);

            using (var strokePaint = new Paint(PaintFlags.AntiAlias))
            {
                // Reuses the view's ColorFilter so the ring is tinted like the image.
                strokePaint.SetColorFilter(ColorFilter);
                strokePaint.SetStyle(Paint.Style.Stroke);
                strokePaint.StrokeWidth = DpPxUtils.DpToPx(strokeWidth);
                strokePaint.Color = StrokeColor;

                var outerRadius = Width/2f;
                var margin = DpPxUtils.DpToPx(strokeMargin);
                // Outer ring radius is half the width, minus the stroke width, plus the margin;
                // for example, Width 100, a 2 px stroke and margin 0 give radius 48.
                var radius = outerRadius - strokePaint.StrokeWidth + margin;
                canvas.DrawCircle(outerRadius, outerRadius, radius, strokePaint);

                // A second, thinner ring is drawn only when the inner color differs from the outer
                // one.
                if (InnerStrokeColor != StrokeColor)
                {
                    strokePaint.StrokeWidth = DpPxUtils.DpToPx(InnerStrokeWidth);
                    strokePaint.Color = InnerStrokeColor;
                    // Moves inward by the inner stroke width, the margin and one extra pixel;
                    // continuing the example with a 1 px inner stroke, the radius becomes 48 - 1 -
                    // 0 - 1 = 46.
                    radius = radius - strokePaint.StrokeWidth - margin - 1;
                    canvas.DrawCircle(outerRadius, outerRadius, radius, strokePaint);
                }
            }
        }
    }
}
