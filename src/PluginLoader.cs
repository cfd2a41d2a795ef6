/*
 * Registers the plugins and loads those the settings enable: first three plugins built into the
 * program file, then one plugin for each directory below plugins/ that holds a dll named after
 * that directory. Each proxy reads its information before it is listed.
 */
using System;
using System.IO;

namespace Euphony
{
	/// <summary>
	/// registers the core plugins of Euphony.exe and the plugins below plugins/, and loads the enabled ones
	/// </summary>
	public class PluginLoader
	{
		private PluginProxyList _pluginProxies;

		public PluginLoader(PluginProxyList pluginProxies)
		{
			_pluginProxies = pluginProxies;
		}

		public void LoadPlugins()
		{
			FileInfo euphony = new FileInfo(Core.Instance.Location);
			// These proxies point at the program file and name a built-in plugin in it; the rest
			// point at their own dll.
			LoadPlugin(new PluginProxy(euphony, "EPExit"));
			LoadPlugin(new PluginProxy(euphony, "EPReload"));
			LoadPlugin(new PluginProxy(euphony, "EPSettings"));

			// plugins/<name>/<name>.dll
			DirectoryInfo plugins = new DirectoryInfo(Path.Combine(Core.Instance.InstallPath, "plugins"));
			foreach (DirectoryInfo dir in plugins.GetDirectories())
			{
				FileInfo file = new FileInfo(Path.Combine(dir.FullName, dir.Name + ".dll"));
				// A directory without a matching dll is skipped without logging.
				if (file.Exists) LoadPlugin(new PluginProxy(file));
			}
		}

		private void LoadPlugin(PluginProxy proxy)
		{
			try
			{
				proxy.ExtractInformation();
				// The proxy is listed before the enabled check, so disabled plugins still appear
				// in the list; if ExtractInformation throws, the proxy is never listed.
				_pluginProxies.Add(proxy);

				if (Core.Instance.Settings.PluginEnabled(proxy.Id))
				{
					proxy.Load();
				}
				Core.Instance.Logger.Info("plugin '{0}' ({1}) {2}", proxy.Name, proxy.Id, proxy.Loaded ? "loaded" : "disabled");
			}
			catch (Exception e)
			{
				// A failure in Load happens after Add, so that plugin stays listed but not loaded;
				// the loop in LoadPlugins goes on with the next one.
				Core.Instance.Logger.ErrorException("plugin '" + proxy.Id + "' could not be loaded", e);
			}
		}
	}
}
