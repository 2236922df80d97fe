/*
 * Page for a new item; bindings target a fresh NewItemViewModel, not the page's own Item property.
 */
using Xamarin.Forms;
using DraveRen.Models;
using DraveRen.ViewModels;

namespace DraveRen.Views
{
    public partial class NewItemPage : ContentPage
    {
        public Item Item { get; set; }

        public NewItemPage()
        {
            InitializeComponent();

            BindingContext = new NewItemViewModel();
        }
    }
}
