// Part of the Xamarin.Forms stand-in: DataTemplate, cells and ListView (which realizes one cell per item).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }
        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }

        public object CreateContent() { return loadTemplate(); }
    }

    public abstract class Cell : Element { }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get { return view; }
            set
            {
                if (view == value)
                    return;
                Release(view);
                view = value;
                Adopt(view);
                OnPropertyChanged("View");
            }
        }

        internal override IEnumerable<Element> ChildElements { get { return new Element[] { view }; } }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextCell));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create("Detail", typeof(string), typeof(TextCell));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string Detail { get { return (string)GetValue(DetailProperty); } set { SetValue(DetailProperty, value); } }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).ItemsSourceSet((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null,
            (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView));
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(ListView), -1);

        List<Cell> cells = new List<Cell>();

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public bool HasUnevenRows { get { return (bool)GetValue(HasUnevenRowsProperty); } set { SetValue(HasUnevenRowsProperty, value); } }
        public int RowHeight { get { return (int)GetValue(RowHeightProperty); } set { SetValue(RowHeightProperty, value); } }

        // The rows: one cell per item of ItemsSource, made from ItemTemplate, with the item as BindingContext.
        public IReadOnlyList<Cell> RealizedCells { get { return cells; } }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        // User action: the user taps a row. As in Xamarin.Forms the row's item becomes SelectedItem
        // (raising ItemSelected when it changes).
        public void SendItemTapped(object item)
        {
            // Only SelectedItem is set here. Xamarin.Forms also raises ItemTapped on every tap,
            // and this stub has no such event.
            SelectedItem = item;
        }

        void ItemsSourceSet(IEnumerable oldSource, IEnumerable newSource)
        {
            var oldNotifier = oldSource as INotifyCollectionChanged;
            if (oldNotifier != null)
                oldNotifier.CollectionChanged -= ItemsChanged;
            var newNotifier = newSource as INotifyCollectionChanged;
            if (newNotifier != null)
                newNotifier.CollectionChanged += ItemsChanged;
            Realize();
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Realize();
        }

        /// <summary>
        /// Every change to ItemsSource, to ItemTemplate or to a notifying collection throws away
        /// and rebuilds all cells at once, one per item. Xamarin.Forms' ListView instead creates
        /// its cells on demand as rows are shown, so RealizedCells has no counterpart there.
        /// </summary>
        void Realize()
        {
            foreach (var old in cells)
                Release(old);
            var realized = new List<Cell>();
            var source = ItemsSource;
            if (source != null)
            {
                var template = ItemTemplate;
                foreach (object item in new List<object>(Items(source)))
                {
                    Cell cell = template != null ? (Cell)template.CreateContent() : new TextCell { Text = item?.ToString() };
                    cell.BindingContext = item;
                    Adopt(cell);
                    realized.Add(cell);
                }
            }
            cells = realized;
        }

        static IEnumerable<object> Items(IEnumerable source)
        {
            foreach (object item in source)
                yield return item;
        }
    }
}
