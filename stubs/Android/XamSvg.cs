// Stand-in for XamSvg (Vapolia): SVG images keep the resource path they are given and draw nothing.
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace XamSvg
{
    public static class Setup
    {
        public static void InitSvgLib()
        {
        }
    }

    public class SvgImageView : ImageView
    {
        public SvgImageView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }
}

namespace XamSvg.Shared
{
    public static class Config
    {
        public static List<Assembly> ResourceAssemblies { get; set; }
    }
}

namespace XamSvg.Shared.Cross
{
    public static class SvgFactory
    {
        public static Drawable GetDrawable(string path, string colorMapping) => new SvgDrawable { Path = path, ColorMapping = colorMapping };
    }

    public class SvgDrawable : Drawable
    {
        public string Path { get; internal set; }
        public string ColorMapping { get; internal set; }
    }
}
