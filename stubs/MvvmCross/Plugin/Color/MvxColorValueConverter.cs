// Stand-in for MvvmCross's colour converter base; it gives the System.Drawing.Color, which a platform
// binding turns into its own colour.
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MvvmCross.Plugin.Color
{
    public abstract class MvxColorValueConverter<T> : MvxValueConverter<T, System.Drawing.Color>
    {
        protected override System.Drawing.Color Convert(T value, Type targetType, object parameter, CultureInfo culture) => Convert(value, parameter, culture);

        protected abstract System.Drawing.Color Convert(T value, object parameter, CultureInfo culture);
    }
}
