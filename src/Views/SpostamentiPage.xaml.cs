/*
 * Shows the moves list from the shared AppManager.Spostamenti view model, loading it only once.
 * Previous and next page buttons are delegated to the view model.
 */
using System;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpostamentiPage : ContentPage
    {
        SpostamentiViewModel _viewModel;

        public SpostamentiPage()
        {
            InitializeComponent();

            _viewModel = AppManager.Spostamenti;
            // Loading starts only the first time, since the view model is shared.
            if (!_viewModel.IsLoaded)
                _viewModel.LoadItemsCommand.Execute(null);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Moves saved on the form are added to Items only; the page is rebuilt on return.
            if (_viewModel.IsLoaded)
                _viewModel.SyncPage();
        }

        private void Prev_Clicked(object sender, EventArgs e)
        {
            // Paging is handled entirely by the view model.
            _viewModel.PrevPage();
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            _viewModel.NextPage();
        }
    }
}
