using System;

namespace EuphonyApi
{
	/// <summary>
	/// sent to the plugins before (unloading) and after (loaded) the music is reloaded
	/// </summary>
	public class MusicEventArgs : EventArgs
	{
		private bool _unloading;
		private bool _loaded;

		public MusicEventArgs(bool unloading, bool loaded)
		{
			_unloading = unloading;
			_loaded = loaded;
		}

		public bool Unloading
		{
			get { return _unloading; }
		}

		public bool Loaded
		{
			get { return _loaded; }
		}
	}

	public class SettingsEventArgs : EventArgs
	{
		private bool _pluginsChanged;

		public SettingsEventArgs(bool pluginsChanged)
		{
			_pluginsChanged = pluginsChanged;
		}

		public bool PluginsChanged
		{
			get { return _pluginsChanged; }
		}
	}
}
