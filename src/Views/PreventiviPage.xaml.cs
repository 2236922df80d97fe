/*
 * Lists quotes from the shared AppManager.Preventivi view model, starting its load only once. The
 * list is refreshed when that load completes and on every appearance.
 */
using System;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreventiviPage : ContentPage
    {
        private PreventiviViewModel _viewModel;

        public PreventiviPage()
        {
            InitializeComponent();

            _viewModel = AppManager.Preventivi;

            BindingContext = _viewModel;

            // The handler is attached before the load starts, so the list is refreshed once
            // loading finishes.
            _viewModel.Loaded += (s, e) => Aggiorna();
            if (!_viewModel.IsLoaded)
                _viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Aggiorna();
        }

        // Admins see every quote, the others only their own.
        private void Aggiorna()
        {
            if (AppManager.IsAdmin)
                ItemsListView.ItemsSource = _viewModel.Items;
            else
                ItemsListView.ItemsSource = _viewModel.GetPreventivi(AppManager.Operatore);
        }

        private void Nuovo_Clicked(object sender, EventArgs e)
        {
            // The current operator is passed as the command parameter for the new quote.
            _viewModel.AddItemCommand.Execute(AppManager.Operatore);
        }
    }
}
