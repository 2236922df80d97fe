/*
 * Lists the Manutenzioni records of one van. Admins choose the van from a picker of Mezzi items;
 * other users get the van whose Targa matches the current employee's TargaMezzo. Aggiorna resolves
 * the van and refills the list on appearing, on picker change and on each Loaded event. It also
 * stores the van's Id, which Nuovo_Clicked passes to AddItemCommand.
 */
using System;
using System.Linq;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManutenzioniPage : ContentPage
    {
        private ManutenzioniViewModel _viewModel;
        private String furgone = null;

        public ManutenzioniPage()
        {
            InitializeComponent();

            _viewModel = AppManager.Manutenzioni;

            // An admin picks the van; a technician sees only the van with his plate, read-only.
            if (AppManager.IsAdmin)
            {
                selemezzo.ItemsSource = AppManager.Mezzi.Items;
                // The first van is preselected so that Aggiorna has one; with no vans,
                // SelectedItem stays null.
                if (AppManager.Mezzi.Items.Count > 0)
                    selemezzo.SelectedIndex = 0;
            }
            else
            {
                selemezzo.IsVisible = false;
                ToolbarItems.Clear();
            }

            BindingContext = _viewModel;

            // Subscribing before starting the load keeps the first Loaded from being missed.
            _viewModel.Loaded += (s, e) => Aggiorna();
            if (!_viewModel.IsLoaded)
                _viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Aggiorna();
        }

        private void Aggiorna()
        {
            // A non-admin with no current employee, or with no van matching the plate, gets a null
            // van, and so a null furgone.
            Furgone mezzo = AppManager.IsAdmin ? selemezzo.SelectedItem as Furgone
                : AppManager.Mezzi.Items.FirstOrDefault(o => o.Targa == AppManager.CurrentDipendente?.TargaMezzo);
            furgone = mezzo?.Id;
            ItemsListView.ItemsSource = _viewModel.GetManutenzioni(furgone);
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Aggiorna();
        }

        private void Nuovo_Clicked(object sender, EventArgs e)
        {
            // Without a resolved van, no record is created.
            if (furgone != null)
                _viewModel.AddItemCommand.Execute(furgone);
        }
    }
}
