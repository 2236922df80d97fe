/*
 * Wraps bound text as HTML for a WebView, in one direction only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DraveRen.Converters
{
	public class HtmlWebViewSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Any value that is not a string, null included, yields no source; text gets a leading
			// line break.
			if (value is string text)
				return new HtmlWebViewSource { Html = "<br/>" + text };
			else
				return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
