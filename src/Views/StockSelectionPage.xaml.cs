/*
 * Lists the stock of the location in the static Magazzino, read once at construction;
 * SelectCommand raises the static Selezionato with the chosen item, then pops the page.
 */
using System;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockSelectionPage : ContentPage
    {
        public Command SelectCommand { get; }

        public static event EventHandler<object> Selezionato;
        /// <summary>
        /// The location whose stock is listed; set before navigating here.
        /// </summary>
        public static string Magazzino;

        public StockSelectionPage()
        {
            InitializeComponent();

            SelectCommand = new Command(async (arti) =>
            {
                // Handlers are called before the pop starts, while this page is still on the
                // navigation stack.
                Selezionato?.Invoke(this, arti);
                await Navigation.PopAsync();
            });
            ItemsListView.ItemsSource = AppManager.Stock.GetMagazzino(Magazzino);
        }
    }
}
