/*
 * Carries the single item picked in an extended spinner selection event.
 */
using System;
namespace NormeTix.Droid.CustomViews
{
	public class ExtendedSpinnerItemSelectedEventArgs
	{
		public Object Item { get; set; }
	}
}
