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
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged;

        BindableProperty(string propertyName, Type returnType, object defaultValue, BindingPropertyChangedDelegate propertyChanged)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            PropertyChanged = propertyChanged;
        }

        /// <summary>
        /// Here declaringType is ignored, and there is no binding mode, validation or coercion;
        /// Xamarin.Forms's Create takes a default BindingMode and such delegates, and its bindings
        /// can write back to the source.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            return new BindableProperty(propertyName, returnType, defaultValue, propertyChanged);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue);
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

        public void ClearValue(BindableProperty property)
        {
            SetValue(property, property.DefaultValue);
            values.Remove(property);
        }

        public void SetValue(BindableProperty property, object value)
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
            // No PropertyChanging is raised before the change in this stub, unlike Xamarin.Forms,
            // which raises it before the new value is stored.
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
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

    public abstract class BindingBase
    {
    }

    public sealed class Binding : BindingBase
    {
        public Binding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    // One applied binding: follows the path from the target's BindingContext
    // and listens to PropertyChanged of every object on the path.
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        string[] Parts
        {
            get
            {
                string path = (binding.Path ?? ".").Trim();
                if (path == "" || path == ".")
                    return new string[0];
                // Paths are split only on dots, so an indexer part like "Items[0]" is read as a
                // member name and gives null, where Xamarin.Forms indexes into the collection.
                return path.Split('.');
            }
        }

        public void Detach()
        {
            foreach (var n in listened)
                n.PropertyChanged -= SourceChanged;
            listened.Clear();
        }

        /// <summary>
        /// In this stub, any property change on any object of the path re-applies the whole
        /// binding; Xamarin.Forms reacts only when the changed name is the one on the path, or is
        /// null or empty.
        /// </summary>
        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Apply();
        }

        public void Apply()
        {
            Detach();
            object current = target.BindingContext;
            bool resolved = current != null;
            foreach (string part in Parts)
            {
                if (current == null) { resolved = false; break; }
                Listen(current);
                current = ReadMember(current, part);
            }
            target.SetValue(property, resolved ? current : property.DefaultValue);
        }

        void Listen(object obj)
        {
            var n = obj as INotifyPropertyChanged;
            if (n != null)
            {
                n.PropertyChanged += SourceChanged;
                listened.Add(n);
            }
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
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return Enum.Parse(underlying, value.ToString());
            if (value is IConvertible)
                return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
