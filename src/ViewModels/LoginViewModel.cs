/*
 * Validates the login form, then calls AppManager.LogIn with User and Password and, on success,
 * moves Shell to the home tabs. Problems are not displayed here: each is sent as an
 * ArgumentException on the "Error" message of MessagingCenter.
 */
using DraveRen.Services;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using DraveRen.Models;

namespace DraveRen.ViewModels
{
    public class LoginViewModel : BaseViewModel<Models.Item>
    {
        public Command LoginCommand { get; }
        public string User { get; set; }
        public string Password { get; set; }

        public LoginViewModel()
        {           
            LoginCommand = new Command(OnLoginClicked);
        }

        private async void OnLoginClicked(object obj)
        {
            var msg = "";
            // Checks run in the order network, user, password, and only the first failing check's
            // message is sent.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) msg = "Nessun accesso ad Internet. Controllare la connessione.";
            else if (string.IsNullOrEmpty(User)) { msg = "Inserire nome utente valido"; }
            else if (string.IsNullOrEmpty(Password)) { msg = "Inserire la password"; }

            if (msg != "") { MessagingCenter.Send<Exception>(new ArgumentException(msg), "Error"); return; }

            var autenticato = await AppManager.LogIn(User, Password);

            // A refused login uses the same error channel; on success the absolute "//" route
            // replaces the navigation stack with HomeTabbedPage.
            if (!autenticato)
            {
                MessagingCenter.Send<Exception>(new ArgumentException("Credenziali non corrette"), "Error");
                return;
            }
            // Go to the main page
            await Shell.Current.GoToAsync("//HomeTabbedPage");
        }
    }

}
