// Part of the Xamarin.Forms stand-in: pages (Page, ContentPage, NavigationPage), appearing/disappearing and alerts answered by the host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    // One alert or action sheet a page shows; the host (Page.AlertAnswerer) chooses the answer.
    public class AlertRequest
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Accept { get; set; }
        public string Cancel { get; set; }
        public string[] Buttons { get; set; }
        public bool IsActionSheet { get; set; }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page));
        public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(FileImageSource), typeof(Page));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));

        // Host hook: raised each time a page is sent OnAppearing, just before it (a NavigationPage first, then the page it shows).
        public static event Action<Page> Appeared;

        // Host hook: chooses the button text answering an alert or action sheet; null answers Cancel.
        public static Func<AlertRequest, string> AlertAnswerer;

        readonly ElementCollection<ToolbarItem> toolbarItems;
        readonly NavigationProxy navigation;
        internal bool HasAppeared;

        public Page()
        {
            toolbarItems = new ElementCollection<ToolbarItem>(this);
            navigation = new NavigationProxy(this);
        }

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public FileImageSource Icon { get { return (FileImageSource)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public IList<ToolbarItem> ToolbarItems { get { return toolbarItems; } }
        public INavigation Navigation { get { return navigation; } }

        internal NavigationProxy NavigationProxy { get { return navigation; } }

        protected virtual void OnAppearing() { }

        // The child page shown inside this one (NavigationPage: its current page).
        internal virtual Page VisibleChild { get { return null; } }

        internal void SendAppearing()
        {
            if (HasAppeared)
                return;
            HasAppeared = true;
            Appeared?.Invoke(this);
            OnAppearing();
            VisibleChild?.SendAppearing();
        }

        internal void SendDisappearing()
        {
            if (!HasAppeared)
                return;
            // No OnDisappearing override or Disappearing event runs in this stub, unlike
            // Xamarin.Forms; only the flag is cleared and the shown child page is told to
            // disappear.
            HasAppeared = false;
            VisibleChild?.SendDisappearing();
        }

        static string Answer(AlertRequest request)
        {
            var answerer = AlertAnswerer;
            return answerer != null ? answerer(request) : request.Cancel;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            // The answer is thrown away and the task is finished at once, whereas in Xamarin.Forms
            // the task completes only when the user dismisses the alert.
            Answer(new AlertRequest { Title = title, Message = message, Cancel = cancel, Buttons = new string[0] });
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            // The answer is chosen synchronously by AlertAnswerer, or is Cancel when no answerer
            // is set; Xamarin.Forms waits for the user's choice in a dialog.
            string answer = Answer(new AlertRequest { Title = title, Message = message, Accept = accept, Cancel = cancel, Buttons = new string[0] });
            return Task.FromResult(answer != null && answer == accept);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).Release((Element)o); ((Element)b).Adopt((Element)n); });

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<Element> ChildElements { get { return new Element[] { Content }; } }
    }

    // A stack of pages: the top one is shown; pushing hides the old top, popping reveals the one below.
    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Page CurrentPage { get { return stack.Count > 0 ? stack[stack.Count - 1] : null; } }
        internal IReadOnlyList<Page> Stack { get { return stack; } }

        internal override Page VisibleChild { get { return CurrentPage; } }
        internal override IEnumerable<Element> ChildElements { get { return stack.ToArray(); } }

        public static void SetHasBackButton(Page page, bool value) { page.SetValue(HasBackButtonProperty, value); }

        public Task PushAsync(Page page) { Push(page); return Task.CompletedTask; }
        public Task<Page> PopAsync() { return Task.FromResult(Pop()); }

        void Adopt(Page page)
        {
            page.Parent = this;
            page.NavigationProxy.LastNavigationPage = this;
        }

        internal void Push(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (stack.Contains(page))
                throw new InvalidOperationException("Page must not already be present on the navigation stack.");
            Page old = CurrentPage;
            stack.Add(page);
            Adopt(page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
        }

        internal Page Pop()
        {
            if (stack.Count <= 1)
                return null;
            Page top = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            if (HasAppeared)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            Release(top);
            return top;
        }
    }
}
