/*
 * Acts as the process-wide singleton behind the tray application: it holds the music library,
 * settings, player, view filter, categories and plugin proxies, and other parts reach it through
 * Instance. Startup runs CreateInstance, then Initialize, then Run. Initialize either forwards the
 * command line to an already running instance and exits, or builds everything in InitializeCore
 * and opens remoting; Run then starts the message loop on the hidden Gui. Music and plugins load
 * on a thread-pool thread while the Gui shows a busy icon. Changes to music or settings are pushed
 * to loaded plugins and mark the tray menu for a rebuild on its next popup.
 */
namespace Euphony
{
    using System;
    using System.IO;
    using System.Text;
    using System.Drawing;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;
    using System.Collections;
    using System.Diagnostics;
    using System.Windows.Forms;

    using NLog;

    using EuphonyApi;
    using EuphonyApi.Music;
    using EuphonyApi.Presentation;
    using EuphonyApi.Player;

    using Euphony.Xml;
    using Euphony.Player;
    using Euphony.Presentation;
    using Euphony.Settings;

    using static Euphony.Settings.settings;



    using System.Runtime.Remoting;
    using System.ComponentModel;

    /// <summary>
    /// Deriving from MarshalByRefObject lets the instance be handed across remoting boundaries by
    /// reference rather than copied.
    /// </summary>
    public class Core : MarshalByRefObject, ICore
    {
        /// <summary>
        /// Reported through Version and shown in the tray icon tooltip by Gui.
        /// </summary>
        private static string _version = "1.2.1";
        
        /// <summary>
        /// Stays null until CreateInstance runs; the Gui constructor and the view filter and player
        /// updates read Core.Instance during InitializeCore, so CreateInstance must come first.
        /// </summary>
        private static Core _instance = null;

        internal static void CreateInstance()
        {
            _instance = new Core();
        }

		internal static Core Instance
		{
			get { return _instance; }
		}

        private Core()
        {
        }

        /// <summary>
        /// Holds ICategory objects in insertion order; FindCategoryByName and PresentMusic walk
        /// them in that order.
        /// </summary>
        private ArrayList _categories = new ArrayList();

		MusicImpl _music = null;
		MusicLoader _musicLoader = null;

		IPlayer _player = null;

		Logger _logger = null;

        /// <summary>
        /// Created empty with the Core and filled by InitializeDefaultPropertyController at the
        /// start of InitializeCore.
        /// </summary>
        PropertyController _defaultPropertyController = new PropertyController();
        Euphony.Xml.XmlManager _xmlManager = new Euphony.Xml.XmlManager();

 	    System.Drawing.Icon _iconIdle = null;
	    System.Drawing.Icon _iconBusy = null;
	    System.Drawing.Icon _iconAck = null;

        PluginLoader _pluginLoader = null;
        CommandLineHandler _commandLineHandler = null;
        PluginProxyList _pluginProxies = null;
 
        IViewFilter _viewFilter = null;
 	    IGui _gui = null;
		
	    public EuphonyApi.Music.IMusic Music 
	    {
		    get { return _music; }
	    }

	    public IXmlManager XmlManager 
	    {
		    get { return _xmlManager; }
	    }

	    public PropertyController DefaultPropertyController 
	    {
		    get { return _defaultPropertyController; }
	    }
    
	    public ArrayList Categories 
	    {
		    get { return _categories; }
	    }

	    /// <summary>
	    /// Linear search that returns the first category whose Name equals name by case-sensitive
	    /// ordinal comparison; a missing name throws ApplicationException rather than returning
	    /// null, so callers that may miss must catch it.
	    /// </summary>
	    public EuphonyApi.Presentation.ICategory FindCategoryByName(string name)
	    {
			foreach (EuphonyApi.Presentation.ICategory category in Categories)
			{
				if (category.Name == name) return category;
			}
			
			throw new System.ApplicationException("category " + name + " not found");
	    }

