// Stand-in for MvvmCross 6.1's binding engine (MvvmCross.Binding.BindingContext, fluent bindings, MvxBind layouts), written from this repository's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Android.Content;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Logging;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
        MvxBindingContext BindingContext { get; }
    }

    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);

        /// <summary>The name bound when a fluent binding names no target: the one added for the nearest of the type and its base types.</summary>
        bool TryGetDefaultName(Type type, out string name);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> names = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type type, string name)
        {
            lock (names)
                names[type] = name;
        }

        public bool TryGetDefaultName(Type type, out string name)
        {
            lock (names)
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (names.TryGetValue(t, out name))
                        return true;
                }
            }
            name = null;
            return false;
        }
    }

    /// <summary>
    /// Binds targets to paths of its DataContext; setting DataContext rebinds them all. A binding whose target property or
    /// source property is missing, or whose converter is unknown, writes one line "MvxBind: …" to the log (IMvxLog, else the
    /// console). ClearAllBindings (or Dispose) ends them.
    /// </summary>
    public class MvxBindingContext : IDisposable
    {
        private readonly List<MvxFullBinding> bindings = new List<MvxFullBinding>();
        private object dataContext;

        public object DataContext
        {
            get => dataContext;
            // Setting the value here only rebinds, whereas MvvmCross's binding context also raises
            // a DataContextChanged event, which this stub does not have.
            set
            {
                dataContext = value;
                foreach (var binding in Bindings())
                    binding.SetDataContext(value);
            }
        }

        public virtual void ClearAllBindings()
        {
            foreach (var binding in Bindings())
            {
                try
                {
                    binding.Dispose();
                }
                catch (Exception e)
                {
                    Log($"MvxBind: error clearing the binding of {binding.Description}: {e.Message}");
                }
            }
            lock (bindings)
                bindings.Clear();
        }

        public void Dispose() => ClearAllBindings();

        internal static void Log(string message)
        {
            if (Mvx.TryResolve<IMvxLog>(out var log))
                log.Warn(message);
            else
                Console.WriteLine(message);
        }

        internal void Bind(object target, MvxBindingDescription description)
        {
            var factories = Mvx.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry) ? registry : new MvxTargetBindingFactoryRegistry();
            if (!factories.TryCreateBinding(target, description.TargetName, out var targetBinding))
            {
                Log($"MvxBind: property {description.TargetName} not found on {target.GetType().Name}");
                return;
            }
            IMvxValueConverter converter = null;
            if (description.ConverterName != null
                && (!Mvx.TryResolve<IMvxValueConverterRegistry>(out var converters) || (converter = converters.Find(description.ConverterName)) == null))
                Log($"MvxBind: converter {description.ConverterName} not found ({description})");
            var binding = new MvxFullBinding(targetBinding, description, converter);
            lock (bindings)
                bindings.Add(binding);
            binding.SetDataContext(dataContext);
        }

        private List<MvxFullBinding> Bindings()
        {
            lock (bindings)
                return bindings.ToList();
        }
    }

    // Named by LinkerPleaseInclude only.
    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }
    }

    /// <summary>Bindings to the owner's DataContext (a TSource): Bind(view).For(target).To(vm => path).</summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget owner;
        /// <summary>
        /// Each Bind queues its description's Apply here, but nothing runs the queue, so each
        /// description's own Apply must be called. MvvmCross's set has an Apply that applies every
        /// binding made through it.
        /// </summary>
        private readonly List<Action> descriptions = new List<Action>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(owner.BindingContext, childTarget);
            descriptions.Add(description.Apply);
            return description;
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
        where TTarget : class
    {
        private readonly MvxBindingContext context;
        private readonly TTarget target;
        private readonly MvxBindingDescription description = new MvxBindingDescription();
        private bool applied;

        public MvxFluentBindingDescription(MvxBindingContext context, TTarget target)
        {
            this.context = context;
            this.target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath) => For(MvxBindingDescription.PathOf(targetPropertyPath.Body));

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            description.SourcePath = MvxBindingDescription.PathOf(sourceProperty.Body);
            return this;
        }

        /// <summary>Binds now (once); without For, the target's default binding name (IMvxBindingNameRegistry).</summary>
        public void Apply()
        {
            if (applied)
                return;
            applied = true;
            if (description.TargetName == null && Mvx.TryResolve<IMvxBindingNameRegistry>(out var names) && names.TryGetDefaultName(target.GetType(), out var name))
                description.TargetName = name;
            context.Bind(target, description);
        }
    }
}

