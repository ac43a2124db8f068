// Stand-in for Mono.Android's Android.Widget namespace: text fields, buttons, checkable and progress widgets, images, layouts.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        /// <summary>
        /// android:orientation in attrs is never read here, so Orientation stays Horizontal until
        /// code sets it, whereas Android takes it from the layout.
        /// </summary>
        public LinearLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public Orientation Orientation { get; set; }
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }
    }

    /// <summary>Text with a hint and an error (android:text, android:hint). Setting Text raises AfterTextChanged, as typing does.</summary>
    public class TextView : View
    {
        private string text = "";
        private Java.Lang.ICharSequence textFormatted;

        public TextView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
            text = Resources.Instance.ResolveText(Attribute(attrs, "text")) ?? "";
            Hint = Resources.Instance.ResolveText(Attribute(attrs, "hint"));
        }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text;
            set
            {
                value ??= "";
                textFormatted = null;
                // Setting the same text returns without raising AfterTextChanged; Android's
                // setText notifies its text watchers even when the text is unchanged.
                if (value == text)
                    return;
                text = value;
                SelectionStart = SelectionEnd = Math.Min(SelectionEnd, text.Length);
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        /// <summary>Styled text (e.g. an ISpanned from a converter); its characters are Text.</summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            get => textFormatted ?? new SpannableString(text);
            set
            {
                Text = value?.ToString();
                textFormatted = value;
            }
        }

        public string Hint { get; set; }
        public string Error { get; set; }
        public int SelectionStart { get; protected set; }
        public int SelectionEnd { get; protected set; }
        public int CurrentTextColor { get; private set; } = Color.Black;
        public IKeyListener KeyListener { get; set; }

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public class EditorActionEventArgs : EventArgs
        {
        }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }

    /// <summary>Editable text: focusable in touch mode, with a key listener (null when it may not be typed into).</summary>
    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
            KeyListener = new TextKeyListener();
        }

        public int Length() => Text.Length;

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Text.Length || start > stop)
                throw new Java.Lang.IndexOutOfBoundsException($"setSelection {start}..{stop} out of bounds; length={Text.Length}");
            SelectionStart = start;
            SelectionEnd = stop;
        }

        private class TextKeyListener : Java.Lang.Object, IKeyListener
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    /// <summary>Checked state (android:checked); a click toggles it; a change raises CheckedChange.</summary>
    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
            isChecked = Attribute(attrs, "checked") == "true";
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs(bool isChecked) : EventArgs
        {
            public bool IsChecked { get; } = isChecked;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A click on a checked radio button unchecks it here, because CompoundButton.PerformClick
    /// toggles; Android's RadioButton only ever checks itself on a click.
    /// </summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public bool Checked { get; set; }
    }

    /// <summary>Radio buttons among its children: checking one unchecks the others.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = -1;

        /// <summary>
        /// A button that is already checked when it is added leaves CheckedRadioButtonId and the
        /// other buttons as they were; Android's RadioGroup takes such a button as the checked one.
        /// </summary>
        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton button)
                button.CheckedChange += (sender, args) =>
                {
                    if (args.IsChecked)
                        Check(button.Id);
                };
        }

        public void Check(int id)
        {
            if (id == CheckedRadioButtonId)
                return;
            CheckedRadioButtonId = id;
            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton button)
                    button.Checked = button.Id == id;
            }
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public class CheckedChangeEventArgs(int checkedId) : EventArgs
        {
            public int CheckedId { get; } = checkedId;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        /// <summary>
        /// Any value is stored as given; Android clamps progress to the bar's min..max range.
        /// </summary>
        public virtual int Progress { get; set; }

        public void SetProgress(int progress, bool animate) => Progress = progress;
    }

    public class SeekBar : ProgressBar
    {
        private int progress;

        public SeekBar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler ProgressChanged;

        public override int Progress
        {
            get => progress;
            // ProgressChanged is raised on every set, even with the value unchanged, which Android
            // skips.
            set
            {
                progress = value;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class RatingBar : ProgressBar
    {
        private float rating;

        public RatingBar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler RatingBarChange;

        /// <summary>
        /// Rating is stored apart from Progress and raises RatingBarChange on every set; in Android
        /// the rating is the bar's progress scaled per star.
        /// </summary>
        public float Rating
        {
            get => rating;
            set
            {
                rating = value;
                RatingBarChange?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ImageView : View
    {
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ImageView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public ColorFilter ColorFilter { get; set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class OverScroller : Java.Lang.Object
    {
        public OverScroller(Context context)
        {
        }
    }
}
