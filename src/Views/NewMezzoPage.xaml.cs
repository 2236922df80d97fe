/*
 * Edit form for a Furgone bound to the page itself: a caller can set the static EditItem before
 * constructing the page to edit that record, otherwise a new one is created. Saving requires a
 * Targa, uppercases it, adds or edits through AppManager.Mezzi, then pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraveRen.Models;
using DraveRen.Services;


namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewMezzoPage : ContentPage
    {
        public Furgone Item { get; set; }

        /// <summary>
        /// Consumed and reset to null by the constructor, so it applies to one page only.
        /// </summary>
        public static Furgone EditItem;

        public NewMezzoPage()
        {
            InitializeComponent();

            if (EditItem == null)
                Item = new Furgone { Id = Guid.NewGuid().ToString(), Nuovo = true };
            else { Item = EditItem; EditItem = null; }

            BindingContext = this;
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;

            // Match includes the leading space of the toolbar text.
            if (tb.Text == " Salva")
            {
                string msg = "";
                if (string.IsNullOrEmpty(Item.Targa)) msg = "Inserire la targa del veicolo";
                
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }

                Item.Targa = Item.Targa.ToUpper();

                // Nuovo is cleared before adding so the stored record counts as existing on later
                // edits.
                if (Item.Nuovo)
                {
                    Item.Nuovo = false;
                    await AppManager.Mezzi.OperationAdd(Item);
                }
                else
                    await AppManager.Mezzi.OperationEdit(Item);

                await Navigation.PopAsync();
            }
        }

    }
}
