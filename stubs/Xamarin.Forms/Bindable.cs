// Part of the Xamarin.Forms stand-in: bindable properties, bindings and binding contexts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate PropertyChanged;

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode, BindingPropertyChangedDelegate propertyChanged)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            PropertyChanged = propertyChanged;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
                propertyChanged: (b, o, n) => b.BindingContextSet());

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        bool inheritingContext;
        internal bool ContextSetExplicitly;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return GetValue(BindingContextProperty); }
            set { SetValue(BindingContextProperty, value); }
        }

        public object GetValue(BindableProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            SetValueCore(property, value, true);
        }

        public void ClearValue(BindableProperty property)
        {
            SetValueCore(property, property.DefaultValue, true);
            values.Remove(property);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            SetValueCore(property, value, false);
        }

        void SetValueCore(BindableProperty property, object value, bool fromUser)
        {
            value = BindingExpression.ConvertTo(value, property.ReturnType);
            if (property == BindingContextProperty && !inheritingContext)
                ContextSetExplicitly = true;
            object old = GetValue(property);
            if (Equals(old, value) && values.ContainsKey(property))
                return;
            bool changed = !Equals(old, value);
            values[property] = value;
            if (!changed)
                return;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            BindingExpression expression;
            if (fromUser && bindings.TryGetValue(property, out expression))
                expression.PushBack(value);
        }

        internal void SetInheritedBindingContext(object context)
        {
            if (ContextSetExplicitly)
                return;
            inheritingContext = true;
            try { SetValue(BindingContextProperty, context); }
            finally { inheritingContext = false; }
        }

        void BindingContextSet()
        {
            foreach (var expression in new List<BindingExpression>(bindings.Values))
                expression.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            BindingExpression old;
            if (bindings.TryGetValue(targetProperty, out old))
                old.Detach();
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            bindings[targetProperty] = expression;
            expression.Apply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path)
        {
            self.SetBinding(targetProperty, new Binding(path));
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // One applied binding: follows the path from the source (or the target's BindingContext)
    // and listens to PropertyChanged of every object on the path.
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();
        bool pushing;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        BindingMode Mode
        {
            get { return binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode; }
        }

        string[] Parts
        {
            get
            {
                string path = (binding.Path ?? ".").Trim();
                if (path == "" || path == ".")
                    return new string[0];
                return path.Split('.');
            }
        }

        public void Detach()
        {
            foreach (var n in listened)
                n.PropertyChanged -= SourceChanged;
            listened.Clear();
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!pushing)
                Apply();
        }

        public void Apply()
        {
            Detach();
            object current = binding.Source ?? target.BindingContext;
            bool resolved = current != null;
            foreach (string part in Parts)
            {
                if (current == null) { resolved = false; break; }
                Listen(current);
                current = ReadMember(current, part);
            }
            if (Mode == BindingMode.OneWayToSource)
                return;
            object value = resolved ? current : null;
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null && value != null)
                value = string.Format(binding.StringFormat, value);
            target.SetValueFromBinding(property, resolved || binding.Converter != null ? value : property.DefaultValue);
        }

        void Listen(object obj)
        {
            var n = obj as INotifyPropertyChanged;
            if (n != null && Mode != BindingMode.OneTime)
            {
                n.PropertyChanged += SourceChanged;
                listened.Add(n);
            }
        }

        public void PushBack(object value)
        {
            if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)
                return;
            string[] parts = Parts;
            if (parts.Length == 0)
                return;
            object current = binding.Source ?? target.BindingContext;
            for (int i = 0; i < parts.Length - 1 && current != null; i++)
                current = ReadMember(current, parts[i]);
            if (current == null)
                return;
            PropertyInfo info = current.GetType().GetProperty(parts[parts.Length - 1]);
            if (info == null || !info.CanWrite)
                return;
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, info.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            pushing = true;
            try { info.SetValue(current, ConvertTo(value, info.PropertyType)); }
            catch (FormatException) { }
            finally { pushing = false; }
        }

        static object ReadMember(object obj, string name)
        {
            Type type = obj.GetType();
            PropertyInfo info = type.GetProperty(name);
            if (info != null)
                return info.GetValue(obj);
            FieldInfo field = type.GetField(name);
            return field != null ? field.GetValue(obj) : null;
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (type == typeof(ImageSource) && value is string)
                return (ImageSource)(string)value;
            if (type == typeof(WebViewSource) && value is string)
                return (WebViewSource)(string)value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return Enum.Parse(underlying, value.ToString());
            if (value is IConvertible)
                return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
