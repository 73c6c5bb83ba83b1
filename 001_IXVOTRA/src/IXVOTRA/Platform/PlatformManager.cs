/*
 * Tries to load optional assemblies by name and reports whether an assembly with a given simple
 * name is loaded in this process.
 */
using System.Reflection;

namespace IXVOTRA.Platform
{
    public static class PlatformManager
    {
        /// <summary>
        /// Assemblies the program can run without; one that is not there is skipped.
        /// </summary>
        private static readonly string[] _ExternalAssemblies = { "Microsoft.Windows.SDK.NET" };

        public static void LoadExternalAssemblies()
        {
            foreach (var name in _ExternalAssemblies)
            {
                try
                {
                    Assembly.Load(name);
                }
                catch (FileNotFoundException)
                {
                }
            }
        }

        public static bool IsAssemblyLoaded(string name)
        {
            // Sees only assemblies that are already loaded and compares names case-sensitively, so
            // call LoadExternalAssemblies first.
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name);
        }
    }
}
