/*
 * Gives TextView a TransitionText binding that animates text changes instead of swapping them
 * instantly. SetValueImpl finds a root view, starts a delayed ChangeText transition in OutIn mode
 * on it, and then sets the new text. The transition framework captures start and end values around
 * that change and asks ChangeText for an animator. Depending on ChangeBehavior, ChangeText fades
 * the old text out, the new text in, both in sequence, or holds the old text until a timing-only
 * animator ends. TransitionListenerAdapter turns the framework's listener interface into
 * delegates, so pause, resume and end can be handled inline.
 */
using System;
using Android.Animation;
using Android.Runtime;
using Android.Support.Transitions;
using Android.Views;
using Android.Widget;
using Jalvarex.Droid.Lib.MvxUi.TargetBindings;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.UI;

namespace Jalvarex.Droid.Lib.MvxUi.TargetBindings {
    /// <summary>
    /// This target bining makes a change travelling through the layout
    /// </summary>
    [PreserveAttribute]
    public class TransitionTextTargetBinding : MvxAndroidTargetBinding<TextView, string> {
        public new const string Name = "TransitionText";

        /// <summary>
        /// PreserveAttribute keeps these members when the Xamarin linker strips unused code.
        /// </summary>
        [PreserveAttribute]
        public TransitionTextTargetBinding(TextView target)
            : base(target) {
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry) {
            registry.RegisterCustomBindingFactory<TextView>(Name, view => new TransitionTextTargetBinding(view));
        }

        [PreserveAttribute]
        public override MvxBindingMode DefaultMode { get; } = MvxBindingMode.OneWay;

        [PreserveAttribute]
        protected override void SetValueImpl(TextView textView, string value) {
            if (textView == null)
                return;

            // FindRoot supplies the scene root; without one, the text is set with no animation.
            var root = Visibility2TargetBinding.FindRoot(textView);
            // BeginDelayedTransition must run before the Text assignment, so the start capture
            // sees the old text and the end capture sees the new one.
            if (root != null)
                TransitionManager.BeginDelayedTransition(root, new ChangeText() { ChangeBehavior = ChangeTextBehavior.OutIn });
            textView.Text = value;
        }
    }

    public class ChangeText : Transition {
        /// <summary>
        /// Keys for the captured values; start and end captures use the same keys, so
        /// CreateAnimator can compare them.
        /// </summary>
        private const string PropnameText = "android:textchange:text";
        private const string PropnameTextSelectionStart = "android:textchange:textSelectionStart";
        private const string PropnameTextSelectionEnd = "android:textchange:textSelectionEnd";
        private const string PropnameTextColor = "android:textchange:textColor";

        public ChangeTextBehavior ChangeBehavior { get; set; }
        public string[] TransitionProperties { get; set; } = new string[]
            { PropnameText, PropnameTextSelectionStart, PropnameTextSelectionEnd };

        [PreserveAttribute]
        public ChangeText() {
        }

        /// <summary>
        /// JNI constructor used when the runtime wraps an existing Java transition object.
        /// </summary>
        [PreserveAttribute]
        public ChangeText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void CaptureValues(TransitionValues transitionValues) {
            if (transitionValues.View is TextView textview) {
                transitionValues.Values.Add(PropnameText, textview.Text);
                // Selection is captured only for EditText, the only view type here whose selection
                // is restored.
                if (textview is EditText) {
                    transitionValues.Values.Add(PropnameTextSelectionStart, textview.SelectionStart);
                    transitionValues.Values.Add(PropnameTextSelectionEnd, textview.SelectionEnd);
                }
                // Text color is captured only for behaviors ordered after Keep, which are the ones
                // that read it back in CreateAnimator.
                if (ChangeBehavior > ChangeTextBehavior.Keep) {
                    transitionValues.Values.Add(PropnameTextColor, textview.CurrentTextColor);
                }
            }
        }

        public override void CaptureStartValues(TransitionValues transitionValues) {
            CaptureValues(transitionValues);
        }

        public override void CaptureEndValues(TransitionValues transitionValues) {
            CaptureValues(transitionValues);
        }


