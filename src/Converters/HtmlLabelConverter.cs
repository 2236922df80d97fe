namespace DraveRen.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// One-way binding converter that turns plain text into a FormattedString, and makes it
    /// tappable when the text contains a web link.
    /// </summary>
    public class HtmlLabelConverter : IValueConverter {
        /// <summary>
        /// Built once per converter instance and shared by every linked span. new Uri throws on a
        /// link that isn't an absolute URI.
        /// </summary>
        private Command _navigationCommand = new Command<string>((url) => Launcher.TryOpenAsync(new Uri(url)));

        public class StringSection
        {
            public string Text { get; set; }

            public string Link { get; set; }
        }

        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // A null binding value yields no formatted text rather than an empty FormattedString.
            if (value is null) {
                return null;
            }

            var fs = new FormattedString();
            // The cast requires the bound value to be a string. Any other type throws
            // InvalidCastException.
            foreach (StringSection section in ProcessString((string) value)) {
                fs.Spans.Add(CreateSpan(section));
            }

            return fs;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            // Only usable in one-way bindings. A two-way binding would throw here.
            throw new NotSupportedException();
        }

        private Span CreateSpan(StringSection section)
        {
            var span = new Span {Text = section.Text};
            // Only sections that carry a link get a tap recognizer and blue text. Plain sections
            // keep the label's default styling.
            if (!string.IsNullOrEmpty(section.Link)) {
                span.GestureRecognizers.Add(new TapGestureRecognizer {
                    Command = _navigationCommand,
                    CommandParameter = section.Link
                });
                span.TextColor =  Color.Blue;
            }
            return span;
        }

        /// <summary>
        /// Always returns exactly one section holding the whole raw text. When a link is found,
        /// that section also carries the first match as its Link.
        /// </summary>
        public IList<StringSection> ProcessString(string rawText)
        {
            /* Notare l'utilizzo del Prefisso @ al nome della stringa. 
             * Ciò implica che i singoli backslash (barre invertite sono considerati tali, e non come operatori di escape
             * come avviene da C# solo su stringhe prive di @ 
             */
            const string linkRegexAll = @"(?<Protocol>\w+):\/\/(?<Domain>[\w@][\w.:@]+)\/?[\w\.?=%&=\-@/$,]*";
            MatchCollection matches = Regex.Matches(rawText, linkRegexAll, RegexOptions.Singleline);
            var list = new List<StringSection>();
            /* La proprietà Index della instanza Match corrente contiene la posizione base-zero
             * nella stringa di input originale in cui inizia la corrispondenza corrente
             */
            int lastLinkIndex = 0;
            if (matches.Count > 0) {
                string lnk = matches[ 0 ].Value;
                var section = new StringSection {
                    Link = lnk,
                    Text = rawText
                };

                list.Add(section);
            } else {
                // lastLinkIndex is still 0 here, so this is the entire input string.
                list.Add(new StringSection { Text = rawText.Substring(lastLinkIndex) });
            }

            return list;
        }
    }
}
