// Stand-in for Mono.Android's Android.Transitions and Android.Animation namespaces: plain objects, nothing is animated.
using System;
using Android.Views;

namespace Android.Transitions
{
    public class Transition : Java.Lang.Object
    {
    }

    public class Slide : Transition
    {
        public Slide(GravityFlags slideEdge)
        {
            SlideEdge = slideEdge;
        }

        public GravityFlags SlideEdge { get; }
    }

    public class Fade : Transition
    {
    }
}

namespace Android.Animation
{
    public class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;

        public event EventHandler AnimationCancel;
    }

    public class ValueAnimator : Animator
    {
        public event EventHandler<AnimatorUpdateEventArgs> Update;

        /// <summary>
        /// Ignores the values, unlike Android, which animates between them; Update is never raised
        /// and AnimatedValue stays null here.
        /// </summary>
        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator();

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator();

        public object AnimatedValue { get; }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public ValueAnimator Animation { get; }
        }
    }

    public class AnimatorSet : Animator
    {
        public void PlaySequentially(params Animator[] items)
        {
        }
    }
}
