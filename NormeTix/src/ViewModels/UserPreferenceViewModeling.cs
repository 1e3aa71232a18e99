/*
 * Empty argument and result types for the user preference view model.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels;


public class UserPreferenceViewModelArguments
{

}

public class UserPreferenceViewModelResult
{

}
