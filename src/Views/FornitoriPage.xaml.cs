/*
 * Binds to the shared AppManager.Fornitori view model and forwards each appearance to its
 * OnAppearing, so the list state outlives any single page instance.
 */
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FornitoriPage : ContentPage
    {
        private FornitoriViewModel _viewModel;

        public FornitoriPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = AppManager.Fornitori;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
