// Part of the Xamarin.Forms stand-in: the element tree (Element, VisualElement, View), child collections and gestures.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        Element parent;

        public Element Parent
        {
            get { return parent; }
            set
            {
                if (parent == value)
                    return;
                parent = value;
                if (value != null)
                    SetInheritedBindingContext(value.BindingContext);
            }
        }

        // The elements whose BindingContext follows this one.
        internal virtual IEnumerable<Element> ChildElements
        {
            get { return new Element[0]; }
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in ChildElements)
                if (child != null)
                    child.SetInheritedBindingContext(BindingContext);
            base.OnBindingContextChanged();
        }

        internal void Adopt(Element child)
        {
            if (child != null)
                child.Parent = this;
        }

        internal void Release(Element child)
        {
            if (child != null && child.Parent == this)
                child.Parent = null;
        }
    }

    // A list of child elements that sets and clears their Parent.
    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        internal ElementCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void SetItem(int index, T item)
        {
            owner.Release(this[index]);
            base.SetItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            owner.Release(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                owner.Release(item);
            base.ClearItems();
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
        public double WidthRequest { get { return (double)GetValue(WidthRequestProperty); } set { SetValue(WidthRequestProperty, value); } }
        public double HeightRequest { get { return (double)GetValue(HeightRequestProperty); } set { SetValue(HeightRequestProperty, value); } }

        public bool Focus()
        {
            // Always reports success in this stub; Xamarin.Forms asks the platform for focus and
            // can return false, for example when no renderer handles the request.
            return true;
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        /// <summary>
        /// A plain list in this stub, so added recognizers get no Parent and no inherited
        /// BindingContext; Xamarin.Forms makes the view the parent of each recognizer added.
        /// </summary>
        readonly List<IGestureRecognizer> gestureRecognizers = new List<IGestureRecognizer>();

        public LayoutOptions HorizontalOptions { get { return (LayoutOptions)GetValue(HorizontalOptionsProperty); } set { SetValue(HorizontalOptionsProperty, value); } }
        public LayoutOptions VerticalOptions { get { return (LayoutOptions)GetValue(VerticalOptionsProperty); } set { SetValue(VerticalOptionsProperty, value); } }
        public IList<IGestureRecognizer> GestureRecognizers { get { return gestureRecognizers; } }
    }

    public interface IGestureRecognizer { }

    public sealed class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        // User action: the user taps the view that holds this recognizer.
        public void SendTapped(View sender)
        {
            // Only raises Tapped in this stub; the Xamarin.Forms tap recognizer also runs its
            // Command with CommandParameter, and neither exists here.
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }
}
