/*
 * Builds the tools warehouse tabbed page and sends its two toolbar buttons to the shared
 * AppManager view models. The constructor starts loading tool stock, employees and tools if they
 * are not yet loaded, then adds a summary tab, using the mobile variant on Android. Admins also
 * get a stock tab and a movements tab, while technicians get only their own stock tab and lose the
 * Nuovo button. The handlers choose the view model from the current tab: by type when adding, by
 * title when refreshing.
 */
namespace DraveRen.Views
{
    using DraveRen.Models;
    using DraveRen.Services;
    using DraveRen.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MagazzinoAttrezziPage : TabbedPage
    {
        private RiepilogoAttrezziPage riep = null;
        private RiepilogoAttrezziMobilePage riepmob = null;
        public MagazzinoAttrezziPage()
        {
            InitializeComponent();

            if (!AppManager.StockAttrezzi.IsLoaded)
            {
                AppManager.StockAttrezzi.LoadItemsCommand.Execute(null);
            }
            if (!AppManager.Dipendenti.IsLoaded)
            {
                AppManager.Dipendenti.LoadItemsCommand.Execute(null);
            }
            if (!AppManager.Attrezzi.IsLoaded)
            {
                AppManager.Attrezzi.LoadItemsCommand.Execute(null);
            }
     
            if (Device.RuntimePlatform == "Android")
            {
                riepmob = new RiepilogoAttrezziMobilePage();
                riepmob.Title = "Riepilogo";
                Children.Add(riepmob);
            }
            else
            {
                riep = new RiepilogoAttrezziPage();
                riep.Title = "Riepilogo";
                Children.Add(riep);
            }
            if (AppManager.IsAdmin)
            {
                // The admin stock tab is built with a null employee id and titled "Esterni".
                StockAttrezziPage esterni = new StockAttrezziPage(null);
                esterni.Title = "Esterni";
                Children.Add(esterni);
                // The "Movimenti" title is what aggiorna_Clicked matches to reload movements.
                SpostamentiPage movimenti = new SpostamentiPage();
                movimenti.Title = "Movimenti";
                Children.Add(movimenti);
            }
            else
            {
                // The logged-in technician, as on the other warehouse page.
                var dipendente = AppManager.CurrentDipendente;
                StockAttrezziPage esterni = new StockAttrezziPage(dipendente.Id);
                esterni.Title =dipendente.NomeCognome;
                Children.Add(esterni);
                ToolbarItems.Remove(nuovo);

            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            // Only the Nuovo button is handled here, and any other sender does nothing.
            if (sender == nuovo)
            {
                // On the tools' stock tab "Nuovo" adds a stock row; on the others, a movement.
                if (this.CurrentPage.GetType() == typeof(StockAttrezziPage))
                    AppManager.StockAttrezzi.AddItemCommand.Execute(null);
                else
                    AppManager.Spostamenti.AddItemCommand.Execute(null);
            }


           
        }

        private void aggiorna_Clicked(object sender, EventArgs e)
        {
            var pagina = CurrentPage;
            // Refresh reloads movements on the "Movimenti" tab and reloads tool stock on every
            // other tab, including the summary tab.
            if (pagina.Title == "Movimenti")
            {
                AppManager.Spostamenti.LoadItemsCommand.Execute(null);
            }
            else
            AppManager.StockAttrezzi.LoadItemsCommand.Execute(null); 
        }
    }
}
