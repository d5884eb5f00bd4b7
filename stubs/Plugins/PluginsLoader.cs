// Stand-in for the maker's plug-in loader (Plugins.Common): it loads the plug-in assemblies in the
// "Plugins" folder next to the program and hands out the plug-ins the program asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Plugins.Common
{
    /// <summary>
    /// Each public class of a plug-in assembly that implements ILoginPlugin, IDatabasePlugin,
    /// IInetPlugin or ISmartCardPlugin is made once, through its constructor taking the IPluginHost.
    /// </summary>
    public class PluginsLoader
    {
        private readonly IPluginHost host;

        public PluginsLoader(IPluginHost host)
        {
            this.host = host;
        }

        private static string PluginsFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

        /// <summary>The first login plug-in found; null when there is none.</summary>
        public ILoginPlugin LoginPlugin { get; private set; }

        public IDatabasePlugin DatabasePlugin { get; private set; }

        public IInetPlugin InetPlugin { get; private set; }

        public ISmartCardPlugin[] SmartCardPlugins { get; private set; } = new ISmartCardPlugin[0];

        public void Load()
        {
            if (!Directory.Exists(PluginsFolder))
            {
                return;
            }
            var plugins = new List<object>();
            foreach (string file in Directory.GetFiles(PluginsFolder, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    if (type.IsClass && !type.IsAbstract && (typeof(ILoginPlugin).IsAssignableFrom(type) || typeof(IDatabasePlugin).IsAssignableFrom(type)
                        || typeof(IInetPlugin).IsAssignableFrom(type) || typeof(ISmartCardPlugin).IsAssignableFrom(type)))
                    {
                        global::Common.Logger.Instance.Info("Loading plug-in " + type.FullName + " from " + file);
                        plugins.Add(Activator.CreateInstance(type, host));
                    }
                }
            }
            LoginPlugin = plugins.OfType<ILoginPlugin>().FirstOrDefault();
            DatabasePlugin = plugins.OfType<IDatabasePlugin>().FirstOrDefault();
            InetPlugin = plugins.OfType<IInetPlugin>().FirstOrDefault();
            SmartCardPlugins = plugins.OfType<ISmartCardPlugin>().ToArray();
        }

        /// <summary>The smart-card plug-in whose class has the name (or full name) a card design gives.</summary>
        public ISmartCardPlugin GetSmartCardPlugin(string name)
        {
            return SmartCardPlugins.FirstOrDefault(p => p.GetType().Name == name || p.GetType().FullName == name)
                ?? throw new InvalidOperationException("Smart card plugin not found: " + name);
        }
    }
}
