/*
 * Reads one custom attribute of type T from an assembly, or gives null when the assembly has none.
 */
using System;
using System.Reflection;

namespace Logger.NLog
{
    internal static partial class AssemblyExtension
    {
        private static T GetAttribute<T>(Assembly asm) where T : Attribute
        {
            return asm.GetCustomAttribute<T>();
        }
    }
}
