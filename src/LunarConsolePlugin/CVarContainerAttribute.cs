/*
 * Declares an attribute with no data that can be placed only on classes.
 */
using System;

namespace LunarConsolePlugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CVarContainerAttribute : Attribute
    {
        public CVarContainerAttribute()
        {
        }
    }
}
