/*
 * Turns a nullable carriageway value into a short label for MvvmCross bindings. Forward and
 * Reverse each get their abbreviation from the terminology service, which is resolved from the IoC
 * container on every call, so it must be registered before binding runs. Null and any other value
 * give an empty string.
 */
using System;
using MvvmCross.Converters;
using NormeTix.Services;
using MvvmCross;

namespace NormeTix.Converters
{
    public class CarriagewayToShortStringConverter : MvxValueConverter<DatabaseValue.Carriageway?, string>
    {
        protected override string Convert(DatabaseValue.Carriageway? value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value.HasValue)
            {
                switch (value)
                {
                    case DatabaseValue.Carriageway.Forward:
                        return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ForwardAbbreviation);
                    case DatabaseValue.Carriageway.Reverse:
                        return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ReverseAbbreviation);
                }
            }
            return "";
        }
    }
}
