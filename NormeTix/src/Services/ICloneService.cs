/*
 * Deep-clones an IDeepClonable, given the complex properties and list-property actions to clone,
 * and clones a list property's items.
 */
using System;
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface ICloneService
    {
        T DeepClone<T>(T source, List<PropertyGetAndSet> complexObjectsToClone, List<Action> listPropertiesToClone) where T : class, IDeepClonable, new();
        void CloneListItems<T>(ListPropertyGetAndSet<T> listProperty) where T : class, IDeepClonable, new();
    }
}
