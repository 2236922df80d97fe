/*
 * Lists the stock items whose code matches the static Codice, leaving out two positions and empty
 * quantities, and raises the static Selezionato event with the item picked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using System.Linq;
using DraveRen.Services;

using DraveRen.Models;
using Keyboard = Xamarin.Forms.Keyboard;


namespace DraveRen.Views
{
    public partial class SelectDipeStockPage : ContentPage
    {
        public Command SelectCommand { get; }

        public static event EventHandler<object> Selezionato;
        /// <summary>
        /// Set this before the list is shown, because the filter reads it.
        /// </summary>
        public static string Codice;
        public SelectDipeStockPage()
        {
            InitializeComponent();


            SelectCommand = new Command(async (arti) =>
            {
                // The page is popped before handlers run.
                await Navigation.PopAsync();
                Selezionato?.Invoke(this, arti);

            });
            // Item codes are trimmed but Codice is not.
            ItemsListView.ItemsSource = AppManager.Stock.Items.Where(o => o.Codice.Trim() == Codice && o.Posizione != AppManager.GUI_MAGAZZINO && o.Posizione != AppManager.GUI_USATO && o.Quanto > 0);



        }
    }
}
