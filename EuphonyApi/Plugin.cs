using NLog;

namespace EuphonyApi
{
	/// <summary>
	/// base of every plugin; the core creates it and hands itself in through _Initialize
	/// </summary>
	public abstract class Plugin
	{
		private ICore _core;
		private Logger _logger;
		private MenuEntry _menuEntry;

		public abstract PluginInfo Info { get; }

		// null when the plugin takes no parameters
		public virtual ParamDescription[] SupportedParams
		{
			get { return null; }
		}

		public abstract void Initialize();
		public abstract void Dispose();
		public abstract void Execute();

		public virtual void Execute(PluginParams pp)
		{
			Execute();
		}

		public MenuEntry MenuEntry
		{
			get { return _menuEntry; }
		}

		protected void SetMenuEntry(MenuEntry entry)
		{
			_menuEntry = entry;
		}

		public virtual SettingsPage SettingsPage
		{
			get { return null; }
		}

		public virtual void MusicEventHandler(MusicEventArgs e)
		{
		}

		protected ICore Core
		{
			get { return _core; }
		}

		protected Logger Logger
		{
			get { return _logger; }
		}

		// called by the core through reflection
		private void _Initialize(ICore core, Logger logger, string pluginFile, string pluginDirectory, string settingsFile)
		{
			_core = core;
			_logger = logger;
		}

		private void _Dispose()
		{
			_core = null;
		}
	}
}
