using DraveRen.Views;
using Xamarin.Forms;

namespace DraveRen
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            // The pages the code pushes by name; the flyout items above are reached with "//".
            foreach (var page in new[] { typeof(NewArticoloPage), typeof(NewAttrezzoPage), typeof(NewDipendentePage),
                typeof(NewFornitorePage), typeof(NewMezzoPage), typeof(NewManutenzionePage), typeof(NewBollaPage),
                typeof(NewBollaMobilePage), typeof(NewSpostamentoPage), typeof(NewSpostamentoMobilePage), typeof(NewStockPage),
                typeof(NewStockAttrezziPage), typeof(NewRichiestaPage), typeof(NewPreventivoPage), typeof(ImportaArticoliPage),
                typeof(ScaricaOrdinePage), typeof(SelectionPage), typeof(StockSelectionPage), typeof(SelectionDipendentePage),
                typeof(ItemDetailPage), typeof(ArticoliPage), typeof(AttrezziPage), typeof(DipendentiPage),
                typeof(FornitoriPage), typeof(MezziPage) })
                Routing.RegisterRoute(page.Name, page);
        }

        /// <summary>
        /// Hides from the flyout what only an admin may use; safe to call more than once.
        /// </summary>
        public void NotAdmin()
        {
            ordini.FlyoutItemIsVisible = false;
        }
    }
}
