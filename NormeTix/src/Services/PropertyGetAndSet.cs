/*
 * Pairs getter and setter delegates so a caller can read and replace a deep-clonable property, or
 * a list of such items, without knowing the object that owns it. The list form also holds a
 * factory for a fresh list. All delegates are settable after construction.
 */
using System;

namespace NormeTix.Services
{
    public class PropertyGetAndSet 
    {
        public PropertyGetAndSet(
            Func<IDeepClonable> getProperty, 
            Action<IDeepClonable> setProperty)
        {
            GetProperty = getProperty;
            SetProperty = setProperty;
        }

        public Func<IDeepClonable> GetProperty { get; set; }

        public Action<IDeepClonable> SetProperty { get; set; }
    }

    public class ListPropertyGetAndSet<T> where T : IDeepClonable
    {
        public ListPropertyGetAndSet(
            Func<System.Collections.Generic.List<T>> createNewList, 
            Func<System.Collections.Generic.List<T>> getList, 
            Action<System.Collections.Generic.List<T>> setList)
        {
            CreateNewList = createNewList;
            GetListProperty = getList;
            SetListProperty = setList;
        }

        /// <summary>
        /// Returns the element type T, not the type of the list.
        /// </summary>
        public Type PropertyType()
        {
            return typeof(T);
        }

        public Func<System.Collections.Generic.List<T>> CreateNewList { get; set; }

        public Func<System.Collections.Generic.List<T>> GetListProperty { get; set; }

        public Action<System.Collections.Generic.List<T>> SetListProperty { get; set; }
    }
}
