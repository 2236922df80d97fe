/*
 * Shows a list of Dipendente items to pick from, raises the static Selezionato event with the
 * chosen item, then navigates back. A caller can set Escludi before creating the page to hide one
 * item by Id; the constructor reads it once and then clears it.
 */
using DraveRen.Models;
using DraveRen.Views;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionDipendentePage : ContentPage
    {
        internal static Dipendente Escludi;

        public Command SelectCommand { get; }

        public static event EventHandler<object> Selezionato;

        public SelectionDipendentePage()
        {
            InitializeComponent();

            this.SelectCommand = new Command(async dipendente =>
            {
                // Handlers run before the page is popped, with this page as sender.
                SelectionDipendentePage.Selezionato?.Invoke(this, dipendente);
                await Navigation.PopAsync();
            });

            if (Escludi == null)
                ItemsListView.ItemsSource = DraveRen.Services.AppManager.Dipendenti.Items;
            else
                ItemsListView.ItemsSource = DraveRen.Services.AppManager.Dipendenti.Items.Where(o => o.Id != Escludi.Id).ToList();

            // Reset so the next page shows the full list unless Escludi is set again.
            Escludi = null;
        }
    }
}
