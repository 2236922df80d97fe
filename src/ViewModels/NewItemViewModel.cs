/*
 * Backs a form that creates an Item from a text and a description. Every property change re-checks
 * whether Save may run. Save builds the item, stores it through DataStore and goes back one page.
 * Cancel only goes back.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using DraveRen.Models;

namespace DraveRen.ViewModels
{
    public class NewItemViewModel : BaseViewModel<Item>
    {
        private string text;
        private string description;

        public NewItemViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change, not only Text or Description, makes the Save command re-run
            // ValidateSave, so the button enables as soon as both fields hold text.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Null, empty or whitespace-only input in either field keeps Save disabled.
        /// </summary>
        private bool ValidateSave()
        {
            return !String.IsNullOrWhiteSpace(text)
                && !String.IsNullOrWhiteSpace(description);
        }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSave()
        {
            // Each save gets a fresh GUID string as Id. Text is stored as Nome and Description as
            // Descrizione.
            Item newItem = new Item()
            {
                Id = Guid.NewGuid().ToString(),
                Nome = Text,
                Descrizione = Description
            };

            await DataStore.AddItemAsync(newItem);

            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }
    }
}