        public override Animator CreateAnimator(ViewGroup sceneRoot, TransitionValues startValues,
            TransitionValues endValues) {
            // No animator is created when either snapshot is missing or is not a TextView.
            if (startValues == null || endValues == null ||
                !(startValues.View is TextView) || !(endValues.View is TextView)) {
                return null;
            }
            var view = (TextView) endValues.View;
            var startVals = startValues.Values;
            var endVals = endValues.Values;
            var startText = (string) startVals[PropnameText] ?? "";
            var endText = (string) endVals[PropnameText] ?? "";
            int startSelectionStart, endSelectionStart;
            int startSelectionEnd, endSelectionEnd;
            if (view is EditText) {
                // -1 marks an unknown selection, and SetSelection ignores negative positions, so
                // such values are never applied. A missing end falls back to the start.
                startSelectionStart = (int?) startVals[PropnameTextSelectionStart] ?? -1;
                startSelectionEnd = (int?) startVals[PropnameTextSelectionEnd] ?? startSelectionStart;
                endSelectionStart = (int?) endVals[PropnameTextSelectionStart] ?? -1;
                endSelectionEnd = (int?) endVals[PropnameTextSelectionEnd] ?? endSelectionStart;
            }
            else {
                startSelectionStart = startSelectionEnd = endSelectionStart = endSelectionEnd = -1;
            }

            // Equal texts need no animation, so null is returned.
            if (startText != endText) {
                int startColor;
                int endColor;
                Animator animator;

                // Every mode except In puts the old text back, because the view already shows the
                // new text when the animator is created; In fades the new text in directly.
                if (ChangeBehavior != ChangeTextBehavior.In) {
                    view.Text = startText;
                    if (view is EditText editText) {
                        SetSelection(editText, startSelectionStart, startSelectionEnd);
                    }
                }

                // Keep swaps the text with no fade: the 0-to-1 animator only provides timing, and
                // the new text is written when it ends.
                if (ChangeBehavior == ChangeTextBehavior.Keep) {
                    startColor = endColor = 0;
                    animator = ValueAnimator.OfFloat(0f, 1f);
                    animator.AnimationEnd += (sender, args) => {
                        // ensure we're not reverted (another animator is running)
                        if (startText == view.Text) {
                            view.Text = endText;
                            if (view is EditText) {
                                SetSelection((EditText) view, endSelectionStart, endSelectionEnd);
                            }
                        }
                    };

                }
                else {
                    // Unboxing requires the colors that CaptureValues stores only for behaviors
                    // ordered after Keep.
                    startColor = (int) startVals[PropnameTextColor];
                    endColor = (int) endVals[PropnameTextColor];
                    // need to animate between 2 animators, we're lucky
                    ValueAnimator animIn = null;
                    ValueAnimator animOut = null;

                    if (ChangeBehavior == ChangeTextBehavior.OutIn || ChangeBehavior == ChangeTextBehavior.Out) {
                        // Fades alpha from 255 to 0 while keeping the old color's RGB; for
                        // example, at 128 with a white start color the text becomes 0x80FFFFFF.
                        animOut = ValueAnimator.OfInt(255, 0);
                        animOut.Update += (sender, args) => {
                            var val = (int) args.Animation.AnimatedValue;
                            view.SetTextColor(new Android.Graphics.Color((val << 24) | (startColor & 0xFF0000) | (startColor & 0x00FF00) | (startColor & 0x0000FF)));
                        };
                        animOut.AnimationEnd += (sender, args) => {
                            // ensure we're not reverted (another animator is running)
                            if (startText == view.Text) {
                                view.Text = endText;
                                if (view is EditText) {
                                    SetSelection((EditText) view, endSelectionStart, endSelectionEnd);
                                }
                            }
                            // The full end color is restored whether or not the text was swapped,
                            // so the view is not left transparent.
                            view.SetTextColor(new Android.Graphics.Color(endColor));
                        };
                    }

                    if (ChangeBehavior == ChangeTextBehavior.OutIn || ChangeBehavior == ChangeTextBehavior.In) {
                        // Fades the new color in from fully transparent to opaque.
                        animIn = ValueAnimator.OfInt(0, 255);
                        animIn.Update += (sender, args) => {
                            var val = (int) args.Animation.AnimatedValue;
                            view.SetTextColor(new Android.Graphics.Color((val << 24) | (endColor & 0xFFFFFF)));
                        };
                        // On cancel the text jumps to the full end color instead of staying partly
                        // faded.
                        animIn.AnimationCancel += (sender, args) => { view.SetTextColor(new Android.Graphics.Color(endColor)); };
                    }

                    // For OutIn, the fade-out plays first and its end handler swaps in the new
                    // text, which the fade-in then reveals.
                    if (animOut != null && animIn != null) {
                        var animSet = new AnimatorSet();
                        animSet.PlaySequentially(animOut, animIn);
                        animator = animSet;
                    }
                    else if (animOut != null) {
                        animator = animOut;
                    }
                    else {
                        animator = animIn;
                    }
                }
                // Holds the color seen at pause, so Resume can restore the mid-fade state.
                var pausedColor = 0;
                // While paused the view shows the finished text and end color; Resume puts back
                // the starting text, its selection and the paused color so the animation can
                // continue.
                AddListener(new TransitionListenerAdapter {
                    Pause = tr => {
                        if (ChangeBehavior != ChangeTextBehavior.In) {
                            view.Text = endText;
                            if (view is EditText) {
                                SetSelection((EditText) view, endSelectionStart, endSelectionEnd);
                            }
                        }
                        if (ChangeBehavior > ChangeTextBehavior.Keep) {
                            pausedColor = view.CurrentTextColor;
                            view.SetTextColor(new Android.Graphics.Color(endColor));
                        }
                    },
                    Resume = tr => {
                        if (ChangeBehavior != ChangeTextBehavior.In) {
                            view.Text = startText;
                            if (view is EditText) {
                                SetSelection((EditText) view, startSelectionStart, startSelectionEnd);
                            }
                        }
                        if (ChangeBehavior > ChangeTextBehavior.Keep) {
                            view.SetTextColor(new Android.Graphics.Color(pausedColor));
                        }
                    },
                    End = (tr, that) => {
                        // The listener removes itself when the transition ends, so it does not act
                        // on later runs of the same transition.
                        tr.RemoveListener(that);
                    }
                });

                return animator;
            }
            return null;
        }

