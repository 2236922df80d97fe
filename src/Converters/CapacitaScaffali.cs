/*
 * Counts how many different shelves the rows of a bound Stock list use and returns the label text.
 * The conversion is one-way, and the class can serve as its own XAML markup extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DraveRen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Converters
{
    /// <summary>
    /// Number of distinct shelves (Scaffale) in the bound Stock list.
    /// </summary>
    public class CapacitaScaffali : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-Stock value counts as an empty list, so the label reads "Scaffali: 0"
            // instead of failing.
            IEnumerable<Stock> righe = value as IEnumerable<Stock> ?? new List<Stock>();
            // Blank shelves are dropped and Distinct is case-sensitive, so shelves "A1", "A1", "",
            // null and "B2" give "Scaffali: 2".
            return $"Scaffali: {righe.Select(o => o.Scaffale).Where(o => !string.IsNullOrEmpty(o)).Distinct().Count()}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public IValueConverter ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
