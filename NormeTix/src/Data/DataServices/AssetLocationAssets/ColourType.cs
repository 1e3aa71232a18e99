/*
 * Names two colour targets, background and foreground. Having no access modifier, the enum is
 * internal to its assembly.
 */
using MvvmCross.Commands;
using NormeTix.Services;
using MvvmCross.ViewModels;
using NormeTix.Models;
using NormeTix.Converters;
using System.Linq.Expressions;
using MvvmCross;
using NormeTix.Data.Repository;

namespace NormeTix.Data.DataServices.AssetLocationAssets
{
    enum ColourType
    {
        Background,
        Foreground
    }
}
