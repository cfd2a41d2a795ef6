/*
 * Wraps each plugin assembly in a proxy that loads a class derived from EuphonyApi.Plugin, copies
 * its info and parameter descriptions, initializes it through reflection and checks what it
 * advertises. PluginProxy.Load asks a RemotePluginLoader to add the plugin folder to the private
 * path, load the assembly by name and create the matching type. ExtractInformation loads without
 * initializing and drops the instance, keeping only the copied metadata. PluginProxyList holds the
 * proxies for lookup by index or name, Startup demands full trust before starting Core, and IGui
 * declares operations a user interface implements.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using EuphonyApi;
using System.Security.Policy;
using System.Reflection;

namespace Euphony
{
	/// <summary>
	/// Name, Version, About and the Supports flags read from the copied info, so they still work
	/// after ExtractInformation has released the plugin, but they need Load or ExtractInformation
	/// to have run first.
	/// </summary>
	public class PluginProxy : IPluginProxy
	{
		private FileInfo _pluginFile;
		private bool _loaded = false;
		private AppDomain _domain = null;
		private EuphonyApi.Plugin _plugin = null;
		private PluginInfo _info = null;
		private string _subName = null;
		private string _id = null;
		private ArrayList _supportedParams = null;

		#region IPluginProxy implementation
		public FileInfo File
		{
			get { return _pluginFile; }
		}

		public bool Loaded
		{
			get { return _loaded; }
		}

		public string Id
		{
			get { return _id; }
		}

		public string Name
		{
			get { return _info.GetString("name", null); }
		}

		public string Version
		{
			get { return _info.GetString("version", null); }
		}

		public string About
		{
			get { return _info.GetString("about", ""); }
		}

		public bool SupportsMenuEntry
		{
			get { return _info.GetBool("supports_menu_entry", false); }
		}

		public bool SupportsShortcut
		{
			get { return _info.GetBool("supports_shortcut", false); }
		}

		public bool SupportsSettings
		{
			get { return _info.GetBool("supports_settings", false); }
		}

		public void Execute()
		{
			// Both overloads hand the proxy, and in the second case the parameters, to an
			// ExecutePluginThread and start it.
			ExecutePluginThread t = new ExecutePluginThread(this);			
			t.Start();
		}

		public void Execute(PluginParams pp)
		{
			ExecutePluginThread t = new ExecutePluginThread(this, pp);
			t.Start();
		}
		#endregion

		//supports plugin in dir with same name (pluginfile) or in sub dir to that directory (subName)
		public PluginProxy(FileInfo pluginFile)
			: this(pluginFile, null)
		{
		}

		/// <summary>
		/// The id joins file name and sub name with a slash, e.g. Player.dll and Foo give
		/// Player.dll/Foo; without a sub name it is just Player.dll.
		/// </summary>
		public PluginProxy(FileInfo pluginFile, string subName)
		{
			_pluginFile = pluginFile;
			_subName = subName;

			if (subName != null)
			{
				_id = string.Format("{0}/{1}", _pluginFile.Name, _subName);
			}
			else
			{
				_id = _pluginFile.Name;
			}
		}

		#region internal
		internal EuphonyApi.Plugin Plugin
		{
			get { return _plugin; }
		}

		public ArrayList SupportedParams
		{
			get { return _supportedParams; }
		}

		/// <summary>
		/// A validation exception is thrown after _loaded is set, so the plugin stays loaded and
		/// initialized.
		/// </summary>
		internal void Load()
		{
			this.Load(true);
			this.Validate();
		}

		private void Load(bool initializePlugin)
		{
			//create new domain with path of plugin wich is loaded later
			AppDomainSetup ads = new AppDomainSetup();
			ads.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			ads.PrivateBinPath = _pluginFile.Directory.FullName;
			ads.ApplicationName = "Euphony";

			string shortName = _pluginFile.Name.Replace(".dll", "");

			// The new domain is unloaded at once and _domain becomes the current domain, so the
			// loader and the plugin are created in this process's own domain.
			_domain = AppDomain.CreateDomain(shortName + " Domain", null, ads);
			AppDomain.Unload(_domain);
			_domain = AppDomain.CurrentDomain;

			//create an instance of our RemotePluginLoader
			RemotePluginLoader remLoader = (RemotePluginLoader)
				_domain.CreateInstanceFromAndUnwrap("Euphony.exe", "Euphony.RemotePluginLoader");

			//load plugin
			_plugin = remLoader.LoadAssembly(_pluginFile, _subName);

			// Info and parameter descriptions are copied so they stay readable after UnLoad clears
			// _plugin; _supportedParams stays null when the plugin reports none.
			_info = _plugin.Info.DeepCopy();

			_supportedParams = null;
			if (_plugin.SupportedParams != null)
			{
				_supportedParams = new ArrayList();
				foreach (ParamDescription pd in _plugin.SupportedParams)
				{
					_supportedParams.Add(pd.Clone());
				}
			}

			if (initializePlugin)
			{
				//euphony 1.2.1: init this plugin regardless of full trust!
				MethodInfo methodInfoInit = this.pluginType.GetMethod("_Initialize",
					BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				// _Initialize receives the core, a logger named plugin_ plus the short name, the
				// plugin path, its folder and settings.xml in that folder; a failure is shown in a
				// message box and rethrown, so Initialize is skipped and _loaded stays false.
				try
				{
					methodInfoInit.Invoke(_plugin,
						new object[] { Core.Instance,
										 NLog.LogManager.GetLogger("plugin_" + shortName),
										 _pluginFile.FullName,
										 _pluginFile.Directory.FullName,
										 Path.Combine(_pluginFile.Directory.FullName, "settings.xml") });
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString());
					throw;
				}

				//call plugins Initialize
				_plugin.Initialize();
			}

			//set loaded flag
			_loaded = true;
		}

		internal void UnLoad()
		{
			this.UnLoad(true);
		}

		/// <summary>
		/// Dispose runs before the reflected _Dispose; errors are only shown, and the proxy is
		/// marked unloaded either way.
		/// </summary>
		private void UnLoad(bool uninitialize)
		{
			if (uninitialize)
			{
				try
				{
					_plugin.Dispose();

					//euphony 1.2.1: deinit plugin regardless of full trust!
					MethodInfo methodInfoUninit = this.pluginType.GetMethod("_Dispose",
						   BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					methodInfoUninit.Invoke(_plugin, null);
				}
				catch (Exception ex)
				{
					MessageBox.Show("error disposing plugin '" + this.Name + "', reason: " + ex.Message);
				}
			}
			_plugin = null;
			_loaded = false;
		}

		/// <summary>
		/// Loads without calling _Initialize or Initialize and releases the instance without
		/// disposing it, keeping only the copied info and parameters for listing the plugin.
		/// </summary>
		internal void ExtractInformation()
		{
			this.Load(false);
			this.UnLoad(false);
		}

		/// <summary>
		/// Throws when the plugin claims a menu entry or settings page but returns null for it.
		/// </summary>
		private void Validate()
		{
			if (SupportsMenuEntry)
			{
				if (GetMenuEntry() == null)
				{
					throw new Exception("plugin advertises that it supports a menu" +
						" entry, but the menu entry was null");
				}
			}

			if (SupportsSettings)
			{
				if (GetSettingsPage() == null)
				{
					throw new Exception("plugin advertises that it supports a settings" +
						" page, but the settings page was null");
				}
			}
		}

		internal EuphonyApi.MenuEntry GetMenuEntry()
		{
			return _plugin.MenuEntry;
		}

		internal EuphonyApi.SettingsPage GetSettingsPage()
		{
			return _plugin.SettingsPage;
		}
		#endregion

		/// <summary>
		/// The base Plugin type is used for the _Initialize and _Dispose lookups, so they do not
		/// depend on the concrete plugin class.
		/// </summary>
		Type pluginType = typeof(EuphonyApi.Plugin);
	}

	public class PluginProxyList : IPluginProxyList
	{
		private ArrayList _pluginProxies;

		public PluginProxyList()
		{
			_pluginProxies = new ArrayList();
		}

		public void Add(PluginProxy proxy)
		{
			_pluginProxies.Add(proxy);
		}

		public void Remove(PluginProxy proxy)
		{
			_pluginProxies.Remove(proxy);
		}

		#region IPluginProxyList implementation
		public int Count
		{
			get { return _pluginProxies.Count; }
		}

		public IPluginProxy this[int i]
		{
			get { return (IPluginProxy)_pluginProxies[i]; }
		}
        
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _pluginProxies.GetEnumerator();
		}

		/// <summary>
		/// Compares names case-insensitively by lowering both and returns the first match, or null
		/// if none matches.
		/// </summary>
		public IPluginProxy GetProxyByName(string name)
		{
			foreach (IPluginProxy p in _pluginProxies)
			{
				if (p.Name.ToLower() == name.ToLower())
				{
					return p;
				}
			}
			return null;
		}
		#endregion
	}

	public class RemotePluginLoader : MarshalByRefObject
	{
		public RemotePluginLoader()
		{
		}

		internal EuphonyApi.Plugin LoadAssembly(FileInfo pluginFile, string className)
		{
			//very important, otherwise we would not be able to create instances of plugin type
			AppDomain.CurrentDomain.AppendPrivatePath(pluginFile.DirectoryName);

			//load assembly
			string name = pluginFile.Name.Replace(pluginFile.Extension, "");
			// The assembly is loaded by its file name without the extension, e.g. Player.dll gives
			// Player, and is found through the private path appended above.
			Assembly a = AppDomain.CurrentDomain.Load(name);

			//go through all classes defined in plugin dll
			foreach (Type type in a.GetTypes())
			{
				//check if class derives from plugin class
				if (type.BaseType == typeof(EuphonyApi.Plugin))
				{
					// Only types whose direct base is Plugin count. With no class name, the first
					// such type wins. Otherwise the full name must end with the class name at a
					// dot boundary, so Foo matches My.Foo but not My.XFoo.
					if (className == null || (className != null && ("." + type.FullName).EndsWith("." + className)))
					{
						//return new instance of plugin class (supporting multiple plugins in same dll)
						return (EuphonyApi.Plugin)Activator.CreateInstance(type);
					}
				}
			}

			//no class derived from Plugin found --> throw exception
			throw new Exception("no plugin (type EuphonyApi.Plugin) found in assembly");
		}
	}

	public class Startup
	{
		[STAThread]
		static void Main()
		{
			try
			{
				//euphony 1.2.1
				//no security at all - run euphony at full trust
				System.Security.PermissionSet fullTrust = new System.Security.PermissionSet(
					System.Security.Permissions.PermissionState.Unrestricted);

				// Demand throws SecurityException when the process lacks unrestricted permissions;
				// the handler below shows a message and exits with code 1 before Core is created.
				fullTrust.Demand();

				// At this point you can do the things
				// that need the full trust permission.
				Core.CreateInstance();
				Core.Instance.Initialize();
				Core.Instance.Run();
			}
			catch (System.Security.SecurityException)
			{
				MessageBox.Show("This program requires full-trust security permission to execute",
					"Security Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				System.Environment.Exit(1);
			}
		}

	}

	/// <summary>
	/// Operations a user interface implements: switching between busy and idle, enabling and
	/// updating the menu, exiting, showing settings and running a function through RunFunction.
	/// </summary>
	public interface IGui
	{
		void SetBusy();
		void SetIdle();

		void EnableMenu();
		void UpdateMenu();
		void Exit();

		System.ComponentModel.IContainer GetContainer();

		void ShowSettings();

		void RunFunction(RunInGuiFunction function);
	}
}