namespace MvvmCross.Binding
{
    /// <summary>One binding: "Target Source[, Converter=Name[, ConverterParameter=value]][, Mode=…]".</summary>
    internal sealed class MvxBindingDescription
    {
        public string TargetName;
        public string SourcePath = "";
        public string ConverterName;
        public object ConverterParameter;
        public MvxBindingMode Mode;

        /// <summary>The bindings of a local:MvxBind value, separated by ';' (separators inside quotes or brackets aside); a value may be quoted.</summary>
        public static IEnumerable<MvxBindingDescription> Parse(string text)
        {
            foreach (var clause in Split(text, ';').Where(c => c.Trim().Length > 0))
            {
                var parts = Split(clause, ',');
                var head = parts[0].Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                if (head.Length == 0)
                    continue;
                var description = new MvxBindingDescription { TargetName = head[0], SourcePath = head.Length > 1 ? head[1].Trim() : "" };
                foreach (var option in parts.Skip(1))
                {
                    var equals = option.IndexOf('=');
                    var key = (equals < 0 ? option : option.Substring(0, equals)).Trim();
                    var value = equals < 0 ? "" : option.Substring(equals + 1).Trim().Trim('\'', '"');
                    // Only Converter, ConverterParameter and Mode are read here, and
                    // ConverterParameter stays a string. MvvmCross's Swiss syntax also takes
                    // options such as FallbackValue and parses unquoted numbers and booleans into
                    // typed values.
                    if (key == "Converter")
                        description.ConverterName = value;
                    else if (key == "ConverterParameter")
                        description.ConverterParameter = value;
                    else if (!(key == "Mode" && Enum.TryParse(value, true, out description.Mode)))
                        MvxBindingContext.Log($"MvxBind: unknown option '{option.Trim()}' in '{clause.Trim()}'");
                }
                yield return description;
            }
        }

        /// <summary>The path of a member expression: "A.B[2]" for x => x.A.B[2]; "" for x itself.</summary>
        public static string PathOf(Expression expression)
        {
            switch (expression)
            {
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert:
                    return PathOf(unary.Operand);
                case MemberExpression member:
                    var parent = PathOf(member.Expression);
                    return parent.Length == 0 ? member.Member.Name : parent + "." + member.Member.Name;
                case MethodCallExpression call when call.Method.Name == "get_Item":
                    return PathOf(call.Object) + "[" + Expression.Lambda(call.Arguments[0]).Compile().DynamicInvoke() + "]";
                case BinaryExpression index when index.NodeType == ExpressionType.ArrayIndex:
                    return PathOf(index.Left) + "[" + Expression.Lambda(index.Right).Compile().DynamicInvoke() + "]";
                default:
                    return "";
            }
        }

