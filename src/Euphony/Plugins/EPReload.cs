/*
 * Plugin that adds a "reload" menu entry and reloads the music through Core.ReloadMusic.
 * Initialize must run before the menu entry exists. The click handler and the parameterless
 * Execute both end in the same call.
 */
using System;
using EuphonyApi;
using EuphonyApi.Music;
using EuphonyApi.Presentation;

namespace Euphony
{
	public class EPReload :Plugin
	{
		private MenuEntryItem _menuEntryItem;

		public override PluginInfo Info
		{
			get
			{
				// A new PluginInfo is built on each read of Info.
				PluginInfo info = new PluginInfo();
				info.Add("name",					"Core.Reload");
				info.Add("version",					"1.0.0");
				info.Add("about",					"reload the music");
				info.Add("supports_menu_entry",		true);
				info.Add("supports_shortcut",		true);
				info.Add("supports_settings",		false);
				return info;
			}
		}

		public override void Initialize()
		{
			_menuEntryItem =  new MenuEntryItem("reload", new EventHandler(Execute));
			SetMenuEntry(new MenuEntry(_menuEntryItem));
		}

		public override void Dispose()
		{
		}

		private void Execute( object sender, EventArgs e)
		{
			Execute();
		}

		public override void Execute()
		{
			Core.ReloadMusic();
		}
	}
}
