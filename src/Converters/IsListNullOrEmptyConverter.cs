/*
 * Reports whether a bound value is empty, and accepts either an item count or the collection
 * itself. The conversion is one-way, and the class serves as its own markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Converters
{
    /// <summary>
    /// True for null, for a count of 0 or for an empty list (the XAML binds a Count).
    /// </summary>
    public class IsListNullOrEmptyConverter : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An int is taken as a Count, so 0 gives true and 3 gives false.
            if (value is int count)
                return count == 0;
            // Emptiness is tested by trying to read the first element, so any IEnumerable works,
            // strings included ("" gives true).
            if (value is System.Collections.IEnumerable list)
                return !list.GetEnumerator().MoveNext();
            // Any other value is empty only when it is null.
            return value == null;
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
