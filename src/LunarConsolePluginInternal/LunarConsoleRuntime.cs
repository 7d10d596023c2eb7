/*
 * Filter delegates for console actions, methods and types, the listener argument kinds, and the
 * callback interface for registry changes.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace LunarConsolePluginInternal
{
    internal delegate bool CActionFilter(CAction action);

    public delegate bool ListMethodsFilter(MethodInfo method);

    public delegate bool ReflectionTypeFilter(Type type);

    public enum LunarPersistentListenerMode
    {
        Void,
        Bool,
        Int,
        Float,
        String,
        Object
    }

    /// <summary>
    /// Gets the registry that raised each call, for action registration and removal and for
    /// variable registration and update.
    /// </summary>
    public interface ICRegistryDelegate
    {
        void OnActionRegistered(CRegistry registry, CAction action);

        void OnActionUnregistered(CRegistry registry, CAction action);

        void OnVariableRegistered(CRegistry registry, LunarConsolePlugin.CVar cvar);

        void OnVariableUpdated(CRegistry registry, LunarConsolePlugin.CVar cvar);
    }
}
