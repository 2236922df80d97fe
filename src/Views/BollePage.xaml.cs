using System;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BollePage : ContentPage
    {
        private BolleViewModel _viewModel;

        public BollePage()
        {
            InitializeComponent();

            BindingContext = _viewModel = AppManager.Bolle;

            // The slips are loaded by no one else.
            if (!_viewModel.IsLoaded)
                _viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A slip saved meanwhile is in Items only, so the first page is rebuilt from Items.
            if (_viewModel.IsLoaded)
                _viewModel.SyncPage();
        }

        private void Prev_Clicked(object sender, EventArgs e)
        {
            _viewModel.PrevPage();
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            _viewModel.NextPage();
        }
    }
}
