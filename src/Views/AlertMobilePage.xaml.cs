/*
 * Shows the list of requests bound to the shared view model from AppManager, with a delete action
 * per row and a toolbar link to NewRichiestaPage. Binding is deferred: the constructor starts a
 * timer whose handler sets the binding context on the main thread 500 ms later.
 */
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertMobilePage : ContentPage
    {
        RichiesteViewModel _viewModel { get; set; }

        public bool IsAdmin { get; set; }

        /// <summary>
        /// Used as a one-shot timer: its handler stops it first, so Update runs once.
        /// </summary>
        System.Timers.Timer _th = new System.Timers.Timer();

        public AlertMobilePage()
        {
            InitializeComponent();
            _th.Interval = 500;
            _th.Elapsed += (object sender,System.Timers.ElapsedEventArgs ee) => 
            {
                _th.Stop();
                // Elapsed fires off the UI thread, so binding is marshalled to the main thread.
                Device.BeginInvokeOnMainThread(Update);
            };
            _th.Start();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Until the timer has fired, _viewModel is null, so the refresh and title update are
            // skipped.
            if (_viewModel!=null)
            {
                _viewModel.OnAppearing();
                // With 3 items the title becomes "Richieste (3)".
                if (_viewModel.Items.Count > 0)
                    Title = $"Richieste ({_viewModel.Items.Count})";
                else
                    Title = $"Richieste";
            }
        }
        void Update()
        {
            IsAdmin = AppManager.IsAdmin;
            BindingContext = _viewModel = AppManager.Richieste;
            _viewModel.OnAppearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            Button bottone = sender as Button;
            // Each row's button inherits the row's Richiesta as binding context.
            Richiesta richiesta = bottone.BindingContext as Richiesta;
            if (richiesta == null) return;
            bool conferma = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
            if (conferma)
                await _viewModel.OperationDelete(richiesta);
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(NewRichiestaPage));
        }
    }
}
