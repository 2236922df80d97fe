/*
 * Shows stock rows flagged Alert_15 that still hold pieces, are outside the warehouse and used
 * positions, and were last moved more than 15 days ago. A one-shot 500 ms timer defers the
 * subscription and load to the main thread, and each Loaded event rebuilds the list.
 */
using DraveRen.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllertaPage : ContentPage
    {
        System.Timers.Timer _th = new System.Timers.Timer();

        public AllertaPage()
        {
            InitializeComponent();
            // Built in a field initializer of HomeTabbedPage: the stock is read after a one-shot
            // delay, as AlertPage does.
            _th.Interval = 500;
            _th.Elapsed += (sender, ee) =>
            {
                // Stopping first makes the timer fire only once.
                _th.Stop();
                Device.BeginInvokeOnMainThread(Carica);
            };
            _th.Start();
        }

        void Carica()
        {
            AppManager.Stock.Loaded += Stock_Loaded;
            if (!AppManager.Stock.IsLoaded)
                AppManager.Stock.LoadItemsCommand.Execute(null);
            else
                Stock_Loaded(this, null);
        }

        void Stock_Loaded(object sender, EventArgs e)
        {
            // The cutoff is fixed once per Loaded: a row last moved 16 days ago passes, while one
            // moved 14 days ago does not.
            var limite = DateTime.Now.AddDays(-15);
            Device.BeginInvokeOnMainThread(() =>
                ItemsListView.ItemsSource = AppManager.Stock.Items.Where(o => o.Alert_15 && o.Pezzi > 0
                    && o.Posizione != AppManager.GUI_MAGAZZINO && o.Posizione != AppManager.GUI_USATO
                    && o.UltimoSpostamento < limite).ToList());
        }
    }
}
