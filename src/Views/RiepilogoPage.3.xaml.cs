using Newtonsoft.Json;
using DraveRen.Models;
using DraveRen.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoPage : ContentPage
    {
        /// <summary>
        /// Opens the shelf picker for the row's external stock; only the "ESTERNI" group of the
        /// confirmed selection is applied, other groups are ignored.
        /// </summary>
        private void Esterni_Clicked(object sender, EventArgs e)
        {
            var frm = sender as Button;
            var bindingContext = frm?.BindingContext as Stock;
            var cb = new ChangeBox(bindingContext)
            {
                AbortAction = () =>
                {
                    Navigation.PopModalAsync();
                },
                ConfirmAction = (scaf) =>
                {
                    // If the group holds several items, each overwrites the previous one, so the
                    // last item's code wins.
                    foreach (var grp in scaf)
                    {
                        switch (grp.Description)
                        {
                            case "ESTERNI":
                                foreach (var nsc in grp.Items)
                                {
                                    bindingContext.ScaffaleEsterni = nsc.Codice;
                                }
                                break;
                        }
                    }
                    // The modal is popped before the move is saved, so the picker closes even
                    // while MovimentaScaffale runs.
                    Navigation.PopModalAsync();
                    vDataSource.MovimentaScaffale(bindingContext);
                }
            };
            Navigation.PushModalAsync(cb, true);
        }

        /// <summary>
        /// Same flow as Esterni_Clicked, but only the "USATO" group sets the used-goods shelf.
        /// </summary>
        private void Usato_Clicked(object sender, EventArgs e)
        {
            var frm = sender as Button;
            var bindingContext = frm?.BindingContext as Stock;
            var cb = new ChangeBox(bindingContext)
            {
                AbortAction = () =>
                {
                    Navigation.PopModalAsync();
                },
                ConfirmAction = (scaf) =>
                {
                    foreach (var grp in scaf)
                    {
                        switch (grp.Description)
                        {
                            case "USATO":
                                foreach (var nsc in grp.Items)
                                {
                                    // With several items in the group, the last code assigned is
                                    // the one kept.
                                    bindingContext.ScaffaleUsato = nsc.Codice;
                                }
                                break;
                        }
                    }
                    Navigation.PopModalAsync();
                    vDataSource.MovimentaScaffale(bindingContext);
                }
            };
            Navigation.PushModalAsync(cb, true);
        }

        private void Quanto_Clicked(object sender, EventArgs e)
        {
            var frm = sender as Button;
            int? qta = frm?.BindingContext as int?;
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            // Reads the CollectionView's selected item, not the tapped button's row, so the link
            // opened depends on the current selection.
            var item = IC.SelectedItem as Stock;
            // Compared with true so a null HasLink skips opening the browser.
            if (item.HasLink == true)
                await Browser.OpenAsync(item.Link, new BrowserLaunchOptions()
                { 
                    LaunchMode = BrowserLaunchMode.External,
                    TitleMode = BrowserTitleMode.Hide, 
                    PreferredControlColor = Color.DarkBlue
                });
        }
    }
}
