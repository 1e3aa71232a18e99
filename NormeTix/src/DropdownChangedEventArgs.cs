/*
 * Event data pairing a container ID with a list of selected dropdown IDs.
 */
using System;
using System.Collections.Generic;

namespace NormeTix
{
	public class DropdownChangedEventArgs : EventArgs
	{
		public int ContainerID { get; set; }
		public List<int> SelectedDropdownIDs { get; set; }
	}
}