	    internal void ClearCategories()
	    {
		    _categories.Clear();
	    }
	
	    internal void AddCategory(EuphonyApi.Presentation.ICategory category)
	    {
		    _categories.Add(category);
	    }

	    public EuphonyApi.Player.IPlayer Player 
	    {
		    get { return _player; }
	    }

	    internal NLog.Logger Logger 
	    {
		    get { return _logger; }
	    }

	    public string Version 
	    {
		    get { return _version; }
	    }

	    public IPluginProxyList PluginProxies 
	    {
		    get { return _pluginProxies; }
	    }

	    public System.Drawing.Icon IconIdle 
	    {
		    get { return _iconIdle; }
	    }

	    public System.Drawing.Icon IconBusy 
	    {
		    get { return _iconBusy; }
	    }

	    public System.Drawing.Icon IconAck 
	    {
		    get { return _iconAck; }
	    }

	    public IViewFilter ViewFilter 
	    {
		    get { return _viewFilter; }
	    }

	    /// <summary>
	    /// Builds one presentation node per root group and drops roots for which the generator
	    /// returns null, so the result can be shorter than rootGroups.
	    /// </summary>
	    private ArrayList GeneratePresentation(IPresentationGenerator pg, ArrayList rootGroups)
	    {
		    ArrayList labels = new ArrayList();

		    foreach (EuphonyApi.Presentation.IGroup g in rootGroups)
		    {
			    object label = this.GeneratePresentation(pg, g);
			    if (label != null) labels.Add(label);
		    }

		    return labels;
	    }

	    /// <summary>
	    /// Depth-first: the generator makes the group's node, then child groups, albums and tracks
	    /// are attached in that order. A null group node prunes the whole subtree, while a null
	    /// child is simply not attached.
	    /// </summary>
	    private object GeneratePresentation(IPresentationGenerator pg, EuphonyApi.Presentation.IGroup group)
	    {
		    object node = pg.CreateGroupNode(group);
			if (node == null) return null;
		
                foreach (EuphonyApi.Presentation.IGroup g in group.Groups)
			    {
				    object childGroup = this.GeneratePresentation(pg, g);
				    if (childGroup != null) pg.AddChildToParent(node, childGroup);
			    }
			
			    foreach (IAlbum album in group.Albums)
			    {
				    object albumNode = pg.CreateAlbumNode(album);
				    if (albumNode != null) pg.AddChildToParent(node, albumNode);
			    }
			
			    foreach (ITrack track in group.Tracks)
			    {
				    object trackNode = pg.CreateTrackNode(track);
				    if (trackNode != null) pg.AddChildToParent(node, trackNode);
			    }
	    
		    return node;
	    }

	    /// <summary>
	    /// Turns every category into a root group via GroupGenerator and hands the roots to the
	    /// generator; the result has one entry per category whose root node was not null.
	    /// </summary>
	    public ArrayList PresentMusic(IPresentationGenerator pg)
	    {
		    ArrayList catList = new ArrayList();
		
			foreach (EuphonyApi.Presentation.ICategory category in Categories)
			{
				IGroup root = GroupGenerator.Generate(category);
				catList.Add(root);
			}

			return this.GeneratePresentation(pg, catList);
	    }

	    /// <summary>
	    /// Cache files are deleted synchronously on the caller's thread, and GetFiles throws if the
	    /// cache directory is missing; the slow reload itself is queued to the thread pool so the
	    /// caller returns at once.
	    /// </summary>
	    public void ReloadMusic()
	    {
		    // delete all cache files
		    DirectoryInfo dir = new DirectoryInfo(Path.Combine(this.InstallPath, "cache"));
		    foreach (FileInfo fi in dir.GetFiles())
		    {
			    fi.Delete();
		    }

            ThreadPool.QueueUserWorkItem( new WaitCallback( this._ReloadMusic ), null );
	    }

