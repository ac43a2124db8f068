// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables namespaces: plain values, nothing is drawn.
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r & 0xFF) << 16 | (g & 0xFF) << 8 | b & 0xFF)
        {
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(-1);
        public static Color Transparent => new Color(0);

        public bool Equals(Color other) => other.argb == argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => argb;

        public static bool operator ==(Color left, Color right) => left.argb == right.argb;

        public static bool operator !=(Color left, Color right) => left.argb != right.argb;

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => $"#{argb:X8}";
    }

    /// <summary>A bitmap's size; no pixels.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public void Recycle()
        {
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    /// <summary>Decodes files and streams to plain bitmaps (no size read); a missing file gives null.</summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// Android decodes the file and, with InJustDecodeBounds, returns null after filling
        /// OutWidth and OutHeight. This stub never reads the file, leaves the out sizes as they
        /// were, sizes any bitmap from them, ignores InSampleSize and throws on null opts, which
        /// Android accepts.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) && !opts.InJustDecodeBounds ? new Bitmap(opts.OutWidth, opts.OutHeight) : null;

        public static Bitmap DecodeStream(Stream stream) => stream == null ? null : new Bitmap(0, 0);

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InMutable { get; set; }
            public bool InDither { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
    }

    /// <summary>
    /// Draw calls leave the bitmap unchanged here, unlike Android, which paints into it.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawPaint(Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void DrawColor(Color color)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        LinearText = 64
    }

    /// <summary>Text is measured as if each character were half the text size wide.</summary>
    public class Paint : Java.Lang.Object
    {
        public Paint(PaintFlags flags = 0)
        {
        }

        public Color Color { get; set; }
        public Shader Shader { get; private set; }
        public Align TextAlign { get; set; }
        public float TextSize { get; set; } = 12;
        public float StrokeWidth { get; set; }

        public Shader SetShader(Shader shader) => Shader = shader;

        public void SetStyle(Style style)
        {
        }

        public ColorFilter SetColorFilter(ColorFilter filter) => filter;

        /// <summary>
        /// Width is (end - start) × TextSize / 2, so 4 characters at size 12 give 24, where Android
        /// measures the font's glyphs.
        /// </summary>
        public float MeasureText(string text, int start, int end) => (end - start) * TextSize / 2;

        public float Ascent() => -TextSize * 0.8f;

        public float Descent() => TextSize * 0.2f;

        public enum Style
        {
            Fill,
            Stroke
        }

        public enum Align
        {
            Left
        }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int color0, int color1, TileMode tile)
        {
        }
    }

    public class BitmapShader : Shader
    {
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public void Set(Rect src)
        {
            Left = src.Left;
            Top = src.Top;
            Right = src.Right;
            Bottom = src.Bottom;
        }

        public int CenterX() => (Left + Right) >> 1;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class TransitionDrawable : Drawable
    {
        public TransitionDrawable(Drawable[] layers)
        {
        }

        public bool CrossFadeEnabled { get; set; }

        public void StartTransition(int durationMillis)
        {
        }
    }
}
