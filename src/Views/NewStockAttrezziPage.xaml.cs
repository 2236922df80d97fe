using System;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewStockAttrezziPage : ContentPage
    {
        /// <summary>
        /// Set by the caller before navigating here; the constructor consumes it and resets it to
        /// null. With none, a new row at the main warehouse is made.
        /// </summary>
        public static Stock EditItem;
        public Stock Item { get; set; }

        public NewStockAttrezziPage()
        {
            InitializeComponent();
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Stock { Id = Guid.NewGuid().ToString(), Nuovo = true, Posizione = AppManager.GUI_MAGAZZINO };

            BindingContext = this;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Item.Descrizione) || string.IsNullOrEmpty(Item.Codice))
            {
                await DisplayAlert(" Inserimento dati", "Inserire il codice e la descrizione", "Ok");
                return;
            }
            if (Item.Nuovo)
            {
                Item.Nuovo = false;
                await AppManager.StockAttrezzi.OperationAdd(Item);
            }
            else
                await AppManager.StockAttrezzi.OperationEdit(Item);
            await Navigation.PopAsync();
        }
    }
}