	    public void Exit()
	    {
            _gui.Exit();
	    }

        public void ShowSettings()
        {
            _gui.ShowSettings();
        }

	    /// <summary>
	    /// Runs on a pool thread: the busy icon and a start event go out before loading, and a
	    /// finish event plus the idle icon after, so plugins see the reload bracketed.
	    /// </summary>
	    private void _ReloadMusic(object nil)
	    {
		    _gui.SetBusy();
		    EuphonyApi.MusicEventArgs eventArgs = new EuphonyApi.MusicEventArgs(true, false);
		    BroadcastMusicEvent(eventArgs);

		    _musicLoader.LoadMusic();

		    eventArgs = new EuphonyApi.MusicEventArgs(false, true);
		    BroadcastMusicEvent(eventArgs);
		    _gui.SetIdle();
	    }

	    public void UpdateMenu()
	    {
            _gui.UpdateMenu();
	    }

    
	    /// <summary>
	    /// Full path of the running assembly file; InstallPath derives from it.
	    /// </summary>
	    public string Location 
	    {
		    get
		    {
			    return Assembly.GetExecutingAssembly().Location;
		    }
	    }

	    /// <summary>
	    /// Cuts at the last directory separator, e.g. /opt/euphony/Euphony.exe gives /opt/euphony;
	    /// the cache, icons, music.xml and config files are resolved against it.
	    /// </summary>
	    public string InstallPath 
	    {
		    get
		    {
			    string loc = this.Location;
			    return loc.Substring(0, loc.LastIndexOf(Path.DirectorySeparatorChar) );
		    }
	    }
	
	    /// <summary>
	    /// Acts only when the album has an nfo property: its text is written to a temp file in code
	    /// page 1252 and shown. The temp file can be deleted right away because ShowNfo(string)
	    /// reads the whole file before starting its window thread.
	    /// </summary>
	    public void ShowNfo(EuphonyApi.Music.IAlbum album)
	    {
		    // if album has nfo property
		    if (album.HasProperty("nfo"))
		    {
			    // write nfo-string to tempfile
			    string content = this.DefaultPropertyController.GetString(album, "nfo");
			    string tempFile = Path.GetTempFileName();
			    // false overwrites the empty file that GetTempFileName has just created.
			    using(StreamWriter sw = new StreamWriter(tempFile, false, Encoding.GetEncoding(1252)))
			    {
				    sw.Write(content);
				    sw.Flush();
				    sw.Close();

				    this.ShowNfo(tempFile);
			    }
			    File.Delete(tempFile);
		    }
	    }

	    /// <summary>
	    /// The text is read synchronously in code page 1252, matching the writer above; only the
	    /// window's message loop runs on the separate thread, so the caller is not blocked.
	    /// </summary>
	    public void ShowNfo(string filename)
	    {
		    // a plain read-only window on its own thread
		    TextBox text = new TextBox();
		    text.Multiline = true;
		    text.ReadOnly = true;
		    text.ScrollBars = ScrollBars.Both;
		    text.Dock = DockStyle.Fill;
		    text.Font = new Font(FontFamily.GenericMonospace, 9);
		    text.Text = File.ReadAllText(filename, Encoding.GetEncoding(1252));

		    Form form = new Form();
		    form.Text = "nfo";
		    form.ClientSize = new Size(640, 480);
		    form.Controls.Add(text);
		    new CustomFormThread(form).Start();
	    }

