using NormeTix.Models;
using System;
using System.Collections.Generic;

namespace NormeTix.Services
{
	public class CloneService : ICloneService
	{
		/// <summary>
		/// The getters and setters in complexObjectsToClone and the list actions act on properties
		/// of the clone, so they must be bound to the clone rather than to source, or the source
		/// would be changed.
		/// </summary>
		public T DeepClone<T>(T source, List<PropertyGetAndSet> complexObjectsToClone, List<Action> listPropertiesToClone) where T : class, IDeepClonable, new()
		{
			// Standard shallow copy
			var clone = source.ShallowClone() as T;

			// At least one property in the object is a complex object that also needs to be deep copied
			if (complexObjectsToClone != null)
			{
				foreach (var complexProperty in complexObjectsToClone)
				{
					var deepClonableProperty = complexProperty.GetProperty();
					// Null complex properties are left as null on the clone.
					if (deepClonableProperty != null)
					{
						var newProperty = deepClonableProperty.DeepClone();
						complexProperty.SetProperty(newProperty);
					}
				}
			}

			// At least one property of the object is a list that also needs to be deep copied
			if (listPropertiesToClone != null)
			{
				foreach (var listAction in listPropertiesToClone)
				{
					// Each action is expected to call CloneListItems for one list property of the
					// clone.
					listAction();
				}
			}

			return clone;
		}

		public void CloneListItems<T>(ListPropertyGetAndSet<T> listProperty) where T : class, IDeepClonable, new()
		{
			// Get the current list property, and ignore if it is null
			var oldList = listProperty.GetListProperty();
			if (oldList == null) return;

			// Initialize an empty list that our new copies will be added to
			var newList = listProperty.CreateNewList();

			// Loop through each item in the list, make a copy of it, and add the copy to our new list we initialized
			foreach (var oldItem in oldList)
				newList.Add(oldItem.DeepClone() as T);

			// Set the new list
			listProperty.SetListProperty(newList);
		}
	}
}
