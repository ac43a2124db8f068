// Stand-in for Mono.Android's Android.Views.LayoutInflater: builds a view tree from the app's layout XML files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.V4.App;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Reads layout/NAME.xml of the app's resources (see <see cref="Resources"/>). An element names a view class: a short name
    /// (TextView) is one of Android.Widget, Android.Views or Android.Webkit; a dotted one is a class of the loaded assemblies,
    /// by its full name in any case (android.support.v7.widget.Toolbar) or its [Register] name, made with its
    /// (Context, IAttributeSet) constructor. A &lt;fragment android:name="…" android:id="…"/&gt; adds that fragment to the
    /// activity and puts its view there.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public Context Context { get; }

        /// <summary>Called with each view made and its element's attributes, before the view joins its parent (e.g. to read local:MvxBind).</summary>
        public Action<View, IAttributeSet> ViewCreated { get; set; }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = CreateTree(Resources.Instance.GetLayout(resource), root);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        private View CreateTree(XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            if (element.Name.LocalName == "fragment")
                return CreateFragmentView(attrs, parent);
            var type = FindType(element.Name.LocalName, typeof(View));
            var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                              ?? throw new InvalidOperationException($"{type} has no (Context, IAttributeSet) constructor");
            View view;
            try
            {
                view = (View)constructor.Invoke(new object[] { Context, attrs });
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException($"Error inflating class {element.Name.LocalName}", e.InnerException);
            }
            ViewCreated?.Invoke(view, attrs);
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                    group.AddView(CreateTree(child, group));
            }
            return view;
        }

        private View CreateFragmentView(IAttributeSet attrs, ViewGroup parent)
        {
            var activity = (FragmentActivity)Context;
            var id = Resources.Instance.ResolveId(View.Attribute(attrs, "id"));
            var fragment = activity.SupportFragmentManager.FindFragmentById(id)
                           ?? (Fragment)Activator.CreateInstance(FindType(View.Attribute(attrs, "name") ?? attrs.GetAttributeValue("", "class"), typeof(Fragment)));
            var view = activity.SupportFragmentManager.AddFromLayout(fragment, id, View.Attribute(attrs, "tag"), parent);
            if (view.Id == 0)
                view.Id = id;
            return view;
        }

        private static Type FindType(string name, Type baseType)
        {
            var keys = name.Contains('.') ? new[] { name.ToLowerInvariant() } : new[] { "android.widget.", "android.views.", "android.webkit." }.Select(p => p + name.ToLowerInvariant()).ToArray();
            lock (Types)
            {
                for (var pass = 0; pass < 2; pass++)
                {
                    var key = keys.FirstOrDefault(Types.ContainsKey);
                    if (key != null && baseType.IsAssignableFrom(Types[key]))
                        return Types[key];
                    foreach (var type in AndroidHost.AppTypes().Where(t => typeof(View).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t)))
                    {
                        Types[type.FullName.ToLowerInvariant()] = type;
                        if (type.GetCustomAttribute<Android.Runtime.RegisterAttribute>() is { } register)
                            Types[register.Name.Replace('/', '.').ToLowerInvariant()] = type;
                    }
                }
            }
            throw new InvalidOperationException($"Error inflating class {name}: no such class");
        }
    }
}
