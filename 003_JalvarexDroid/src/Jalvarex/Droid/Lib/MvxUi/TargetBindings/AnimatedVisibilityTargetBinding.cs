using System;
using Android.App;
using Android.Views;
using Android.Runtime;
using Java.Lang;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.UI;

namespace Jalvarex.Droid.Lib.MvxUi.TargetBindings {
    [Preserve]
    public class AnimatedVisibilityTargetBinding : MvxAndroidTargetBinding<View, object>
    {
        public new const string Name = "AnimatedVisibility";

        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        private static readonly int AnimationTime = Application.Context.Resources.GetInteger(Android.Resource.Integer.ConfigShortAnimTime);

        [Preserve]
        public AnimatedVisibilityTargetBinding(View target)
            : base(target)
        {
        }
        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<View>(Name, view => new AnimatedVisibilityTargetBinding(view));
        }

        [Preserve]
        public override MvxBindingMode DefaultMode { get; } = MvxBindingMode.OneWay;

        [Preserve]
        protected override void SetValueImpl(View target, object value)
        {
            View view = target;
            if (view == null)
                return;

            // Null means hidden; any unlisted type throws.
            bool visible = value != null && (value is MvxVisibility mvxVisibility ? mvxVisibility == MvxVisibility.Visible
                                             : value is bool boolValue ? boolValue
                                             : value is ViewStates viewState ? viewState == ViewStates.Visible
                                             : ThrowError());
            if (visible)
            {                
                view.ClearAnimation();
                if (view.Visibility != ViewStates.Visible)
                {
                    // Alpha is reset only when the view was hidden; a view that is already visible
                    // fades up from its current alpha.
                    view.Alpha = 0;
                    view.Visibility = ViewStates.Visible;
                }

                view.Animate().Alpha(1).SetDuration(AnimationTime).Start();
            }
            else
            {
                // Hidden views need no fade-out. A view still mid fade-out remains Visible, so it
                // is faded again.
                if (view.Visibility != ViewStates.Visible)
                    return;
                view.ClearAnimation();
                // The end action runs only after the fade, and Invisible (not Gone) keeps the
                // view's layout space.
                view.Animate().Alpha(0f).SetDuration(AnimationTime).WithEndAction(new Runnable(() => { view.Visibility = ViewStates.Invisible; })).Start();
            }
        }

        private bool ThrowError()
        {
            throw new ArgumentException("The source property type must be either a MvxVisibility or a bool. Also accept ViewStates (bug somewhere, binder gives us ViewStates)");
        }
    }
}
