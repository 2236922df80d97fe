/*
 * A form page that either edits a record handed over through the static EditItem field or creates
 * a new one with a fresh GUID id and the Nuovo flag set. The constructor makes sure the Mezzi list
 * is loaded and fills the targhe picker with each item's Targa. On save it validates the name,
 * username and password fields, then hands the record to the shared view model's add or edit
 * operation and pops the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraveRen.Models;
using DraveRen.ViewModels;
using DraveRen.Services;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDipendentePage : ContentPage
    {
        public Dipendente Item { get; set; }
        /// <summary>
        /// A caller sets this before constructing the page; the constructor consumes it and resets
        /// it to null, so the next page built without setting it starts a new record.
        /// </summary>
        public static Dipendente EditItem;
        public DipendentiViewModel _viewModel { get; set; }
        public NewDipendentePage()
        {
            InitializeComponent();
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
            {
                Item = new Dipendente { Id = Guid.NewGuid().ToString(), Nuovo = true };
            }
            _viewModel = AppManager.Dipendenti;
            if (!AppManager.Mezzi.IsLoaded)
            {
                // LoadItemsCommand runs before Items is read on the next lines, so the picker is
                // filled from whatever Items holds once Execute returns.
                AppManager.Mezzi.LoadItemsCommand.Execute(null);
            }
            List<string> targheFurgoni = new List<string>();
            foreach (Furgone f in AppManager.Mezzi.Items) targheFurgoni.Add(f.Targa);
            targhe.ItemsSource = targheFurgoni;
            BindingContext = this;
        }
        private async void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;
            // The match includes the leading space, so toolbar items whose text differs do nothing
            // here.
            if (tb.Text == " Salva")
            {
                string msg = "";
                if (String.IsNullOrEmpty(Item.Nome) || String.IsNullOrEmpty(Item.Cognome))
                    msg = "Inserire il nome e il cognome";
                // This check runs after the name check and overwrites msg, so a missing username
                // is the message shown when both fail.
                if (String.IsNullOrEmpty(Item.Utente) )
                    msg = "Inserire il nome utente per autenticazione nell'App";
                // A password and its confirmation are required only for new records; on edit,
                // leaving both empty keeps the existing password.
                if (Item.Nuovo && (String.IsNullOrEmpty(pwd.Text) || String.IsNullOrEmpty(pwd_conferma.Text)))
                {
                    await DisplayAlert(" Inserimento dati", "Indicare una password e ripeterla", "Ok");
                    return;
                }
                if (!String.IsNullOrEmpty(pwd.Text) && pwd.Text != pwd_conferma.Text)
                {
                    await DisplayAlert(" Inserimento dati", "Le password non coincidono", "Ok");
                    return;
                }
                if (!String.IsNullOrEmpty(pwd.Text))
                    Item.Password = pwd.Text;
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                if (Item.Nuovo)
                {
                    // Nuovo is cleared before the add call, so the stored record is no longer
                    // marked new.
                    Item.Nuovo = false;
                    await _viewModel.OperationAdd(Item);
                }
                else
                    await _viewModel.OperationEdit(Item);
                await Navigation.PopAsync();
            }
        }

    }
}
