// Stand-in for MvvmCross's linker hint; nothing strips code here, so it only marks.
using System;

namespace MvvmCross
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
