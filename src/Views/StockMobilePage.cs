// PLACEHOLDER: replaced by the real page.
using System;
using System.Collections.Generic;
using DraveRen.Models;
using Xamarin.Forms;

namespace DraveRen.Views
{
    public class StockMobilePage : ContentPage
    {
        public StockMobilePage(string maguid) { }
        public void Stampa() { }
        public void EsportaCSV() { }
    }
}
