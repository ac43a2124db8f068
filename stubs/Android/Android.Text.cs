// Stand-in for Mono.Android's Android.Text and Android.Text.Style namespaces: spanned text holding its spans.
using System.Collections.Generic;
using System.Text;
using Java.Lang;

namespace Android.Text
{
    public enum SpanTypes
    {
    }

    public interface ISpanned : ICharSequence
    {
    }

    public interface IEditable : ISpanned
    {
    }

    public interface IKeyListener : Android.Runtime.IJavaObject
    {
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string text;

        public SpannableString(string source)
        {
            text = source ?? "";
        }

        /// <summary>Each span with its range, in the order they were set.</summary>
        public List<(Java.Lang.Object What, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();

        public int Length() => text.Length;

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
                throw new IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            Spans.Add((what, start, end));
        }

        public override string ToString() => text;
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly StringBuilder text = new StringBuilder();

        public SpannableStringBuilder(string text = "")
        {
            this.text.Append(text);
        }

        /// <summary>
        /// Only the characters are appended: spans of a spanned argument are dropped, where the
        /// real builder copies them with the text.
        /// </summary>
        public SpannableStringBuilder Append(ICharSequence text)
        {
            this.text.Append(text);
            return this;
        }

        public override string ToString() => text.ToString();
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        /// <summary>A distinct span with the style's effect, so that one style can be set on several ranges.</summary>
        public static CharacterStyle Wrap(CharacterStyle cs) => new Passthrough(cs);

        private sealed class Passthrough(CharacterStyle style) : CharacterStyle
        {
            public CharacterStyle Underlying { get; } = style;
        }
    }

    public class TextAppearanceSpan : CharacterStyle
    {
        public TextAppearanceSpan(Android.Content.Context context, int appearance)
        {
            Appearance = appearance;
        }

        public int Appearance { get; }
    }
}
