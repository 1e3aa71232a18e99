// Stand-in for MvvmCross's base of the presentation attributes that the platform presenters read.
using System;

namespace MvvmCross.Presenters.Attributes
{
    public abstract class MvxBasePresentationAttribute : Attribute
    {
    }
}
