/*
 * Resolves a type by name from the loaded assembly named CyvoLio.Expanded and caches every result,
 * misses included.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CyvoLio.Halloween
{
    internal static class ExpandedTypes
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

        internal static Type Find(string name)
        {
            Type type;
            if (cache.TryGetValue(name, out type)) return type;
            type = FindInAssembly(AppDomain.CurrentDomain.GetAssemblies(), "CyvoLio.Expanded", name);
            // A null result is cached too, so a lookup that failed once keeps returning null.
            cache[name] = type;
            return type;
        }

        internal static Type FindInAssembly(IEnumerable<Assembly> assemblies, string assemblyName, string name)
        {
            foreach(var assembly in assemblies)
                if(string.Equals(assembly.GetName().Name, assemblyName, StringComparison.Ordinal))
                    return assembly.GetType(name, false, false);
            return null;
        }
    }
}
