// PLACEHOLDER: replaced by the real page.
using System;
using System.Collections.Generic;
using DraveRen.Models;
using Xamarin.Forms;

namespace DraveRen.Views
{
    public class RiepilogoMobilePage : ContentPage
    {
        public void ToolbarItem_Clicked(object sender, EventArgs e) { }
    }
}
