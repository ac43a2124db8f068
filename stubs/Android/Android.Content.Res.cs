// Stand-in for Mono.Android's Android.Content.Res namespace: Resources read from the app's Resources folder, TypedArray, Configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources. Ids are the constants of the app's <c>Resource</c> class (found by reflection: the class named
    /// Resource with nested classes, e.g. Jalvarex.Droid.Resource.Id) and of Android.Resource; an "@+id/name" that the
    /// class lacks gets a fresh id. Values (strings, integers…) come from <c>values/*.xml</c> and layouts from
    /// <c>layout/*.xml</c> under <see cref="AndroidHost.ResourceFolder"/>.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        private readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string> { ["integer/ConfigShortAnimTime"] = "200" };
        private bool loaded;
        private int nextId = 0x7f0a8000;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id) => GetValue(id, "string");

        public int GetInteger(int id) => int.Parse(GetValue(id, "integer"));

        /// <summary>The id of a resource by type and name ("id", "layout", "string"…); a new id for an unknown "id"; 0 otherwise.</summary>
        public int GetIdentifier(string name, string defType, string defPackage = null)
        {
            lock (ids)
            {
                Load();
                var key = defType + "/" + name;
                if (ids.TryGetValue(key, out var id))
                    return id;
                if (defType != "id")
                    return 0;
                // An unknown "id" gets a new id from 0x7f0a8000 upward; Android returns 0 for it.
                // The defPackage argument is ignored.
                ids[key] = id = nextId++;
                names[id] = key;
                return id;
            }
        }

        public string GetResourceEntryName(int resid) => GetName(resid).Split('/')[1];

        /// <summary>The layout XML of a layout id.</summary>
        internal XElement GetLayout(int id)
        {
            var name = GetName(id).Split('/')[1];
            var folder = Path.Combine(AndroidHost.Current.ResourceFolder, "layout");
            var file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (file == null)
                throw new NotFoundException($"layout/{name} not found in {folder}");
            return XDocument.Load(file).Root;
        }

        /// <summary>A layout attribute's value: "@string/x" resolved, anything else as written.</summary>
        internal string ResolveText(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
                return value;
            lock (ids)
            {
                Load();
                return values.TryGetValue(value.Substring(1), out var text) ? text : throw new NotFoundException($"{value} has no value");
            }
        }

        /// <summary>An id reference of a layout ("@+id/x", "@id/x", "@android:id/x").</summary>
        internal int ResolveId(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            var name = value.Substring(value.IndexOf('/') + 1);
            return GetIdentifier(value.StartsWith("@android:") ? "android:" + name : name, "id");
        }

        private string GetName(int id)
        {
            lock (ids)
            {
                Load();
                return names.TryGetValue(id, out var name) ? name : throw new NotFoundException($"Resource ID #0x{id:x}");
            }
        }

        private string GetValue(int id, string type)
        {
            var name = GetName(id);
            lock (ids)
                return values.TryGetValue(name, out var value) ? value : throw new NotFoundException($"{type} {name} has no value");
        }

        private void Load()
        {
            if (loaded)
                return;
            loaded = true;
            AddConstants(typeof(Android.Resource), "android:");
            var app = Application.Context.GetType().Assembly;
            foreach (var resourceClass in AndroidHost.AppTypes().Where(t => t.Name == "Resource" && t.Assembly != typeof(Resources).Assembly && t.GetNestedTypes().Length > 0)
                         .OrderBy(t => t.Assembly == app ? 0 : 1))
                AddConstants(resourceClass, "");
            var folder = Path.Combine(AndroidHost.Current.ResourceFolder, "values");
            if (!Directory.Exists(folder))
                return;
            foreach (var element in Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
                values[(element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName) + "/" + (string)element.Attribute("name")] = element.Value;
        }

        private void AddConstants(Type resourceClass, string prefix)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                var type = nested.Name.ToLowerInvariant();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var key = type + "/" + prefix + field.Name;
                    var id = (int)field.GetValue(null);
                    ids.TryAdd(key, id);
                    names.TryAdd(id, prefix == "" ? key : type + "/" + field.Name);
                }
            }
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    [Flags]
    public enum ScreenLayout
    {
        SizeNormal = 2,
        SizeLarge = 3,
        SizeMask = 15
    }

    public class Configuration : Java.Lang.Object
    {
        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
    }

    /// <summary>Styled attributes, not resolved: each getter gives back its default.</summary>
    public class TypedArray : Java.Lang.Object
    {
        /// <summary>
        /// Every getter returns its default or null, and the index is ignored. Android returns the
        /// styled attribute's value when one is set.
        /// </summary>
        public bool GetBoolean(int index, bool defValue) => defValue;

        public Color GetColor(int index, int defValue) => new Color(defValue);

        public int GetDimensionPixelSize(int index, int defValue) => defValue;

        public int GetInt(int index, int defValue) => defValue;

        public string GetString(int index) => null;

        /// <summary>
        /// Does nothing here; Android returns the array to its pool, and using it after that is an
        /// error.
        /// </summary>
        public void Recycle()
        {
        }
    }
}