        /// <summary>
        /// Must run after CreateInstance. The working directory is set first because the remoting
        /// config files are opened by bare file name.
        /// </summary>
        internal void Initialize()
        {
            Environment.CurrentDirectory = InstallPath;

			// A second launch hands its command line to the first instance over remoting and then
			// ends its own process with exit code 0, whether or not the hand-off worked.
			Process running = GetRunningInstance();
			if (running != null)
			{
				try
				{
					string clientConfigFile = "remotingclient.config";
					RemotingConfiguration.Configure(clientConfigFile);
					Interprocess ipro = (Interprocess)RemotingServices.Connect(typeof( Interprocess ), "tcp://localhost:10010/interprocess.rem");
					try
					{
						// The running instance's Interprocess object receives the whole command
						// line, including the program path.
						ipro.HandleCommandLineArgs( Environment.CommandLine );
					}
					catch (RemotingException)
					{
						MessageBox.Show("unable to connect to euphonyprocess", "remoting error");
					}
					
				}
				catch (Exception e)
				{
					MessageBox.Show("remoting exception\n\n" + e.ToString());
				}
			
				Environment.Exit(0);
			}
		
			InitializeCore();
			InitializeRemoting();
        }

		/// <summary>
		/// Blocks on the Gui message loop until the application exits; InitializeCore must already
		/// have created the Gui.
		/// </summary>
		internal void Run()
		{
			Application.Run((Gui)_gui);
		}
        
		internal Settings.SettingsWrapper _settings = null;

		public Settings.SettingsWrapper Settings
		{
			get { return _settings; }
		}

