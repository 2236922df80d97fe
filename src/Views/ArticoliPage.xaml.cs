/*
 * Pages through the shared AppManager.Articoli view model. The constructor starts its load if
 * needed, removes the nuovo toolbar item for non-admins and binds the page to it; Prev and Next
 * step through the pages.
 */
using System;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticoliPage : ContentPage
    {
        public ArticoliPage()
        {
            InitializeComponent();

            // A page built after the data has loaded does not start another load.
            if (!AppManager.Articoli.IsLoaded)
                AppManager.Articoli.LoadItemsCommand.Execute(null);
            // The admin check is read once, at construction; the item is removed only from this
            // page instance.
            if (!AppManager.IsAdmin)
                ToolbarItems.Remove(nuovo);

            BindingContext = AppManager.Articoli;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Saved records reach Items only; the page shown is rebuilt from them.
            if (AppManager.Articoli.IsLoaded)
                AppManager.Articoli.SyncPage();
        }

        private void Prev_Clicked(object sender, EventArgs e)
        {
            AppManager.Articoli.PrevPage();
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            AppManager.Articoli.NextPage();
        }
    }
}
