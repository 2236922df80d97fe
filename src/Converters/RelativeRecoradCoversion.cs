/*
 * Counts the rows of a bound Stock list that point to another article's code, for a label. The
 * conversion is one-way, and the class can be used directly as a XAML markup extension.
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
    /// Number of related rows (IsCorrelato) in the bound Stock list.
    /// </summary>
    public class RelativeRecoradCoversion : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-Stock value becomes an empty list, so the label shows "Correlati: 0".
            IEnumerable<Stock> righe = value as IEnumerable<Stock> ?? new List<Stock>();
            // Uses Articolo.IsCorrelato, so a row whose CodiceCorrelato equals its own Codice is
            // not counted.
            return $"Correlati: {righe.Count(o => o.IsCorrelato)}";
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
