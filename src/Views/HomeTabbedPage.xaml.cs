/*
 * Builds the main tabs once AppManager has loaded and controls access by login and admin status.
 * Each time the page appears, users who are not logged in are sent to the login route. Admins get
 * an extra leading tab, while non-admins are sent to MagazziniPage once. Switching tabs copies the
 * selected tab's first toolbar item onto this page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraveRen.Services;

namespace DraveRen.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeTabbedPage : TabbedPage
    {
        private AlertPage alert = null;
        private AlertMobilePage alertmob = null;
        private AboutPage sottoscorte = null;

        private AllertaPage allerta = new AllertaPage();
        public HomeTabbedPage() {
            InitializeComponent ();
            // If AppManager is still loading, the tabs are built when its Initiated event fires;
            // otherwise they are built right away.
            if (!AppManager.IsLoaded) {
                AppManager.Initiated += (send, arg) => {
                    CaricaFinestre();

                };
            }else {
                CaricaFinestre();
            }
           
        }
       
        private void CaricaFinestre() {
           
            Children.Add(allerta);
            if (Device.RuntimePlatform != "UWP") {
                alertmob = new AlertMobilePage();
                Children.Add(alertmob);
            }else {
                alert = new AlertPage();
                Children.Add(alert);
            }
            
        }

        protected async override void OnAppearing() {
            base.OnAppearing();
            
            if (!await AppManager.IsLogged()) {
                await Shell.Current.GoToAsync("//LoginPage");
                return;
            }
            if (!AppManager.IsAdmin) {
                (Shell.Current as AppShell)?.NotAdmin();
            } else if (sottoscorte == null) {
                // The null check stops the admin tab from being inserted again on later
                // appearances; it goes at index 0 and becomes the selected tab.
                sottoscorte = new AboutPage();
                Children.Insert(0,sottoscorte);
                this.SelectedItem = sottoscorte;
            }
            // first_time is static, so this redirect happens once per process, not once per page
            // instance.
            if (!AppManager.IsAdmin && first_time) {
                first_time = false;
                await Shell.Current.GoToAsync("//MagazziniPage");
            }
            
        }

        private static bool first_time = true;
        protected override void OnCurrentPageChanged() {
            base.OnCurrentPageChanged();
            ToolbarItems.Clear();
            if (CurrentPage.ToolbarItems.Count > 0 ) ToolbarItems.Add( CurrentPage.ToolbarItems[0]);
        }
    }
}
