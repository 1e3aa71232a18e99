// Stand-in for MvvmCross's main-thread dispatch: there is no UI thread here, so actions run inline.
using System;

namespace MvvmCross.Base
{
    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action) => action();
    }
}
