// Stand-in for Unity's AOT MonoPInvokeCallbackAttribute (Unity does not run here): it marks a method
// that native code calls back; .NET needs nothing more. Global namespace, as the callers name it.
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type) { }
}

namespace UnityEngine.Android
{
    // Stand-in for UnityEngine.Android.Permission; present so that `using UnityEngine.Android;` binds.
    public struct Permission
    {
    }
}
