// Stand-in for MvvmCross's visibility converter base; it gives the MvxVisibility, which a platform
// binding turns into its own visibility.
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Plugin.Visibility
{
    public abstract class MvxBaseVisibilityValueConverter<T> : MvxValueConverter<T, MvxVisibility>
    {
        protected override MvxVisibility Convert(T value, Type targetType, object parameter, CultureInfo culture) => Convert(value, parameter, culture);

        protected abstract MvxVisibility Convert(T value, object parameter, CultureInfo culture);
    }
}
