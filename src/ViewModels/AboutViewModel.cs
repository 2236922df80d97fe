/*
 * Home page view model: sets the title and exposes a command that opens a fixed quick-start web
 * address in the system browser.
 */
using DraveRen.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DraveRen.ViewModels
{
    public class AboutViewModel : BaseViewModel<Item>
    {
        public AboutViewModel()
        {
            Title = "Home";
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://aka.ms/xamarin-quickstart"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
