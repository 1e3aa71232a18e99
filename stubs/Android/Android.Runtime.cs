// Stands in for the Android platform: the Android.Runtime attributes and enums that the app's code names.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this Java.Lang.Object instance) where TResult : class => instance as TResult;
    }
}
