using DraveRen.Services;
using System;
using Xamarin.Forms;

namespace DraveRen
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            AppManager.Init();
            MainPage = new AppShell();

            // Every error the code sends on MessagingCenter reaches the user as an alert.
            MessagingCenter.Subscribe<Exception>(this, "Error", async (ex) =>
                await MainPage.DisplayAlert("Errore", ex.Message, "OK"));
        }
    }
}
