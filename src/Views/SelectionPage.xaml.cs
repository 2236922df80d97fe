/*
 * Lets the user pick an article from AppManager.Articoli, starting their load if needed. The
 * chosen item is reported through the static Selezionato event after the page pops, and the search
 * box filters by code or description.
 */
using System;
using System.Linq;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionPage : ContentPage
    {
        public Command SelectCommand { get; }

        /// <summary>
        /// Static event: subscribers attach through the class before navigating here and receive
        /// the picked item as the object argument.
        /// </summary>
        public static event EventHandler<object> Selezionato;

        public SelectionPage()
        {
            InitializeComponent();

            SelectCommand = new Command(async (arti) =>
            {
                // The page is popped first, so subscribers run after returning to the previous
                // page.
                await Navigation.PopAsync();
                Selezionato?.Invoke(this, arti);
            });

            if (!AppManager.Articoli.IsLoaded)
                AppManager.Articoli.LoadItemsCommand.Execute(null);
            ItemsListView.ItemsSource = AppManager.Articoli.Items;
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With empty text the filter is "", which every article contains, so the full list
            // comes back.
            var par = (searchbar1.Text ?? "").ToLower();

            ItemsListView.ItemsSource = AppManager.Articoli.Items.Where(o => (o.Codice ?? "").ToLower().Contains(par) || (o.Descrizione ?? "").ToLower().Contains(par)).ToList();
        }
    }
}
