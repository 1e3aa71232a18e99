/*
 * Returns true when the bound int shares any bit with the int given as binding parameter. For
 * example, 5 with parameter 4 gives true and 5 with parameter 2 gives false; a missing or non-int
 * parameter masks to 0 and gives false.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Converters;
using System.Globalization;
using static NormeTix.DatabaseValue;

namespace NormeTix.Converters
{
    public class UnitDimensionUsedConverter : MvxValueConverter<int, Boolean>
    {
        protected override bool Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value & (parameter as int?).GetValueOrDefault()) != 0;
        }
    }
}
