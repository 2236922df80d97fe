/*
 * Shows the Richiesta list from Services.AppManager.Richieste, bound half a second after
 * construction by a one-shot timer and refreshed on each later appearance. The title counts the
 * items, a per-item button deletes one after confirmation, and a toolbar item navigates to a
 * new-item page.
 */
using DraveRen.ViewModels;
using System;
using Xamarin.Forms;

namespace DraveRen.Views
{
    public partial class AlertPage : ContentPage
    {
        /// <summary>
        /// Set only in Carica, so it stays null for about the first 500 ms after construction.
        /// </summary>
        private RichiesteViewModel _viewModel { get; set; }
        public bool IsAdmin { get; set; }

        System.Timers.Timer _th = new System.Timers.Timer();

        public AlertPage()
        {
            InitializeComponent();

            // Milliseconds, so the first load comes half a second after the page is built.
            _th.Interval = 500;                    
            _th.Elapsed += (sender,ee)=>
            {
                // Stopping first makes this a one-shot delay. Elapsed runs off the UI thread, so
                // Carica is marshalled back to it.
                _th.Stop();
                Device.BeginInvokeOnMainThread(Carica);
            };
            _th.Start();
        }

        void Carica()
        {
            IsAdmin = Services.AppManager.IsAdmin;
            // The field and the binding share one AppManager instance, so both see the same Items.
            BindingContext = _viewModel = Services.AppManager.Richieste;

            _viewModel.OnAppearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Until the timer fires, _viewModel is null, and the first load happens in Carica instead.
            if(_viewModel!=null)
            {
                _viewModel.OnAppearing();

                // The count is shown only when non-empty; for example, 3 items give "Richieste
                // (3)".
                if (_viewModel.Items.Count > 0)
                    this.Title = $"Richieste ({_viewModel.Items.Count})";
                else
                    this.Title = $"Richieste";
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var bt = sender as Button;
            // The button's BindingContext is its row's item; anything that isn't a
            // Models.Richiesta becomes null and ends the handler.
            var richiesta = bt.BindingContext as Models.Richiesta;

            if (richiesta == null)
                return;

            var ris = await DisplayAlert("Eliminazione", $"Eliminare l'oggetto selezionato?", "Elimina", "Annulla");

            // Deletion runs only when the user picks "Elimina".
            if (ris)
                await _viewModel.OperationDelete(richiesta);
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Shell resolves this name as a route, so it must match a registered route.
            await Shell.Current.GoToAsync("NewRichiestaPage");
        }
    }
}
