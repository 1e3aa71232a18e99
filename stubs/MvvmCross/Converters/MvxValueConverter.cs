// Stand-in for MvvmCross's value converter bases: the typed form casts the value (null gives the
// type's default) and calls the typed Convert or ConvertBack.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public abstract class MvxValueConverter<TFrom, TTo> : MvxValueConverter
    {
        /// <summary>
        /// Exceptions from the cast or from the typed Convert or ConvertBack propagate here, unlike
        /// MvvmCross, which catches them and gives MvxBindingConstant.UnsetValue.
        /// </summary>
        public sealed override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Convert(value == null ? default : (TFrom)value, targetType, parameter, culture);

        public sealed override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            ConvertBack(value == null ? default : (TTo)value, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
