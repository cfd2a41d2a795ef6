/*
 * drives the running core through its jobs: the tray menu, clicks, the settings window, loading
 * and reloading the music, plugin loading and presenting the music. Most tests change
 * Core.Instance.Settings in memory and check the effect in Probe's calls, in settings.xml or in
 * the music the core holds. The shared core keeps what a test leaves behind, so the loading test
 * removes its extra category and reloads, and tests that depend on the menu set it first with
 * SetMenu.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using EuphonyApi;
using EuphonyApi.Music;
using EuphonyApi.Presentation;

using Euphony.Settings;

namespace Euphony.Tests
{
	[Collection("core")]
	public class CoreJobTests
	{
		CoreFixture _fixture;

		public CoreJobTests(CoreFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// removes every menu row and hidden row, then adds one per item; the position is the
		/// item's index, so a hidden item still uses up a number, and the "hidden:" prefix of 7
		/// characters is cut off.
		/// </summary>
		private static void SetMenu(params string[] items)
		{
			settings.MenuRow menu = Core.Instance.Settings.Menu;
			foreach (settings.MenuItemRow row in menu.GetMenuItemRows()) row.Delete();
			foreach (settings.MenuItemHiddenRow row in menu.GetMenuItemHiddenRows()) row.Delete();
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i].StartsWith("hidden:"))
					Core.Instance.Settings.MenuItemHiddenRows.AddMenuItemHiddenRow("plugin", items[i].Substring(7), menu);
				else
					Core.Instance.Settings.MenuItemRows.AddMenuItemRow(i, items[i] == "-" ? "separator" : "plugin", items[i], menu);
			}
		}

		[Fact]
		public void TrayMenuFollowsTheSettingsOrderSeparatorsAndHiddenEntries()
		{
			// positions 0 settings, 1 and 2 separators, 3 reload; exit is hidden.
			SetMenu("Euphony.exe/EPSettings", "-", "-", "Euphony.exe/EPReload", "hidden:Euphony.exe/EPExit");
			Gui gui = (Gui)CoreFixture.Private(Core.Instance, "_gui");
			ContextMenu menu = (ContextMenu)CoreFixture.Private(gui, "contextMenu");

			Core.Instance.UpdateMenu();
			// OnPopup is called by reflection as a shown menu would; the result holds a single
			// separator between the two entries and no exit.
			CoreFixture.Call(menu, "OnPopup", System.EventArgs.Empty);

			Assert.Equal(new[] { "settings", "-", "reload" }, menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));

			// what the settings leave out comes last
			SetMenu("Euphony.exe/EPReload");
			Core.Instance.UpdateMenu();
			CoreFixture.Call(menu, "OnPopup", System.EventArgs.Empty);
			// entries the settings leave out follow the listed one: exit, then settings.
			Assert.Equal(new[] { "reload", "exit", "settings" }, menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
		}

		[Fact]
		public void TrayWindowIsMadeWhereTheGuiIsMade()
		{
			// under mono the tray window's clicks go to the thread that made it, which must be the gui thread
			Gui gui = new Gui(null);
			// the tray icon's private window field.
			Control window = (Control)CoreFixture.Private(CoreFixture.Private(gui, "notifyIcon"), "window");
			try
			{
				Assert.True(window.IsHandleCreated);
			}
			finally
			{
				// disposed in finally so the tray icon does not outlive a failed assert.
				gui.Dispose();
			}
		}

		[Fact]
		public void DoubleClickRunsTheConfiguredPlugin()
		{
			_fixture.ProbeCalls.Clear();

			// 2 means a double click, which the settings give to Probe.dll; a count of one shows
			// it ran once.
			Core.Instance.ExecuteNClick(2);

			CoreFixture.WaitFor(() => _fixture.ProbeCalls.Contains("execute"));
			Assert.Equal(1, _fixture.ProbeCalls.Count);
		}

		[Fact]
		public void SettingsWindowSavesPlayerTypeAndMenuOrder()
		{
			SetMenu("Euphony.exe/EPSettings", "-", "Euphony.exe/EPReload", "hidden:Euphony.exe/EPExit");
			// pages[0] is the Player page and pages[1] the Menu page, as the constructor adds
			// them.
			SettingsGui window = new SettingsGui();
			ArrayList pages = (ArrayList)CoreFixture.Private(window, "_pages");
			((ComboBox)CoreFixture.Private(pages[0], "cbPlayerTypes")).SelectedItem = "Winamp";
			((ListBox)CoreFixture.Private(window, "lbPages")).SelectedIndex = 1;
			// swaps positions 0 and 2: settings, separator, reload becomes reload, separator,
			// settings, as asserted below.
			CoreFixture.Call(pages[1], "SwapItems", 0, 2);

			// the handler is called directly; it writes settings.xml and copies the edit into the
			// core, which then switches to the Winamp player.
			CoreFixture.Call(window, "btnOk_Click", null, System.EventArgs.Empty);

			settings saved = new settings();
			saved.ReadXml(Path.Combine(_fixture.InstallPath, "settings.xml"));
			Assert.Equal("Winamp", saved.PlayerRows[0].Type);
			Assert.Equal(new[] { "plugin Euphony.exe/EPReload", "separator", "plugin Euphony.exe/EPSettings" },
				saved.MenuRows[0].GetMenuItemRows().OrderBy(row => row.Position).Select(row => row.Type + (row.IsIdNull() ? "" : " " + row.Id)));
			Assert.Equal("Euphony.exe/EPExit", saved.MenuRows[0].GetMenuItemHiddenRows().Single().Id);
			Assert.Equal("Winamp", Core.Instance.Player.GetName());
			Assert.Equal("Winamp", Core.Instance.Settings.Player.Type);
		}

		[Fact]
		public void LoadsCategoryOfBothFormatsAndReportsBrokenFile()
		{
			string broken = Path.Combine(_fixture.Root, "broken", "x", "album.xml");
			// an album element with no artist attribute.
			CoreFixture.Write(broken, "<?xml version=\"1.0\"?><album version=\"2.0\" title=\"no artist\"></album>");
			// the category points at the "broken" folder, parent of x, with the "Null" classifier.
			settings.CategoryRow row = Core.Instance.Settings.CategoryRows.AddCategoryRow("Broken", Path.GetDirectoryName(Path.GetDirectoryName(broken)), "Null", Core.Instance.Settings.Categories);
			MusicImpl music = new MusicImpl();
			// a fresh music object, so the core's own music is not touched by this load.
			MusicLoader loader = new MusicLoader(music);
			try
			{
				loader.LoadMusic();
			}
			finally
			{
				// removes the extra category and reloads the core's music so later tests see the
				// settings and music as before.
				row.Delete();
				_fixture.Reload();
			}

			Assert.Equal(broken + ": album element missing artist attribute", loader.Errors.Cast<string>().Single());
			PropertyController pc = Core.Instance.DefaultPropertyController;
			// two albums come from Jazz; the broken file adds an error, not an album.
			Assert.Equal(2, pc.GetInt(music, PropertyName.NUM_ALBUMS));

			IAlbum v2 = music.Albums.Cast<IAlbum>().Single(album => album.Title == "Kind of Blue");
			Assert.Equal(2, v2.CDs.Count);
			Assert.Single(v2.Pictures);
			Assert.Equal(3, v2.Search(EntityType.TRACK).Count);
			// lengths add up from the tracks: CD 1 is 562 + 586 = 1148 and the album 1148 + 300 =
			// 1448.
			Assert.Equal(562 + 586, pc.GetInt(v2.CDs[0], PropertyName.length));
			Assert.Equal(562 + 586 + 300, pc.GetInt(v2, PropertyName.length));
			Assert.Equal(3, pc.GetInt(v2, PropertyName.nTracks));
			// a track's resource is relative to the album folder, subfolder included.
			Assert.Equal(Path.Combine(_fixture.MusicPath, "a1", "cd2", "01 Flamenco Sketches.mp3"), ((ICD)v2.CDs[1]).Tracks[0].Resource.FullName);

			IAlbum v1 = music.Albums.Cast<IAlbum>().Single(album => album.Title == "Blue Train");
			ICD cd = (ICD)v1.CDs.Cast<IEntity>().Single();
			// with no resource given, the CD's playlist is named "artist - title.m3u" in the album
			// folder, and the track files lie under the directoryname cd1.
			Assert.Equal(Path.Combine(_fixture.MusicPath, "a2", "John Coltrane - Blue Train.m3u"), cd.Resource.FullName);
			Assert.Equal(Path.Combine(_fixture.MusicPath, "a2", "cd1", "02 Moment's Notice.mp3"), cd.Tracks[1].Resource.FullName);
			Assert.Equal(643 + 550, pc.GetInt(v1, PropertyName.length));
			// art default="front" makes the coverPicture property hold the picture itself.
			Assert.Same(v1.Pictures[0], v1.GetProperty(PropertyName.coverPicture).Value);
			// the label from the info element, read back as "Label".
			Assert.Equal("Blue Note", pc.GetString(v1, "Label"));
			Assert.Same(v1, cd.Tracks[0].Album);
		}

		[Fact]
		public void ReloadEmptiesTheCacheAndTellsThePlugins()
		{
			string cached = Path.Combine(_fixture.InstallPath, "cache", "old");
			File.WriteAllText(cached, "");

			_fixture.Reload();

			Assert.False(File.Exists(cached));
			// the plugins hear exactly two events, unloading then loaded.
			Assert.Equal(new[] { "music:True,False", "music:False,True" }, _fixture.ProbeCalls.Cast<string>());
			Assert.Equal(2, Core.Instance.DefaultPropertyController.GetInt(Core.Instance.Music, PropertyName.NUM_ALBUMS));
			Assert.Equal(2, Core.Instance.FindCategoryByName("Jazz").Albums.Count);

			// a reload waits while the music is locked
			_fixture.ProbeCalls.Clear();
			// while the lock is held the unloading event arrives but loading waits; after 500 ms
			// there is still no loaded event, and it comes once the lock is released.
			System.IDisposable held = Core.Instance.Music.Lock();
			try
			{
				Core.Instance.ReloadMusic();
				CoreFixture.WaitFor(() => _fixture.ProbeCalls.Contains("music:True,False"));
				Thread.Sleep(500);
				Assert.DoesNotContain("music:False,True", _fixture.ProbeCalls.Cast<string>());
			}
			finally
			{
				held.Dispose();
			}
			CoreFixture.WaitFor(() => _fixture.ProbeCalls.Contains("music:False,True"));
		}

		[Fact]
		public void LoadsPluginsFromThePluginsFolderButNotDisabledOnes()
		{
			Assert.True(_fixture.Probe.Loaded);
			// the name lookup "probe" finds "Probe".
			Assert.Equal("Probe", Core.Instance.PluginProxies.GetProxyByName("probe").Name);
			// StartupCalls is used because other tests clear ProbeCalls; "True" means Core was set
			// before Initialize ran.
			Assert.Contains("initialize:True", _fixture.StartupCalls);

			PluginProxy sleeper = _fixture.Proxy("Sleeper.dll");
			Assert.Equal("Sleeper", sleeper.Name);
			Assert.False(sleeper.Loaded);
			// built-in plugin ids carry the "Euphony.exe/" prefix.
			Assert.True(_fixture.Proxy("Euphony.exe/EPExit").Loaded);
		}

		/// <summary>
		/// a group becomes a list whose first element is its name, followed by its children; albums
		/// and tracks become their titles.
		/// </summary>
		class TextGenerator : IPresentationGenerator
		{
			public object CreateGroupNode(IGroup group) { return new ArrayList { group.Name }; }
			public object CreateAlbumNode(IAlbum album) { return album.Title; }
			public object CreateTrackNode(ITrack track) { return track.Title; }
			public void AddChildToParent(object parent, object child) { ((ArrayList)parent).Add(child); }
		}

		[Fact]
		public void PresentMusicGroupsACategoryByItsClassifier()
		{
			// one root node for the single category Jazz; its elements after the name are Artist
			// groups, each holding its album's title, sorted because the test does not fix their
			// order.
			ArrayList root = (ArrayList)Core.Instance.PresentMusic(new TextGenerator()).Cast<ArrayList>().Single();

			Assert.Equal("Jazz", root[0]);
			Assert.Equal(new[] { "John Coltrane:Blue Train", "Miles Davis:Kind of Blue" },
				root.Cast<object>().Skip(1).Cast<ArrayList>().Select(group => group[0] + ":" + group[1]).OrderBy(text => text));
		}
	}
}
