// Stand-in for MvvmCross 6.1's binding targets and converters (MvvmCross.Binding(.Bindings.Target…), .Converters, .UI, Android target bindings), written from this repository's callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.UI;

namespace MvvmCross.UI
{
    public enum MvxVisibility : byte
    {
        Visible,
        Collapsed,
        Hidden
    }
}

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }

    internal static class MvxBindingTools
    {
        /// <summary>The value as the type: null as its default, an MvxVisibility or bool as ViewStates, text as an enum, IConvertible values changed.</summary>
        public static object Convert(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return type.IsValueType && underlying == type ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (underlying == typeof(ViewStates) && (value is MvxVisibility || value is bool))
                return value is MvxVisibility.Hidden ? ViewStates.Invisible : value is MvxVisibility.Visible || value is true ? ViewStates.Visible : ViewStates.Gone;
            if (underlying.IsEnum && value is string text)
                return Enum.Parse(underlying, text, true);
            return value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying) ? System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture) : value;
        }

        /// <summary>The public property of the type or of the nearest base type declaring it (a property hidden with "new" included).</summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        /// <summary>On the main thread (the main looper's): at once when there, else posted through the main-thread dispatcher (at once without one).</summary>
        public static void RunOnMainThread(Action action)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            if (dispatcher == null || Looper.MainLooper.IsCurrentThread)
                action();
            else
                dispatcher.RequestMainThreadAction(action);
        }
    }
}

namespace MvvmCross.Binding.Extensions
{
    // The namespace is imported (TransitionTextTargetBinding) but none of its types used.
    internal static class MvxBindingExtensionsNamespace
    {
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    /// <summary>The target side of a binding: takes the source's values; a two-way one raises ValueChanged when the target changes.</summary>
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
        void SetValue(object value);
    }

    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>A property of the target, set by reflection (one-way).</summary>
    public class MvxPropertyInfoTargetBinding : IMvxTargetBinding
    {
        private readonly PropertyInfo property;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
        {
            Target = target;
            property = targetPropertyInfo;
        }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public Type TargetType => property.PropertyType;

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected object Target { get; }

        public void SetValue(object value)
        {
            value = MvxBindingTools.Convert(value, TargetType);
            if (!property.CanRead || !Equals(property.GetValue(Target), value))
                property.SetValue(Target, value);
        }

        public virtual void Dispose()
        {
        }

