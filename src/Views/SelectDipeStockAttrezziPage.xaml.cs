/*
 * Lists stock items whose code matches the static Codice and whose position is not GUI_MAGAZZINO;
 * selecting one pops the page, then raises Selezionato.
 */
using DraveRen.Models;
using DraveRen.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDipeStockAttrezziPage : ContentPage
    {
        public Command SelectCommand { get; }
        /// <summary>
        /// Set this before the list is shown, because the lazy filter compares trimmed item codes
        /// against it.
        /// </summary>
        public static string Codice;
        public static event EventHandler<object> Selezionato;
        public SelectDipeStockAttrezziPage()
        {
            InitializeComponent();

            SelectCommand = new Command(async (arti) =>
            {

                // The page pops before the event is raised, so subscribers run after navigating
                // back.
                await Navigation.PopAsync();

                Selezionato?.Invoke(this, arti);

            });
            ItemsListView.ItemsSource = AppManager.StockAttrezzi.Items.Where(o => o.Codice.Trim() == Codice && o.Posizione != AppManager.GUI_MAGAZZINO);

        }
    }
}
