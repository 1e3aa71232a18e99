/*
 * Declares an empty class in the Views namespace, with no members.
 */
using NormeTix.ViewModels;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace NormeTix.Droid.Views
{
	public class OptionView
	{
	}
}
