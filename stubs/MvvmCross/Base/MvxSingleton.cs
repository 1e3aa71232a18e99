// Stand-in for MvvmCross's MvxSingleton: the last instance built is the one Instance returns.
namespace MvvmCross.Base
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }
    }
}
