/*
 * Adds a custom MvvmCross binding target named "ImageBitmap" that lets a Bitmap value be bound to
 * an ImageView. Register must be called on the binding factory registry before layouts use the
 * name. Each bound view then gets its own binding instance, which hands every new value to
 * SetImageBitmap.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Jalvarex.Droid.Views;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Target;
using AndroidGravity = Android.Views.GravityFlags;

namespace Jalvarex.Droid.Lib.Services
{
    public class ImageBitmapTargetBinding : MvxAndroidTargetBinding<ImageView, Bitmap>
    {
        public const string Name = "ImageBitmap";
        
        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            // The factory creates one binding per ImageView that uses the "ImageBitmap" name.
            registry.RegisterCustomBindingFactory<ImageView>(Name, view => new ImageBitmapTargetBinding(view));
        }
        
        public ImageBitmapTargetBinding(ImageView target)
            : base(target)
        {
        }
        
        protected override void SetValueImpl(ImageView target, Bitmap value)
        {
            target.SetImageBitmap(value);
        }
    }
}
