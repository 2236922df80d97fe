/*
 * Lists the main-warehouse stock rows whose piece count is below their Scorta level, and rebuilds
 * the list each time the shared stock reports Loaded.
 */
using DraveRen.Services;
using DraveRen.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel();

            // Subscribing before starting the load keeps the first Loaded from being missed; when
            // the stock is already loaded, the handler is called directly.
            AppManager.Stock.Loaded += Stock_Loaded;
            if (!AppManager.Stock.IsLoaded)
                AppManager.Stock.LoadItemsCommand.Execute(null);
            else
                Stock_Loaded(this, null);
        }

        /// <summary>
        /// For example, a row with Pezzi 2 and Scorta 5 is listed, but one with Pezzi 5 and Scorta
        /// 5 is not.
        /// </summary>
        void Stock_Loaded(object sender, EventArgs e)
        {
            // The admin timer reloads the stock off the UI thread.
            Device.BeginInvokeOnMainThread(() =>
                ItemsListView.ItemsSource = AppManager.Stock.GetMagazzino(AppManager.GUI_MAGAZZINO).Where(o => o.Pezzi < o.Scorta).ToList());
        }
    }
}
