using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraveRen.ViewModels;
using DraveRen.Models;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoPage : ContentPage
    {
        RiepilogoPageViewModel viewModel;

        /// <summary>
        /// The starting position defaults to 1 and goes to the view model unchanged.
        /// </summary>
        public RiepilogoPage(string session, string _condizioneiniziale, int _posizion = 1)
        {
            InitializeComponent();

            BindingContext = viewModel = new RiepilogoPageViewModel(session, _condizioneiniziale, _posizion);
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            viewModel.EsportaCommand.Execute(null);
        }

       
        /// <summary>
        /// Runs on every keystroke, passing the whole current text, which may be empty once the bar
        /// is cleared.
        /// </summary>
        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var keyword = searchbar1.Text;
            viewModel.ApplicaModificheCommand.Execute(keyword);
        }

        /// <summary>
        /// Handler for the "&lt;&lt;" button.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            this.viewModel.PrevCommand.Execute(null);
        }

        /// <summary>
        /// Handler for the "&gt;&gt;" button.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            this.viewModel.NextCommand.Execute(null);
        }

        private void LottiListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var articolo_inventario = (Inventarioricerca)e.SelectedItem;
        }
    }
}
