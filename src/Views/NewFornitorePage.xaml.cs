/*
 * Shows a form for creating or editing a Fornitore. The constructor takes a pending record from
 * EditItem, or makes a new one with a fresh Guid id. Saving requires a Nome, then calls add or
 * edit on AppManager.Fornitori and closes the page.
 */
using DraveRen.Models;
using DraveRen.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFornitorePage : ContentPage
    {
        /// <summary>
        /// Must be set before the page is constructed. The constructor takes it and resets it to
        /// null, so the next page starts blank.
        /// </summary>
        public static Fornitore EditItem;
        public Fornitore Item { get; set; }

        public NewFornitorePage()
        {
            InitializeComponent();
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Fornitore
                {
                    Id = Guid.NewGuid().ToString(),
                    Nuovo = true
                };

            BindingContext = this;
        }

        async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;
            // Matches the exact text, including its leading space.
            if (tb.Text == " Salva")
            {
                string msg = "";
                if (String.IsNullOrEmpty(Item.Nome)) msg = "Inserire il nome del fornitore";
                if (msg!="")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                if (Item.Nuovo == true )
                {
                    // Cleared before adding, so saving this same object again goes through
                    // OperationEdit.
                    Item.Nuovo = false;
                    await AppManager.Fornitori.OperationAdd(Item);
                }
                else
                    await AppManager.Fornitori.OperationEdit(Item);
            await Navigation.PopAsync();
            }
        }


    }
}
