// PLACEHOLDER: replaced by the real page.
using System;
using System.Collections.Generic;
using DraveRen.Models;
using Xamarin.Forms;

namespace DraveRen.Views
{
    public class DipendentiPage : ContentPage
    {

    }
}