        protected void FireValueChanged(object value) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(value));
    }

    /// <summary>An event of the target (e.g. a view's Click) that runs the bound command when it can execute; a view clicked so is enabled as the command can execute.</summary>
    internal sealed class MvxEventCommandTargetBinding : IMvxTargetBinding
    {
        private readonly object target;
        private readonly EventInfo eventInfo;
        private readonly Delegate handler;
        private ICommand command;

        public MvxEventCommandTargetBinding(object target, EventInfo eventInfo)
        {
            this.target = target;
            this.eventInfo = eventInfo;
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            eventInfo.AddEventHandler(target, handler);
        }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public Type TargetType => typeof(ICommand);

        public MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public void SetValue(object value)
        {
            if (command != null)
                command.CanExecuteChanged -= OnCanExecuteChanged;
            command = value as ICommand;
            if (command != null)
                command.CanExecuteChanged += OnCanExecuteChanged;
            OnCanExecuteChanged(null, EventArgs.Empty);
        }

        public void Dispose()
        {
            eventInfo.RemoveEventHandler(target, handler);
            if (command != null)
                command.CanExecuteChanged -= OnCanExecuteChanged;
        }

        private void OnEvent(object sender, EventArgs args)
        {
            if (command?.CanExecute(null) == true)
                command.Execute(null);
        }

        private void OnCanExecuteChanged(object sender, EventArgs args)
        {
            if (target is View view && eventInfo.Name == nameof(View.Click))
                MvxBindingTools.RunOnMainThread(() => view.Enabled = command?.CanExecute(null) ?? true);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        /// <summary>
        /// This stub stores one creator per target type and name, whereas MvvmCross's registry
        /// takes IMvxPluginTargetBindingFactory objects.
        /// </summary>
        void RegisterFactory(Type targetType, string targetName, Func<object, IMvxTargetBinding> creator);

        /// <summary>The custom binding registered under the name for the nearest of the target's types, else the built-in one.</summary>
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
        {
            registry.RegisterFactory(typeof(TView), customName, target => creator((TView)target));
        }
    }

    /// <summary>
    /// Custom bindings by (type, name), a later registration replacing an earlier one. Built in: Text of a TextView and Checked
    /// of a CompoundButton (two-way), any other public property (one-way), and any event (e.g. Click) run as the bound ICommand.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type Type, string Name), Func<object, IMvxTargetBinding>> factories = new Dictionary<(Type, string), Func<object, IMvxTargetBinding>>();

        public void RegisterFactory(Type targetType, string targetName, Func<object, IMvxTargetBinding> creator)
        {
            lock (factories)
                factories[(targetType, targetName)] = creator;
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            List<KeyValuePair<(Type Type, string Name), Func<object, IMvxTargetBinding>>> candidates;
            lock (factories)
                candidates = factories.Where(f => f.Key.Name == targetName && f.Key.Type.IsInstanceOfType(target)).ToList();
            var nearest = candidates.FirstOrDefault(c => candidates.All(o => o.Key.Type == c.Key.Type || !c.Key.Type.IsAssignableFrom(o.Key.Type)));
            binding = nearest.Value != null ? nearest.Value(target) : BuiltIn(target, targetName);
            return binding != null;
        }

        private static IMvxTargetBinding BuiltIn(object target, string targetName)
        {
            var property = MvxBindingTools.FindProperty(target.GetType(), targetName);
            if (property?.CanWrite == true)
            {
                if (target is CompoundButton && targetName == nameof(CompoundButton.Checked))
                    return new MvxCompoundButtonCheckedTargetBinding(target, property);
                if (target is TextView && targetName == nameof(TextView.Text))
                    return new MvxTextViewTextTargetBinding(target, property);
                return new MvxPropertyInfoTargetBinding(target, property);
            }
            var eventInfo = target.GetType().GetEvent(targetName);
            return eventInfo != null ? new MvxEventCommandTargetBinding(target, eventInfo) : null;
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    /// <summary>A binding to a weakly held target; SetValueImpl is given the value as TValue, on the main thread.</summary>
    public abstract class MvxAndroidTargetBinding<TTarget, TValue> : IMvxTargetBinding
        where TTarget : class
    {
        private readonly WeakReference<TTarget> target;

        protected MvxAndroidTargetBinding(TTarget target)
        {
            this.target = new WeakReference<TTarget>(target);
        }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public Type TargetType => typeof(TValue);

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected TTarget Target => target.TryGetTarget(out var value) ? value : null;

        public void SetValue(object value)
        {
            var current = Target;
            if (current != null)
                SetValueImpl(current, (TValue)MvxBindingTools.Convert(value, typeof(TValue)));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void SetValueImpl(TTarget target, TValue value);

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    /// <summary>Checked of a CompoundButton, two-way (CheckedChange).</summary>
    public class MvxCompoundButtonCheckedTargetBinding : MvxPropertyInfoTargetBinding
    {
        public MvxCompoundButtonCheckedTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
            if (target is CompoundButton button)
                button.CheckedChange += OnCheckedChange;
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void Dispose()
        {
            if (Target is CompoundButton button)
                button.CheckedChange -= OnCheckedChange;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args) => FireValueChanged(args.IsChecked);
    }

    /// <summary>Text of a TextView, two-way (AfterTextChanged, as typing raises it).</summary>
    internal sealed class MvxTextViewTextTargetBinding : MvxPropertyInfoTargetBinding
    {
        public MvxTextViewTextTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
            ((TextView)target).AfterTextChanged += OnAfterTextChanged;
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void Dispose() => ((TextView)Target).AfterTextChanged -= OnAfterTextChanged;

        private void OnAfterTextChanged(object sender, AfterTextChangedEventArgs args) => FireValueChanged(((TextView)Target).Text);
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>A converter of TFrom values: a value of another type converts as default(TFrom).</summary>
    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Convert(value is TFrom from ? from : default, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            ConvertBack(value is TTo to ? to : default, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException($"{GetType().Name} does not convert");

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException($"{GetType().Name} does not convert back");
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        private readonly ConcurrentDictionary<string, IMvxValueConverter> converters = new ConcurrentDictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter) => converters[name] = converter;

        public IMvxValueConverter Find(string name) => converters.TryGetValue(name, out var converter) ? converter : null;
    }
}
