/*
 * A base for the core's own settings pages, holding the settings wrapper being edited and a
 * changed flag, together with the event data that reports which areas of the settings changed:
 * view filter, player type, categories or plugins.
 */
using EuphonyApi;

namespace Euphony.Settings
{
	/// <summary>
	/// a page of the core's own settings; SettingsGui hands in the copy of the settings it edits
	/// </summary>
	public class EuphonySettingsPage : SettingsPage
	{
		protected internal SettingsWrapper _settings = null;
		protected bool _bChanged = false;
	}

	/// <summary>
	/// Not derived from EventArgs; each flag is fixed in the constructor and read-only after that.
	/// </summary>
	public class SettingsChangedEventArgs
	{
		private bool _viewFilterChanged;
		private bool _playerTypeChanged;
		private bool _categoriesChanged;
		private bool _pluginsChanged;

		public SettingsChangedEventArgs(bool viewFilterChanged, bool playerTypeChanged, bool categoriesChanged, bool pluginsChanged)
		{
			_viewFilterChanged = viewFilterChanged;
			_playerTypeChanged = playerTypeChanged;
			_categoriesChanged = categoriesChanged;
			_pluginsChanged = pluginsChanged;
		}

		public bool ViewFilterChanged
		{
			get { return _viewFilterChanged; }
		}

		public bool PlayerTypeChanged
		{
			get { return _playerTypeChanged; }
		}

		public bool CategoriesChanged
		{
			get { return _categoriesChanged; }
		}

		public bool PluginsChanged
		{
			get { return _pluginsChanged; }
		}
	}
}
