/*
 * Pages through the shared AppManager.Attrezzi view model. The constructor starts its load if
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
    public partial class AttrezziPage : ContentPage
    {
        public AttrezziPage()
        {
            InitializeComponent();

            // A page built after the data has loaded does not start another load.
            if (!AppManager.Attrezzi.IsLoaded)
                AppManager.Attrezzi.LoadItemsCommand.Execute(null);
            // The admin check is read once, at construction; the item is removed only from this
            // page instance.
            if (!AppManager.IsAdmin)
                ToolbarItems.Remove(nuovo);

            BindingContext = AppManager.Attrezzi;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Saved records reach Items only; the page shown is rebuilt from them.
            if (AppManager.Attrezzi.IsLoaded)
                AppManager.Attrezzi.SyncPage();
        }

        private void Prev_Clicked(object sender, EventArgs e)
        {
            AppManager.Attrezzi.PrevPage();
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            AppManager.Attrezzi.NextPage();
        }
    }
}
