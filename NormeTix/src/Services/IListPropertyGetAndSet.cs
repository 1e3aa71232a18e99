/*
 * One generic call limited to IDeepClonable types; it takes no arguments and returns nothing.
 */
using NormeTix.Models;
using NormeTix.ViewModels;

namespace NormeTix.Services
{
    public interface IListPropertyGetAndSet
    {
        void GetListPropertyGetAndSet<T>() where T : IDeepClonable;
    }
}
