// Part of the Xamarin.Forms stand-in: Application (Current, MainPage, modal stack, Resources, life cycle), ResourceDictionary, Style, Setter.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static readonly List<Page> modalsWithoutApplication = new List<Page>();
        readonly List<Page> modals = new List<Page>();
        Page mainPage;
        ResourceDictionary resources;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        // Setting the main page shows it: the old page (and any modal page) disappears, the new one appears.
        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                if (value == mainPage)
                    return;
                if (modals.Count > 0)
                {
                    modals[modals.Count - 1].SendDisappearing();
                    foreach (var modal in modals)
                        Release(modal);
                    modals.Clear();
                }
                Page old = mainPage;
                if (old != null)
                {
                    old.SendDisappearing();
                    Release(old);
                }
                mainPage = value;
                if (value != null)
                {
                    Adopt(value);
                    value.SendAppearing();
                }
                OnPropertyChanged("MainPage");
            }
        }

        internal static List<Page> Modals
        {
            get { var app = Current; return app != null ? app.modals : modalsWithoutApplication; }
        }

        static Page VisiblePage
        {
            get
            {
                var stack = Modals;
                return stack.Count > 0 ? stack[stack.Count - 1] : Current?.MainPage;
            }
        }

        internal static void PushModal(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            VisiblePage?.SendDisappearing();
            Modals.Add(page);
            Current?.Adopt(page);
            page.SendAppearing();
        }

        internal static Page PopModal()
        {
            var stack = Modals;
            if (stack.Count == 0)
                return null;
            Page top = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            top.SendDisappearing();
            VisiblePage?.SendAppearing();
            Current?.Release(top);
            return top;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Add(string key, object value) { values.Add(key, value); }

        // An implicit style: kept under the full name of its target type.
        public void Add(Style style) { values[style.TargetType.FullName] = style; }

        public object this[string key]
        {
            get
            {
                object value;
                if (values.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set { values[key] = value; }
        }

        public bool ContainsKey(string key) { return values.ContainsKey(key); }
    }

    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
            Setters = new List<Setter>();
        }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }
}