        public override string ToString() => $"{TargetName} {SourcePath}";

        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var start = 0;
            var depth = 0;
            char quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != '\0')
                    quote = c == quote ? '\0' : quote;
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '[')
                    depth++;
                else if (c == ']')
                    depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }
    }

    /// <summary>
    /// A source path ("A.B[0].C"; "" or "." for the source itself) read from a root: each object on the way that raises
    /// PropertyChanged for the next step (or CollectionChanged, before an indexer) makes it read again and call back.
    /// </summary>
    internal sealed class MvxSourcePath : IDisposable
    {
        private readonly List<string> steps;
        private readonly Action changed;
        private readonly List<Action> unsubscribes = new List<Action>();
        private readonly HashSet<string> logged = new HashSet<string>();
        private object root;
        private object holder;

        public MvxSourcePath(string path, Action changed)
        {
            steps = path.Replace("[", ".[").Split('.').Where(s => s.Trim().Length > 0).Select(s => s.Trim()).ToList();
            this.changed = changed;
        }

        /// <summary>False without a root or when a property on the path is missing.</summary>
        public bool HasValue { get; private set; }

        public object Value { get; private set; }

        /// <summary>The declared type of the last step.</summary>
        public Type ValueType { get; private set; } = typeof(object);

        public void SetRoot(object value)
        {
            lock (unsubscribes)
            {
                root = value;
                Read();
            }
        }

        /// <summary>Writes the value to the last step (when the whole path could be read).</summary>
        public void SetValue(object value)
        {
            lock (unsubscribes)
            {
                if (holder == null || steps.Count == 0)
                    return;
                var step = steps[steps.Count - 1];
                if (step.StartsWith("[") && holder is IList list)
                    list[int.Parse(step.Trim('[', ']'))] = value;
                else if (MvxBindingTools.FindProperty(holder.GetType(), step) is PropertyInfo property && property.CanWrite)
                    property.SetValue(holder, MvxBindingTools.Convert(value, property.PropertyType));
            }
        }

        public void Dispose()
        {
            lock (unsubscribes)
            {
                root = null;
                Unsubscribe();
            }
        }

        private void Read()
        {
            Unsubscribe();
            holder = null;
            HasValue = root != null;
            var current = root;
            var type = root?.GetType() ?? typeof(object);
            for (var i = 0; i < steps.Count && current != null; i++)
            {
                Subscribe(current, steps[i]);
                var parent = current;
                if (!TryRead(ref current, ref type, steps[i]))
                {
                    HasValue = false;
                    if (logged.Add(steps[i]))
                        MvxBindingContext.Log($"MvxBind: property {steps[i].Trim('[', ']')} not found on {parent.GetType().Name}");
                    break;
                }
                if (i == steps.Count - 1)
                    holder = parent;
            }
            Value = HasValue ? current : null;
            ValueType = type;
        }

        private static bool TryRead(ref object current, ref Type type, string step)
        {
            if (!step.StartsWith("["))
            {
                var property = MvxBindingTools.FindProperty(current.GetType(), step);
                if (property == null)
                    return false;
                try
                {
                    current = property.GetValue(current);
                }
                catch (TargetInvocationException)
                {
                    current = null;
                }
                type = property.PropertyType;
                return true;
            }
            var key = step.Trim('[', ']');
            if (current is IList list && int.TryParse(key, out var position))
            {
                current = position < list.Count ? list[position] : null;
                type = typeof(object);
                return true;
            }
            var indexer = current.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            if (indexer == null)
                return false;
            try
            {
                current = indexer.GetValue(current, new[] { MvxBindingTools.Convert(key, indexer.GetIndexParameters()[0].ParameterType) });
            }
            catch (TargetInvocationException)
            {
                current = null;
            }
            type = indexer.PropertyType;
            return true;
        }

        private void Subscribe(object source, string step)
        {
            var isIndexer = step.StartsWith("[");
            if (source is INotifyPropertyChanged notifier)
            {
                PropertyChangedEventHandler handler = (sender, args) =>
                {
                    if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == step || (isIndexer && args.PropertyName == "Item[]"))
                        OnChanged();
                };
                notifier.PropertyChanged += handler;
                unsubscribes.Add(() => notifier.PropertyChanged -= handler);
            }
            if (isIndexer && source is INotifyCollectionChanged collection)
            {
                NotifyCollectionChangedEventHandler handler = (sender, args) => OnChanged();
                collection.CollectionChanged += handler;
                unsubscribes.Add(() => collection.CollectionChanged -= handler);
            }
        }

        private void OnChanged()
        {
            lock (unsubscribes)
            {
                if (root == null)
                    return;
                Read();
            }
            changed();
        }

        private void Unsubscribe()
        {
            unsubscribes.ForEach(unsubscribe => unsubscribe());
            unsubscribes.Clear();
        }
    }

    /// <summary>
    /// A source path bound to a target: the source's value (through the converter) goes to the target on the main thread,
    /// at once and on each change (OneWay, TwoWay) or once per data context (OneTime); the target's changes go back to the
    /// source (TwoWay, OneWayToSource). Default is the target's mode. An error is logged, not thrown.
    /// </summary>
    internal sealed class MvxFullBinding : IDisposable
    {
        private readonly IMvxTargetBinding target;
        private readonly MvxSourcePath source;
        private readonly IMvxValueConverter converter;
        private readonly MvxBindingMode mode;
        private bool updatingTarget;
        private bool disposed;

        public MvxFullBinding(IMvxTargetBinding target, MvxBindingDescription description, IMvxValueConverter converter)
        {
            this.target = target;
            this.converter = converter;
            Description = description;
            mode = description.Mode == MvxBindingMode.Default ? target.DefaultMode : description.Mode;
            source = new MvxSourcePath(description.SourcePath, () =>
            {
                if (mode == MvxBindingMode.OneWay || mode == MvxBindingMode.TwoWay)
                    UpdateTarget();
            });
            if (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWayToSource)
                target.ValueChanged += OnTargetChanged;
        }

        public MvxBindingDescription Description { get; }

        public void SetDataContext(object dataContext)
        {
            source.SetRoot(dataContext);
            if (mode != MvxBindingMode.OneWayToSource)
                UpdateTarget();
        }

        public void Dispose()
        {
            disposed = true;
            target.ValueChanged -= OnTargetChanged;
            source.Dispose();
            target.Dispose();
        }

        private void UpdateTarget() => MvxBindingTools.RunOnMainThread(() =>
        {
            if (disposed || !source.HasValue)
                return;
            try
            {
                var value = source.Value;
                if (converter != null)
                    value = converter.Convert(value, target.TargetType, Description.ConverterParameter, CultureInfo.CurrentUICulture);
                updatingTarget = true;
                target.SetValue(value);
            }
            catch (Exception e)
            {
                MvxBindingContext.Log($"MvxBind: error binding {Description}: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
            }
            finally
            {
                updatingTarget = false;
            }
        });

        private void OnTargetChanged(object sender, MvxTargetChangedEventArgs args)
        {
            if (updatingTarget || disposed)
                return;
            try
            {
                var value = converter != null ? converter.ConvertBack(args.Value, source.ValueType, Description.ConverterParameter, CultureInfo.CurrentUICulture) : args.Value;
                source.SetValue(value);
            }
            catch (Exception e)
            {
                MvxBindingContext.Log($"MvxBind: error binding back {Description}: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    /// <summary>
    /// Inflates layouts binding each view's local:MvxBind attribute (see MvxBindingDescription) to the DataContext; clearing
    /// the bindings also clears the item views of the MvxRecyclerViews it inflated.
    /// </summary>
    public class MvxAndroidBindingContext : MvxBindingContext
    {
        private readonly List<MvxRecyclerView> recyclerViews = new List<MvxRecyclerView>();

        public View BindingInflate(Context context, int resourceId, ViewGroup viewGroup, bool attachToRoot = false)
        {
            var bound = new List<(View View, string Text)>();
            var inflater = LayoutInflater.From(context);
            inflater.ViewCreated = (view, attrs) =>
            {
                for (var i = 0; i < attrs.AttributeCount; i++)
                {
                    if (attrs.GetAttributeName(i) == "MvxBind")
                        bound.Add((view, attrs.GetAttributeValue(i)));
                }
                if (view is MvxRecyclerView recyclerView)
                {
                    lock (recyclerViews)
                        recyclerViews.Add(recyclerView);
                }
            };
            var result = inflater.Inflate(resourceId, viewGroup, attachToRoot);
            foreach (var (view, text) in bound)
            {
                foreach (var description in MvxBindingDescription.Parse(text))
                    Bind(view, description);
            }
            return result;
        }

        public override void ClearAllBindings()
        {
            base.ClearAllBindings();
            List<MvxRecyclerView> inflated;
            lock (recyclerViews)
            {
                inflated = recyclerViews.ToList();
                recyclerViews.Clear();
            }
            inflated.ForEach(r => r.ClearItems());
        }
    }
}