		/// <summary>
		/// Maps the click count from the tray icon to a plugin action on a pool thread, so the GUI
		/// thread is not held up; counts other than 1, 2 or 3 do nothing.
		/// </summary>
		internal void ExecuteNClick(int n)
		{
			switch (n)
			{
				case 1:
					ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteSingleclickPlugin));
					break;
                case 2:
					ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteDoubleclickPlugin));
					break;
                case 3:
					ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteTrippleclickPlugin));
					break;
			}

		}

		/// <summary>
		/// Runs every loaded proxy whose Id equals the configured single-click id; an unmatched id
		/// runs nothing, and proxies sharing the id each run.
		/// </summary>
		internal void ExecuteSingleclickPlugin(object nil)
		{
			string id = _settings.GetSingleclickPluginId();
			foreach (PluginProxy proxy in _pluginProxies)
			{
				if (proxy.Loaded && proxy.Id == id)
				{
					proxy.Execute();
				}
			}			
		}

		/// <summary>
		/// Same matching as ExecuteSingleclickPlugin, using the double-click setting.
		/// </summary>
		internal void ExecuteDoubleclickPlugin(object nil)
		{
			string id = _settings.GetDoubleclickPluginId();
			foreach (PluginProxy proxy in _pluginProxies)
			{
				if (proxy.Loaded && proxy.Id == id)
				{
					proxy.Execute();
				}
			}			
		}

		/// <summary>
		/// Same matching as ExecuteSingleclickPlugin, using the triple-click setting.
		/// </summary>
		internal void ExecuteTrippleclickPlugin(object nil)
		{
			string id = _settings.GetTrippleclickPluginId();
			foreach (PluginProxy proxy in _pluginProxies)
			{
				if (proxy.Loaded && proxy.Id == id)
				{
					proxy.Execute();
				}
			}			
		}


		/// <summary>
		/// Applies changes in a fixed order: view filter, then player, then a music reload, which
		/// itself continues in the background. The settings broadcast follows in every case.
		/// </summary>
		internal void SettingsChanged(Settings.SettingsChangedEventArgs args)
		{
			if (args.ViewFilterChanged) UpdateViewFilter();
			if (args.PlayerTypeChanged) UpdatePlayerType();
			if (args.CategoriesChanged) ReloadMusic();
			
			EuphonyApi.SettingsEventArgs euphonyArgs =
				new EuphonyApi.SettingsEventArgs(args.PluginsChanged);
			BroadcastSettingsEvent(euphonyArgs);
		}

		/// <summary>
		/// Calls each loaded plugin's handler synchronously on the calling thread, then marks the
		/// tray menu for rebuild so it reflects plugin state on its next popup.
		/// </summary>
		internal void BroadcastMusicEvent(EuphonyApi.MusicEventArgs eventArgs)
		{
			this.Logger.Info("broadcasting music event");
			foreach (PluginProxy proxy in this.PluginProxies)
			{
				if (!proxy.Loaded) continue;

                proxy.Plugin.MusicEventHandler(eventArgs);
			}
			this._gui.UpdateMenu();
		}

		/// <summary>
		/// Only logs and flags the tray menu for rebuild.
		/// </summary>
		internal void BroadcastSettingsEvent(EuphonyApi.SettingsEventArgs eventArgs)
		{
			this.Logger.Info("broadcasting settings event");
			_gui.UpdateMenu();
		}

		/// <summary>
		/// Replaces the player with a new one built from the player type in Settings, so Settings
		/// must be loaded first.
		/// </summary>
		internal void UpdatePlayerType()
		{
			this._player = PlayerFactory.Instance.Create(Instance.Settings.Player.Type);			
		}

		internal void UpdateViewFilter()
		{
			this._viewFilter = ViewFilterFactory.Create(Instance.Settings.Core.ViewFilter);
		}

		/// <summary>
		/// Order matters: settings load before the view filter and player, which read them; the
		/// icons load before the Gui, whose constructor copies them; and the music and plugin load
		/// is queued only after the Gui exists, since it drives the busy and idle icons.
		/// </summary>
		private void InitializeCore()
		{
			InitializeDefaultPropertyController();

			_logger = LogManager.GetLogger("core");

			Logger.Info("starting up system");

			this._settings = new Settings.SettingsWrapper();
			this._pluginProxies = new PluginProxyList();			

			this._settings.Load();			
			
			this._music = new MusicImpl();
			this._musicLoader = new MusicLoader(_music);

			UpdateViewFilter();
			UpdatePlayerType();
			_commandLineHandler = new CommandLineHandler();
			
			_pluginLoader = new PluginLoader(_pluginProxies);
			_iconIdle = LoadIcon(Path.Combine(Instance.InstallPath, "icons", "euphony_idle.ico"));
			_iconBusy = LoadIcon(Path.Combine(Instance.InstallPath, "icons", "euphony_busy.ico"));
			_iconAck = LoadIcon(Path.Combine(Instance.InstallPath, "icons", "euphony_ack.ico"));


			_gui = new Gui(this._commandLineHandler);
			ThreadPool.QueueUserWorkItem(new WaitCallback(InitializeMusicAndPlugins),null);		
		}
		
		/// <summary>
		/// Registers each standard property with its type and default value, e.g. Length as int
		/// defaulting to 0.
		/// </summary>
		private void InitializeDefaultPropertyController()
		{
			this._defaultPropertyController.AddDescription(new PropertyDescription("Active", typeof(bool), true));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Length", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("NumAlbums", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("NumTracks", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("DefaultPictureName", typeof(string), string.Empty));
			this._defaultPropertyController.AddDescription(new PropertyDescription("DefaultPicture", typeof(IPicture), null));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Nfo", typeof(string), string.Empty));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Year", typeof(string), string.Empty));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Genre", typeof(string), string.Empty));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Label", typeof(string), string.Empty));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Size", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Bitrate", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("Width", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("height", typeof(int), 0));
			this._defaultPropertyController.AddDescription(new PropertyDescription("LastModified", typeof(DateTime), DateTime.MinValue));
		}

		/// <summary>
		/// Delegates to the Gui, which marshals the call onto its thread and waits for it when the
		/// caller is on another thread.
		/// </summary>
		public void RunInGuiThread(RunInGuiFunction function)
		{
			_gui.RunFunction(function);
		}

		public IContainer GetContainer()
		{
			return _gui.GetContainer();
		}

		/// <summary>
		/// The stream is closed once the Icon is built; a missing file throws out of
		/// InitializeCore.
		/// </summary>
		private Icon LoadIcon(string filename)
		{
			System.IO.FileStream fs = new System.IO.FileStream(filename, FileMode.Open);
			Icon ic = new Icon(fs);
			fs.Close();
			return ic;
		}

		/// <summary>
		/// The existence check uses the working directory, which Initialize set to InstallPath. The
		/// command line handler is published to Interprocess before configuration, so remote calls
		/// arriving once the channel opens can reach it.
		/// </summary>
		private void InitializeRemoting()
		{
			if( !File.Exists( "remotingserver.config" ) )
			{
				throw new Exception( "remotingserver.config could not be found. have a nice day." );
			}
			
			string con = Path.Combine(Instance.InstallPath, "remotingserver.config");

			Interprocess.CommandLineHandlerInstance = _commandLineHandler;
			RemotingConfiguration.Configure( con );
		}

		/// <summary>
		/// Returns the first other process found with the same process name, or null when this is
		/// the only one.
		/// </summary>
		private Process GetRunningInstance()
		{
			Process current = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName( current.ProcessName );
			// under mono every other mono program is named after the runtime: find the one running this Euphony.exe
			if( Type.GetType( "Mono.Runtime" ) != null ) processes = Array.FindAll( Process.GetProcesses(), RunsEuphony );

			//Loop through the running processes in with the same name 
			foreach( Process process in processes )
			{
				//Ignore the current process 
				if( process.Id != current.Id )
				{
					return process;
				}
			}
			return null;
		}

		/// <summary>
		/// Used only under Mono: reads the process's NUL-separated /proc command line and matches
		/// when the process name begins with mono and some argument has this assembly's file name.
		/// Any failure, such as a process that has exited or a system without /proc, counts as no
		/// match.
		/// </summary>
		private bool RunsEuphony(Process process)
		{
			try
			{
				string[] args = File.ReadAllText( "/proc/" + process.Id + "/cmdline" ).Split( '\0' );
				return process.ProcessName.StartsWith( "mono" ) && Array.Exists( args, arg => Path.GetFileName( arg ) == Path.GetFileName( Location ) );
			}
			catch( Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Runs once on a pool thread after startup. Loader errors are gathered into one warning
		/// box and loading goes on without those entities; the library is then written to music.xml
		/// in the install directory before plugins load.
		/// </summary>
		private void InitializeMusicAndPlugins(object nil)
		{
			this._gui.SetBusy();
		    Logger.Info("loading music...");
		    int started = Environment.TickCount;
		    this._musicLoader.LoadMusic();
		    if (this._musicLoader.Errors.Count > 0)
		    {
			    string errText = string.Empty;
			    foreach (string err in this._musicLoader.Errors)
			    {
				    errText += err + Environment.NewLine;
			    }
			    errText += Environment.NewLine + "these entities were ignored; please fix ASAP.";
			    MessageBox.Show(errText, "errors encountered while reading music", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		    }
            this._xmlManager.WriteXml(_music, Path.Combine(InstallPath, "music.xml"));
		    // The TickCount difference is in milliseconds and dividing by 1000.0 gives seconds,
		    // e.g. 2500 ms logs 2.5.
		    int ended = Environment.TickCount;
		    this.Logger.Info(
                "music loaded in " + ((ended - started)/1000.0) + " seconds, " +
                this.DefaultPropertyController.GetInt(this._music, PropertyName.NUM_ALBUMS) + " albums total");
		   
		    this.Logger.Info("loading plugins...");
		    started = Environment.TickCount;
		    this._pluginLoader.LoadPlugins();
		    ended = Environment.TickCount;
		    this.Logger.Info(
                "plugins loaded in " + ((ended - started)/1000.0) + " seconds, " +
                this._pluginProxies.Count + " plugins total");
		
		    Instance.Logger.Info("system inilialized");

		    this._gui.SetIdle();
		    // Attaching the context menu here is what enables tray clicks, since
		    // notifyIcon_MouseDown ignores clicks while no menu is set.
		    this._gui.EnableMenu();
			this._gui.UpdateMenu();
		}
    }
}
