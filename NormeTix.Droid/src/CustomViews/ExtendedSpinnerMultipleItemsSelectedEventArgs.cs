/*
 * Carries the items picked in one extended spinner multi-selection event.
 */
using System;
namespace NormeTix.Droid.CustomViews
{
	public class ExtendedSpinnerMultipleItemsSelectedEventArgs
	{
		public Object[] Items { get; set; }
	}
}
