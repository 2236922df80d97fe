/*
 * Edits one Richiesta, taken from the static EditItem slot (which is reset to null) or created new
 * for the current employee in the InAttesa state. The state picker lists every StatusRichiesta
 * value and is enabled only for admins. Saving adds the request through AppManager.Richieste when
 * Nuovo is set, edits it otherwise, and then pops the page.
 */
using DraveRen.Models;
using DraveRen.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewRichiestaPage : ContentPage
    {
        public static Richiesta EditItem;
        public Richiesta Item { get; set; }

        public NewRichiestaPage()
        {
            InitializeComponent();
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Richiesta
                {
                    Id = Guid.NewGuid().ToString(),
                    Nuovo = true,
                    Data = DateTime.Now,
                    Richiedente = AppManager.CurrentDipendente,
                    Stato = StatusRichiesta.InAttesa
                };
            // Enum.GetValues lists every StatusRichiesta member in declaration order.
            stato.ItemsSource = Enum.GetValues(typeof(StatusRichiesta));
            // Only an admin changes the state of a request.
            stato.IsEnabled = AppManager.IsAdmin;

            BindingContext = this;
        }

        async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;
            // The button is recognised by its Text, leading space included; any other toolbar item
            // does nothing here.
            if (tb.Text == " Salva")
            {
                // At least one of Codice or Descrizione must be filled in.
                if (String.IsNullOrEmpty(Item.Codice) && String.IsNullOrEmpty(Item.Descrizione))
                {
                    await DisplayAlert(" Inserimento dati", "Inserire il codice o la descrizione", "Ok");
                    return;
                }
                if (Item.Nuovo == true)
                {
                    // Nuovo is cleared before adding, so a later save of the same object is an
                    // edit.
                    Item.Nuovo = false;
                    await AppManager.Richieste.OperationAdd(Item);
                }
                else
                    await AppManager.Richieste.OperationEdit(Item);
                await Navigation.PopAsync();
            }
        }
    }
}
