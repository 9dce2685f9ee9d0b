/*
 * Loads a plugin assembly into its own load context and resolves that plugin's managed and native
 * dependencies relative to the plugin's file through AssemblyDependencyResolver. LoadAssembly
 * creates a new context on each call, so loading the same path twice gives separate copies.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace CYRORIO.Plugin.Manager.Helpers
{
    public class AssemblyLoader : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;
        public static Assembly LoadAssembly(string relativePath)
        {
            var pluginLocation = Path.GetFullPath(relativePath);
            var loader = new AssemblyLoader(pluginLocation);
            // The name comes from the file name, so the main assembly also goes through Load
            // below.
            return loader.LoadFromAssemblyName(new AssemblyName(Path.GetFileNameWithoutExtension(pluginLocation)));
        }

        public AssemblyLoader(string assemblyPath)
        {
            _resolver = new AssemblyDependencyResolver(assemblyPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            string assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            if (assemblyPath != null)
            {
                // GetTypes below loads every type before the assembly is returned.
                var assembly = LoadFromAssemblyPath(assemblyPath);
                //https://github.com/dotnet/runtime/issues/49033
                var types = assembly.GetTypes();
                return assembly;
            }

            // Returning null lets the runtime fall back to the default context, as for shared
            // framework assemblies.
            return null;
        }

        protected override IntPtr LoadUnmanagedDll(String unmanagedDllName)
        {
            string libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath != null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }

            // IntPtr.Zero likewise hands the native library back to the runtime's default probing.
            return IntPtr.Zero;
        }
    }
}
