/*
 * Binds a view's visibility one way from an MvxVisibility, bool or ViewStates source, setting
 * Visible to show and Gone to hide. Before each change it starts a delayed AutoTransition on the
 * nearest CoordinatorLayout ancestor. The fade and the bounds changes of that subtree then animate
 * together, and with no such ancestor the change is immediate. Register adds the factory under
 * Visibility2 for any View.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Transitions;
using Android.Views;
using MvvmCross.UI;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
// ReSharper disable PossibleNullReferenceException
namespace Jalvarex.Droid.Lib.MvxUi.TargetBindings
{
    /// <summary>
    /// Used to set the visibility of a view to MvxVisibleGone or MvvmCross.UI.MvxVisibeInvisible
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Visibility2TargetBinding : MvxAndroidTargetBinding<View, object>
    {

        /// <summary>
        /// The name
        /// </summary>
        public const string Name = "Visibility2";

        /// <summary>
        /// Initializes a new instance of the <see cref="Visibility2TargetBinding" /> class.
        /// </summary>
        /// <param name="target">The target.</param>
        [Preserve]
        public Visibility2TargetBinding(View target) : base(target)
        {
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            // Applies to every View type, so the binding name alone selects it.
            registry.RegisterCustomBindingFactory<View>(Name,
                    view => new Visibility2TargetBinding(view));
        }

        /// <summary>
        /// Values flow from the source to the view only, and ConvertBack is never needed.
        /// </summary>
        [Preserve]
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        [Preserve]
        protected override void SetValueImpl(View target, object value)
        {
            if (target == null)
            {
                return;
            }
            // MvxVisibility and ViewStates count as shown only when they equal Visible, and a bool
            // is used as is. Any other non-null type reaches ThrowError. A null value takes the
            // hide path.
            if (value != null && (value is MvxVisibility vis ? vis == MvxVisibility.Visible
                : value is bool valVis ? valVis
                : value is ViewStates state ? state == ViewStates.Visible
                : ThrowError()))
            {
                // Showing an already visible view does nothing, so no transition starts.
                if (target.Visibility != ViewStates.Visible)
                    if (!TryBeginDelayedTransition(target, true))
                        target.Visibility = ViewStates.Visible;
                return;
            }
            // Hides only a currently visible view. A view that is already Invisible stays
            // Invisible rather than becoming Gone.
            if (target.Visibility == ViewStates.Visible && target.Visibility == ViewStates.Visible)
                if (!TryBeginDelayedTransition(target, false))
                    target.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Common transition when visibility of a button change.
        /// This is a set of transition:
        /// - alpha movement for the button
        /// - nice transition of the buttons above/beside it.
        /// </summary>
        private static readonly Transition TogetherFadeChangeBoundsInTransition =
            new AutoTransition().SetOrdering(TransitionSet.OrderingTogether);

        bool TryBeginDelayedTransition(View view, bool show)
        {
            // The return value is always false, so callers still set Visibility themselves. The
            // delayed transition then animates that change.
            var root = FindRoot(view);
            
            if (root != null)
            {
                // One static transition is shared by every binding instance.
                TransitionManager.BeginDelayedTransition(root, TogetherFadeChangeBoundsInTransition);
            }
            return false;
        }

        public static ViewGroup FindRoot(View view)
        {
            // Walks up the parents and stops at the first CoordinatorLayout.
            while (view != null)
            {
                if (view is Android.Support.Design.Widget.CoordinatorLayout cl)
                    return cl;

                view = view.Parent as View;
            }
            // The loop exits only when view is null, so this returns null and no transition is
            // started.
            return view as ViewGroup;
        }

        private bool ThrowError()
        {
            // The method returns bool only so that it fits inside the conditional expression; it
            // never actually returns.
            throw new ArgumentException("The source property type must be either a MvxVisibility or a bool. " +
                                        "Also accept ViewStates (bug somewhere, binder gives us ViewStates)");
        }
    }
}
