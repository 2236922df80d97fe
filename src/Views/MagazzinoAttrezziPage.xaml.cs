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
        /// <summary>
        /// Only one of these is created, depending on the platform.
        /// </summary>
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
                StockAttrezziPage esterni = new StockAttrezziPage(null);
                esterni.Title = "Esterni";
                Children.Add(esterni);
                SpostamentiPage bp = new SpostamentiPage();
                bp.Title = "Movimenti";
                Children.Add(bp);
            }
            else
            {
                // Here the technician is found by matching the logged-in operator, unlike the
                // other warehouse page; if no employee matches, cc is null and the next line
                // throws.
                var cc = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Utente == AppManager.Operatore);
                StockAttrezziPage esterni = new StockAttrezziPage(cc.Id);
                esterni.Title =cc.NomeCognome;
                Children.Add(esterni);
                ToolbarItems.Remove(nuovo);

            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            if (sender == nuovo)
            {
                // The current tab is never a StockPage (this page adds only summary,
                // StockAttrezziPage and SpostamentiPage tabs), so "Nuovo" always adds a movement.
                if (this.CurrentPage.GetType() == typeof(StockPage))
                    AppManager.StockAttrezzi.AddItemCommand.Execute(null);
                else
                    AppManager.Spostamenti.AddItemCommand.Execute(null);
            }


           
        }

        private void aggiorna_Clicked(object sender, EventArgs e)
        {
            var gino = CurrentPage;
            // Tabs are told apart by Title; only "Movimenti" reloads movements, every other tab
            // reloads tool stock.
            if (gino.Title == "Movimenti")
            {
                AppManager.Spostamenti.LoadItemsCommand.Execute(null);
            }
            else
            AppManager.StockAttrezzi.LoadItemsCommand.Execute(null); 
        }
    }
}
