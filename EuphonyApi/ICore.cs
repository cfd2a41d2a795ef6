/*
 * Gives a plugin its view of the core: the loaded music and its categories, the player, the other
 * plugins, tray icons, presentation through a generator, and actions such as reloading music,
 * showing settings, exiting or running work on the GUI thread.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;

using EuphonyApi.Music;
using EuphonyApi.Player;
using EuphonyApi.Presentation;

namespace EuphonyApi
{
	/// <summary>
	/// what a plugin reaches of the euphony core
	/// </summary>
	public interface ICore
	{
		IMusic Music { get; }
		IXmlManager XmlManager { get; }
		PropertyController DefaultPropertyController { get; }
		ArrayList Categories { get; }
		ICategory FindCategoryByName(string name);
		IPlayer Player { get; }
		string Version { get; }
		IPluginProxyList PluginProxies { get; }

		Icon IconIdle { get; }
		Icon IconBusy { get; }
		Icon IconAck { get; }

		IViewFilter ViewFilter { get; }
		ArrayList PresentMusic(IPresentationGenerator pg);

		void ReloadMusic();
		void Exit();
		void ShowSettings();
		void UpdateMenu();

		string Location { get; }
		string InstallPath { get; }

		void ShowNfo(IAlbum album);
		void ShowNfo(string filename);

		void RunInGuiThread(RunInGuiFunction function);
		IContainer GetContainer();
	}

	/// <summary>
	/// Takes no arguments and returns nothing, so a caller passes the work to run on the GUI thread
	/// as a closure.
	/// </summary>
	public delegate void RunInGuiFunction();
}
