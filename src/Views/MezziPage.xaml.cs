/*
 * Binds to the shared AppManager.Mezzi view model and forwards each appearance to its OnAppearing,
 * so the list state outlives any single page instance.
 */
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MezziPage : ContentPage
    {
        private MezziViewModels _viewModel;

        public MezziPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = AppManager.Mezzi;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