        /// <summary>
        /// Sets the selection on the supplied EditText but only if the desired selection start and end both
        /// appear to be valid positions in the current text. This is especially necessary because this
        /// ChangeText implementation moves through phases where the text has already been changed but the
        /// EditText hasn't acknowledged it yet, and the desired selection set from that state would otherwise
        /// trigger an exception.
        /// </summary>
        private void SetSelection(EditText editText, int start, int end) {
            var len = editText.Length();
            // Both positions must be strictly below the length; for example, with text "abc" a
            // selection of 1..2 is applied, while 0..3 is skipped.
            if (len > 0 && start >= 0 && end >= 0 && start < len && end < len) {
                editText.SetSelection(start, end);
            }
        }
    }

    /// <summary>
    /// Adapts Transition.ITransitionListener to optional delegates: a null delegate makes its
    /// callback a no-op, and start and cancel always do nothing.
    /// </summary>
    public class TransitionListenerAdapter : Java.Lang.Object, Android.Support.Transitions.Transition.ITransitionListener {
        public Action<Android.Support.Transitions.Transition> Pause;
        public Action<Android.Support.Transitions.Transition> Resume;
        /// <summary>
        /// End also receives the adapter itself, so the handler can remove it from the transition.
        /// </summary>
        public Action<Android.Support.Transitions.Transition, TransitionListenerAdapter> End;
        
        public void OnTransitionCancel(Android.Support.Transitions.Transition transition) {
        }

        public void OnTransitionEnd(Android.Support.Transitions.Transition transition) {
            End?.Invoke(transition, this);
        }

        public void OnTransitionPause(Android.Support.Transitions.Transition transition) {
            Pause?.Invoke(transition);
        }

        public void OnTransitionResume(Android.Support.Transitions.Transition transition) {
            Resume?.Invoke(transition);
        }

        public void OnTransitionStart(Android.Support.Transitions.Transition transition) {
        }


    }
}
