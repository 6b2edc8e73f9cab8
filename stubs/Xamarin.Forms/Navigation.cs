// Part of the Xamarin.Forms stand-in: INavigation and the per-page navigation that routes to the NavigationPage
// holding the page. Every task is already completed when returned.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
    }

    sealed class NavigationProxy : INavigation
    {
        readonly Page owner;
        internal NavigationPage LastNavigationPage;

        public NavigationProxy(Page owner) { this.owner = owner; }

        // The NavigationPage holding the page: the nearest one up the tree, else the last one it was pushed on.
        NavigationPage Host
        {
            get
            {
                for (Element e = owner; e != null; e = e.Parent)
                {
                    var nav = e as NavigationPage;
                    if (nav != null)
                        return nav;
                }
                return LastNavigationPage;
            }
        }

        NavigationPage RequireHost()
        {
            var nav = Host;
            if (nav == null)
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            return nav;
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get { var nav = Host; return nav == null ? new List<Page>() : new List<Page>(nav.Stack); }
        }

        // Nothing here shows modal pages.
        public IReadOnlyList<Page> ModalStack { get { return new List<Page>(); } }

        public Task PushAsync(Page page) { RequireHost().Push(page); return Task.CompletedTask; }
        public Task PushAsync(Page page, bool animated) { return PushAsync(page); }
        public Task<Page> PopAsync() { return Task.FromResult(Host?.Pop()); }
        public Task<Page> PopAsync(bool animated) { return PopAsync(); }
    }
}
