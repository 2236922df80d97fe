// Stand-in for the platform renderers: finds the page a phone would show (Shell item, pushed or modal
// page, selected tab), builds a Shell item's page when it is asked for, marks each page it shows as
// platform-enabled and sends it Appearing, and Disappearing to the page it hides.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;

namespace DraveRen.Platform
{
    public class Screen
    {
        static readonly PropertyInfo platformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        readonly MainLoop loop;
        Page shown, shownTab;

        public Screen(MainLoop loop) => this.loop = loop;

        /// <summary>The page on screen; for a TabbedPage, the selected tab.</summary>
        public Page Shown => loop.Invoke(() => { Refresh(); return shownTab ?? shown; });

        /// <summary>The page on screen, the TabbedPage itself where there are tabs.</summary>
        public Page Top => loop.Invoke(() => { Refresh(); return shown; });

        Timer frames;

        /// <summary>Checks what is shown at every frame, as a renderer draws it (20 a second).</summary>
        internal void Attach(Application app)
        {
            frames?.Dispose();
            frames = new Timer(_ => loop.Post(__ => Refresh(), null), null, 0, 50);
        }

        /// <summary>Brings what is shown up to date, as a renderer does after each change.</summary>
        public void Refresh()
        {
            var root = Application.Current?.MainPage;
            if (root == null) return;
            Enable(root);
            var page = TopOf(root.Navigation.ModalStack.LastOrDefault() ?? root);
            if (page != shown)
            {
                if (shown is TabbedPage oldTabs) oldTabs.CurrentPageChanged -= TabChanged;
                Hide(shownTab);
                Hide(shown);
                shown = page;
                shownTab = null;
                Enable(page);
                if (page is TabbedPage tabs)
                {
                    foreach (var child in tabs.Children) Enable(child);
                    tabs.CurrentPageChanged += TabChanged;
                    ((IPageController)page).SendAppearing();
                    shownTab = tabs.CurrentPage;
                    if (shownTab != null) ((IPageController)shownTab).SendAppearing();
                }
                else
                    ((IPageController)page).SendAppearing();
            }
            else if (page is TabbedPage tabs)
                foreach (var child in tabs.Children) Enable(child);
        }

        void TabChanged(object sender, EventArgs e)
        {
            var tabs = (TabbedPage)sender;
            if (tabs.CurrentPage == shownTab) return;
            Hide(shownTab);
            shownTab = tabs.CurrentPage;
            if (shownTab != null)
            {
                Enable(shownTab);
                ((IPageController)shownTab).SendAppearing();
            }
        }

        static void Hide(Page page)
        {
            if (page != null) ((IPageController)page).SendDisappearing();
        }

        static Page TopOf(Page page)
        {
            if (page is Shell shell)
            {
                var section = shell.CurrentItem?.CurrentItem;
                if (section == null) return shell;
                if (section.Stack.Count > 1) return section.Stack.Last();
                return ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            }
            if (page is NavigationPage navigation) return navigation.CurrentPage;
            return page;
        }

        static void Enable(Page page)
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is VisualElement ve && !(bool)platformEnabled.GetValue(ve))
                    platformEnabled.SetValue(ve, true);
        }
    }
}
