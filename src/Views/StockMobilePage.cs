using Xamarin.Forms;

namespace DraveRen.Views
{
    /// <summary>
    /// The narrow (Android) StockPage: the same page with a two-row cell.
    /// </summary>
    public class StockMobilePage : StockPage
    {
        public StockMobilePage(string maguid) : base(maguid)
        {
            ItemsListView.ItemTemplate = (DataTemplate)Resources["RigaMobile"];
        }
    }
}
