/*
 * Gives XAML a new opaque colour each time the extension is evaluated; the non-generic
 * ProvideValue forwards to the typed one.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen
{
    /// <summary>
    /// {base:RandomColor}: a random opaque colour for each use.
    /// </summary>
    public class RandomColor : IMarkupExtension<Color>
    {
        private static readonly Random random = new Random();

        public Color ProvideValue(IServiceProvider serviceProvider)
        {
            // Each channel is drawn separately from the shared Random, and Next(256) yields 0 to
            // 255 inclusive.
            return Color.FromRgb(random.Next(256), random.Next(256), random.Next(256));
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
