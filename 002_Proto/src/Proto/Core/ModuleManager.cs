using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Proto.Core
{
    /// <summary>
    /// Finds the modules in Proto.exe and in the plug-in assemblies, creates each once and
    /// initializes it (settings, plug-in extensions) on first use.
    /// </summary>
    public static class ModuleManager
    {
        private static readonly object syncLock = new object();
        private static List<Module> available = new List<Module>();
        private static readonly List<Module> loaded = new List<Module>();

        /// <summary>
        /// Creates every Module subclass that is not Disabled; a module whose constructor throws is
        /// logged and left out.
        /// </summary>
        public static void RefreshAvailableModules(string pluginsDir)
        {
            var assemblies = new List<Assembly> { typeof(ModuleManager).Assembly };
            if (Directory.Exists(pluginsDir))
            {
                foreach (string dll in Directory.GetFiles(pluginsDir, "*.dll"))
                {
                    try
                    {
                        assemblies.Add(Assembly.LoadFrom(dll));
                    }
                    catch (Exception e)
                    {
                        Engine.Log(e, true);
                    }
                }
            }

            var modules = new List<Module>();
            foreach (Type type in assemblies.SelectMany(LoadableTypes))
            {
                if (type.IsAbstract || !typeof(Module).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                lock (syncLock)
                    if (available.Any(m => m.GetType() == type))
                    {
                        modules.Add(available.First(m => m.GetType() == type));
                        continue;
                    }
                try
                {
                    var module = (Module)Activator.CreateInstance(type);
                    if (!module.Disabled)
                        modules.Add(module);
                }
                catch (Exception e)
                {
                    Engine.Log(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e, true);
                }
            }

            lock (syncLock)
                available = modules;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Loads the module's settings and plug-in extensions, once.
        /// </summary>
        public static Module InitializeModule(string name)
        {
            Module module;
            lock (syncLock)
            {
                module = available.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
                if (module == null || loaded.Contains(module))
                    return module;
                loaded.Add(module);
            }

            try
            {
                module.Init();
                module.RegisterPluginExtensions();
            }
            catch (Exception e)
            {
                Engine.Log(e, true);
            }
            return module;
        }

        public static IEnumerable<Module> GetLoadedModules()
        {
            lock (syncLock)
                return loaded.ToList();
        }

        public static IEnumerable<Module> GetAvailableModules()
        {
            lock (syncLock)
                return available.ToList();
        }

        /// <summary>
        /// The module of that name (case ignored), initialized; null when there is none.
        /// </summary>
        public static Module GetModule(string name)
        {
            return InitializeModule(name);
        }

        /// <summary>
        /// The module whose view is of exactly that type; null for prompts and other tabs.
        /// </summary>
        public static Module GetLoadedModuleByView(Type viewType)
        {
            lock (syncLock)
                return available.FirstOrDefault(m => m.TabType == viewType);
        }

        public static void ReloadSettings(string name)
        {
            Module module = GetModule(name);
            if (module != null)
                module.LoadSettings();
        }
    }
}
