/*
 * Shows item details; the constructor binds the page to a new ItemDetailViewModel.
 */
using Xamarin.Forms;
using DraveRen.ViewModels;

namespace DraveRen.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage()
        {
            InitializeComponent();
            BindingContext = new ItemDetailViewModel();
        }
    }
}
