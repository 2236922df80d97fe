// PLACEHOLDER: replaced by the real page.
using System;
using System.Collections.Generic;
using DraveRen.Models;
using Xamarin.Forms;

namespace DraveRen.Views
{
    public class StockPage : ContentPage
    {
        public StockPage(string maguid) { }
        public void Stampa() { }
        public void EsportaCSV() { }
        public void Aggiorna() { }
    }
}
