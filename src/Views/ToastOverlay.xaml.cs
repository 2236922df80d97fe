/*
 * Overlay view that shows a message and raises ToastTapped when tapped, so the hosting page can
 * dismiss it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToastOverlay : ContentView
    {
        public ToastOverlay()
        {
            InitializeComponent();
        }

        public void SetMessage(string message)
        {
            // Always appends a fixed Italian hint telling the user to tap to remove the message.
            MessageLabel.Text = message + "\n\nClicca qui per rimuovere il messaggio.";
        }

        // Evento per comunicare alla pagina che il toast è stato premuto
        public event EventHandler ToastTapped;

        private void OnToastTapped(object sender, EventArgs e)
        {
            ToastTapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
