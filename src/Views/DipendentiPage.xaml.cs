/*
 * Binds to the shared AppManager.Dipendenti view model and forwards each appearance to its
 * OnAppearing, so the list state outlives any single page instance.
 */
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DipendentiPage : ContentPage
    {
        private DipendentiViewModel _viewModel;

        public DipendentiPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = AppManager.Dipendenti;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
