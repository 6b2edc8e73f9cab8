// Part of the Xamarin.Forms stand-in: Application (Current, MainPage, Resources, life cycle), ResourceDictionary, Style, Setter.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class Application : Element
    {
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

        // Setting the main page shows it: the old page disappears, the new one appears.
        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                if (value == mainPage)
                    return;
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

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
    }

    /// <summary>
    /// This stub's ResourceDictionary only offers the two Add methods; the Xamarin.Forms class can
    /// also look resources up by key, through its indexer, TryGetValue and ContainsKey.
    /// </summary>
    public class ResourceDictionary
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Add(string key, object value) { values.Add(key, value); }

        // An implicit style: kept under the full name of its target type.
        public void Add(Style style) { values[style.TargetType.FullName] = style; }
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
