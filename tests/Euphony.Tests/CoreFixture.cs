/*
 * creates a temporary music folder with one album in each album.xml format, compiles two
 * call-recording plugins into the install's plugins folder and writes settings.xml naming the
 * music folder, the player script and the plugins, all before the core is created and initialized.
 * The core is then started once and shared by every class in the "core" collection. Tests reach
 * into it through the helpers: Proxy and Probe find plugin proxies, ProbeCalls reads the Probe
 * plugin's recorded calls, Reload reloads the music and waits for the plugins, and Private and
 * Call reach non-public members by reflection.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

using EuphonyApi.Music;

namespace Euphony.Tests
{
	/// <summary>
	/// starts the core once, as Startup does, in the test output folder with a category of two albums,
	/// the plugins Probe (enabled) and Sleeper (disabled) and the stand-in player
	/// </summary>
	public class CoreFixture
	{
		/// <summary>
		/// the folder of the built core assembly; settings.xml, music.xml and the plugins folder
		/// are written or removed here.
		/// </summary>
		public string InstallPath = Path.GetDirectoryName(typeof(Core).Assembly.Location);
		/// <summary>
		/// one temporary folder per test process.
		/// </summary>
		public string Root = Path.Combine(Path.GetTempPath(), "euphony-tests-" + Process.GetCurrentProcess().Id);
		public string MusicPath;
		public string PlayerLog;
		/// <summary>
		/// a snapshot of Probe's calls right after startup, since later tests clear ProbeCalls.
		/// </summary>
		public object[] StartupCalls;

		public CoreFixture()
		{
			MusicPath = Path.Combine(Root, "music");
			Write(Path.Combine(MusicPath, "a1", "album.xml"), AlbumV2);
			// the file named by AlbumV2's nfo property.
			Write(Path.Combine(MusicPath, "a1", "info.nfo"), "Kind of Blue, 1959");
			Write(Path.Combine(MusicPath, "a2", "album.xml"), AlbumV1);
			CompilePlugin("Probe");
			CompilePlugin("Sleeper");

			PlayerLog = Path.Combine(Root, "player.log");
			// PlayerTests reads the argument lines the player writes to this file.
			Environment.SetEnvironmentVariable("EUPHONY_PLAYER_LOG", PlayerLog);
			// {0} becomes the player path and {1} the music folder; Sleeper is disabled and Probe
			// runs on a double click.
			Write(Path.Combine(InstallPath, "settings.xml"), string.Format(Settings, FindPlayer(), MusicPath));
			File.Delete(Path.Combine(InstallPath, "music.xml"));

			Core.CreateInstance();
			Core.Instance.Initialize();
			// plugins load after Initialize returns, so this waits; the count includes the
			// disabled Sleeper, which gets a proxy but is not loaded.
			WaitFor(() => Core.Instance.PluginProxies.Count == 5 && Probe != null && Probe.Loaded);
			StartupCalls = ProbeCalls.ToArray();
		}

		/// <summary>
		/// the version 2 format: resource attributes, named properties and a track resource with a
		/// subfolder; the track lengths 562, 586 and 300 are checked in CoreJobTests.
		/// </summary>
		public const string AlbumV2 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<album version=""2.0"" artist=""Miles Davis"" title=""Kind of Blue"" resource=""Kind of Blue.m3u"">
	<property name=""label"">Columbia</property>
	<property name=""year"">1959</property>
	<property name=""nfo"" resource=""info.nfo"" />
	<picture name=""front"" resource=""front.jpg"" />
	<cd number=""1"" resource=""cd1.m3u"">
		<track number=""1"" artist=""Miles Davis"" title=""So What"" resource=""01 So What.mp3""><property name=""length"">562</property><property name=""comment"" /></track>
		<track number=""2"" artist=""Miles Davis"" title=""Freddie Freeloader"" resource=""02 Freddie Freeloader.mp3""><property name=""length"">586</property></track>
	</cd>
	<cd number=""2"" resource=""cd2.m3u"">
		<track number=""1"" artist=""Miles Davis"" title=""Flamenco Sketches"" resource=""cd2/01 Flamenco Sketches.mp3""><property name=""length"">300</property></track>
	</cd>
</album>";

		/// <summary>
		/// the older format: no version, info and art elements, filename and directoryname
		/// attributes and lengths as attributes.
		/// </summary>
		public const string AlbumV1 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<album artist=""John Coltrane"" title=""Blue Train"">
	<info><item attribute=""genre"" /><label>Blue Note</label><year>1957</year></info>
	<art default=""front""><picture name=""front"" width=""500"" height=""500"" filename=""front.jpg"" /></art>
	<cd number=""1"" directoryname=""cd1"">
		<track number=""1"" artist=""John Coltrane"" title=""Blue Train"" filename=""01 Blue Train.mp3"" length=""643"" />
		<track number=""2"" artist=""John Coltrane"" title=""Moment's Notice"" filename=""02 Moment's Notice.mp3"" length=""550"" />
	</cd>
</album>";

		const string Settings = @"<?xml version=""1.0"" standalone=""yes""?>
<settings>
	<Player Path=""{0}"" Type=""Foobar"" />
	<Categories><Category Name=""Jazz"" Location=""{1}"" GroupClassifier=""Artist"" /></Categories>
	<Plugins><DisablePlugin Id=""Sleeper.dll"" /><DoubleclickPlugin Id=""Probe.dll"" /></Plugins>
</settings>";

		// a plugin that records what the core calls on it
		const string PluginSource = @"
using System.Collections;
using EuphonyApi;
public class NAME : Plugin
{
	public static ArrayList Calls = ArrayList.Synchronized(new ArrayList());
	public override PluginInfo Info { get { PluginInfo info = new PluginInfo(); info.Add(""name"", ""NAME""); return info; } }
	public override void Initialize() { Calls.Add(""initialize:"" + (Core != null)); }
	public override void Dispose() { }
	public override void Execute() { Calls.Add(""execute""); }
	public override void Execute(PluginParams pp) { Calls.Add(""execute:a="" + pp[""a""] + "",b="" + pp[""b""]); }
	public override void MusicEventHandler(MusicEventArgs e) { Calls.Add(""music:"" + e.Unloading + "","" + e.Loaded); }
}";

		/// <summary>
		/// NAME is replaced in the source, so the class, the plugin name and the folder agree; the
		/// output plugins/NAME/NAME.dll gives the proxy id "NAME.dll", and a failed compile fails
		/// the fixture with the compiler output.
		/// </summary>
		private void CompilePlugin(string name)
		{
			string dir = Path.Combine(InstallPath, "plugins", name);
			Directory.CreateDirectory(dir);
			CompilerParameters options = new CompilerParameters(new string[] { "System.dll", Path.Combine(InstallPath, "EuphonyApi.dll") }, Path.Combine(dir, name + ".dll"));
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, PluginSource.Replace("NAME", name));
			Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
		}

		private string FindPlayer()
		{
			// walks up from the install folder to the root and takes the first stubs/player found.
			for (DirectoryInfo dir = new DirectoryInfo(InstallPath); dir != null; dir = dir.Parent)
			{
				string player = Path.Combine(dir.FullName, "stubs", "player");
				if (File.Exists(player)) return player;
			}
			throw new FileNotFoundException("stubs/player");
		}

		public static void Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		public static void WaitFor(Func<bool> condition)
		{
			// up to 200 tries 50 ms apart, about 10 seconds; the final assert checks once more, so
			// a condition that turns true at the last moment still passes.
			for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
			Assert.True(condition());
		}

		public PluginProxy Proxy(string id)
		{
			foreach (PluginProxy proxy in Core.Instance.PluginProxies)
			{
				// null when no proxy has that id, e.g. before the plugins are loaded, which
				// WaitFor in the constructor tolerates.
				if (proxy.Id == id) return proxy;
			}
			return null;
		}

		public PluginProxy Probe
		{
			get { return Proxy("Probe.dll"); }
		}

		public ArrayList ProbeCalls
		{
			// Calls is a static field of the compiled class, reached by reflection because the
			// tests have no compile-time reference to it; it is a synchronized list since the
			// core's threads add to it.
			get { return (ArrayList)Probe.Plugin.GetType().GetField("Calls").GetValue(null); }
		}

		public IAlbum Album(string title)
		{
			foreach (IAlbum album in Core.Instance.Music.Albums)
			{
				if (album.Title == title) return album;
			}
			return null;
		}

		// reloads the music as the reload plugin does and waits for the plugins to hear of it
		public void Reload()
		{
			ProbeCalls.Clear();
			Core.Instance.ReloadMusic();
			// clearing first makes sure the awaited call comes from this reload.
			WaitFor(() => ProbeCalls.Contains("music:False,True"));
		}

		public static object Private(object target, string name)
		{
			// GetField on the runtime type does not find private fields declared in a base class,
			// so target must be of the declaring type itself.
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}
	}

	/// <summary>
	/// ties the name "core" to one CoreFixture shared by every class marked with it; xUnit does not
	/// run classes of one collection in parallel.
	/// </summary>
	[CollectionDefinition("core")]
	public class CoreCollection : ICollectionFixture<CoreFixture>
	{
	}
}
