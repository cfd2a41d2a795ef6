/*
 * Runs the hidden main window that owns the tray icon, its context menu and the click timer. The
 * form never shows: it has zero opacity, no taskbar entry, and hides itself whenever it becomes
 * visible, so it exists to host the message loop. Calls from other threads are marshalled onto
 * this thread with Invoke. Menu rebuilds are deferred: UpdateMenu only sets a flag and the menu is
 * rebuilt when it next pops up. Left clicks on the tray icon are counted and passed to
 * Core.ExecuteNClick once they stop arriving.
 */
namespace Euphony
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;
	using System.Threading;

	using EuphonyApi;
    using Euphony.Settings;
    using static Euphony.Settings.settings;

	public class Gui : System.Windows.Forms.Form, IGui
	{
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ContextMenu contextMenu;

		Icon _iconIdle = null;
		Icon _iconBusy = null;
		Icon _iconAck = null;
		
		private System.Windows.Forms.Timer timerClick;

		CommandLineHandler _commandLineHandler = null;

		/// <summary>
		/// Core's logger and icons must exist before this runs; the icons are copied at 16x16 for
		/// the tray, and the tray starts busy until loading sets it idle.
		/// </summary>
		public Gui(CommandLineHandler commandLineHandler)
		{
			this._commandLineHandler = commandLineHandler;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Core.Instance.Logger.Debug("ThreadID: {0}", AppDomain.GetCurrentThreadId());

			_iconIdle = new Icon(Core.Instance.IconIdle, 16, 16);
			_iconBusy = new Icon(Core.Instance.IconBusy, 16, 16);
			_iconAck = new Icon(Core.Instance.IconAck, 16, 16);
			SetBusy();
		}

		/// <summary>
		/// Invoke blocks the caller until the function has run on the GUI thread; on the GUI thread
		/// the function runs directly.
		/// </summary>
		public void RunFunction(EuphonyApi.RunInGuiFunction function)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EuphonyApi.RunInGuiFunction(function.Invoke));
			}
			else
			{
				Core.Instance.Logger.Info("Gui::RunFunction - Invole not required, already running in GUI thread");
				function.Invoke();
			}
		}

		public System.ComponentModel.IContainer GetContainer()
		{
			return this.components;
		}

		public void Pressed(object sender, EventArgs e)
		{
			
		}
		

		/// <summary>
		/// Until this runs the tray icon has no menu and clicks on it are ignored.
		/// </summary>
		public void EnableMenu()
		{
			this.notifyIcon.ContextMenu = this.contextMenu;
		}
		
		Settings.SettingsGui _settingsGui = null;
		/// <summary>
		/// Set by UpdateMenu from any thread and cleared on the GUI thread in contextMenu_Popup, so
		/// several updates between popups cause one rebuild.
		/// </summary>
		bool _needUpdateMenu = false;

		public void UpdateMenu()
		{
			this._needUpdateMenu = true;
		}

		private void contextMenu_Popup(object sender, EventArgs e)
		{
			if (_needUpdateMenu)
			{
				_needUpdateMenu = false;
				_UpdateMenu();
			}
		}
		
		/// <summary>
		/// Builds the menu in three passes over the loaded plugins that offer a menu entry: first
		/// those placed by the menu settings, then hidden plugins are dropped, then the rest are
		/// appended in plugin list order. Hidden rows affect only plugins not already placed.
		/// </summary>
		private void _UpdateMenu()
		{
			Core.Instance.Logger.Debug("updating euphony menu");
			contextMenu.MenuItems.Clear();

            ArrayList rawList = new ArrayList();

			foreach (PluginProxy proxy in Core.Instance.PluginProxies)
			{
                    // if proxy is not loaded or offers no menu entry
                    if (!proxy.Loaded || !proxy.SupportsMenuEntry) continue;

	                rawList.Add(proxy);
			}


            bool iters = true; // will be set to false when all elements in settings has been traversed
            bool usedSep = false;
            // The position index counts up from 0 and every settings row is rescanned for each
            // value; the loop stops at the first index no row has, so plugins in rows after a gap
            // fall through to the later passes.
            for (int index = 0; iters == true; index++)
            {
                iters = false;
                foreach (Euphony.Settings.settings.MenuItemRow row in Core.Instance.Settings.Menu.GetMenuItemRows())
                {
                    if (row.Position != index) continue;

                    iters = true;

                    try
                    {
                        // Type is parsed case-insensitively; an unknown type throws
                        // ArgumentException, which is logged and the row skipped.
                        switch ((EuphonyMenuItemType)Enum.Parse(typeof(EuphonyMenuItemType), row.Type, true))
                        {
                            case EuphonyMenuItemType.PLUGIN:
                                // search for plugin with correct id
                                for (int i = 0; i < rawList.Count; i++)
                                {
                                    PluginProxy p = rawList[i] as PluginProxy;
                                    if (p.Id == row.Id)
                                    {
                                        // A placed plugin resets the separator flag and is removed
                                        // from rawList so the later passes skip it.
                                        usedSep = false;
                                        // fetch meny entry and add to main menu
                                        foreach (MenuEntryItem menuitem in p.GetMenuEntry().Items)
                                        {
                                            this.contextMenu.MenuItems.Add(CreateMenuItem(p, menuitem));
                                        }
                                        rawList.RemoveAt(i);
                                        // i is stepped back after RemoveAt so the element that
                                        // slid into slot i is still checked.
                                        i--;
                                    }
                                }
                                break;
                            case EuphonyMenuItemType.SEPARATOR:
                                // Consecutive separator rows collapse into one: e.g. positions 0
                                // plugin A, 1 separator, 2 separator, 3 plugin B give A's items,
                                // one line, then B's items.
                                if (usedSep == false)
                                {
                                    usedSep = true;
                                    this.contextMenu.MenuItems.Add(new MenuItem("-"));
                                }
                                break;
                        }
                    }
                    catch (ArgumentException)
                    {
                        Core.Instance.Logger.Error("could not parse enum EuphonyMenuItemType");
                    }
                }
            }

			// traverse through settings to see which entries should be hidden
			foreach (MenuItemHiddenRow row in Core.Instance.Settings.Menu.GetMenuItemHiddenRows())
			{
				for (int i = 0; i < rawList.Count; i++)
				{
					PluginProxy p = rawList[i] as PluginProxy;
					if (p.Id == row.Id)
					{
						rawList.Remove(p);
						i--;
					}
				}
			}


            // alltså raaden inan är kvar, dom har ej specificerats härovan :)
			foreach (PluginProxy proxy in rawList)
			{
				EuphonyApi.MenuEntry entry = proxy.GetMenuEntry();

				if (entry.Items.Length > 0)
				{
					foreach (MenuEntryItem menuitem in entry.Items)
					{
						this.contextMenu.MenuItems.Add(CreateMenuItem(proxy, menuitem));
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the item tree recursively, wiring the same click handler at every level and
		/// passing each caption through the current view filter.
		/// </summary>
		private ContextMenuItem CreateMenuItem(PluginProxy proxy, MenuEntryItem item)
		{
			ContextMenuItem ret = new ContextMenuItem(item, proxy);
			
			ret.Click += new EventHandler(ContextMenuItem_Click);
            ret.Enabled = item.Enabled;
            ret.Checked = item.Checked;
			ret.Text = Core.Instance.ViewFilter.Filter(ret.Text);

			foreach (MenuEntryItem menuitem in item.Items)
			{
				ret.MenuItems.Add(this.CreateMenuItem(proxy, menuitem));
			}

			return ret;
		}
		
		/// <summary>
		/// The click work runs on its own thread so a slow plugin does not freeze the menu and
		/// tray.
		/// </summary>
		public void ContextMenuItem_Click(object sender, EventArgs e)
		{
			ContextMenuItem menuItem = (ContextMenuItem)sender;
            ContextMenuItemThread thread = new ContextMenuItemThread(menuItem, e);
            thread.Start();
		}
		
		/// <summary>
		/// From another thread the call re-enters itself through Invoke and returns, so the icon
		/// and tooltip are only set on the GUI thread.
		/// </summary>
		public void SetBusy()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EuphonyApi.RunInGuiFunction(SetBusy));
				return;
			}

			notifyIcon.Icon = this._iconBusy;
			notifyIcon.Text = "euphony " + Core.Instance.Version + " (busy)";
		}

		/// <summary>
		/// Same marshalling as SetBusy; the tooltip drops the busy suffix.
		/// </summary>
		public void SetIdle()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EuphonyApi.RunInGuiFunction(SetIdle));
				return;
			}

			notifyIcon.Icon = _iconIdle;
			notifyIcon.Text = "euphony " + Core.Instance.Version;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(components);
            this.contextMenu = new ContextMenu();
            this.timerClick = new System.Windows.Forms.Timer(components);

            
            // notifyIcon
            this.notifyIcon.Text = "";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDown += new MouseEventHandler(notifyIcon_MouseDown);
            this.contextMenu.Popup += new EventHandler(contextMenu_Popup);

            this.timerClick.Interval = 250;
            this.timerClick.Tick += new EventHandler(timerClick_Tick);


            // Gui
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Red;
            this.ClientSize = new System.Drawing.Size(322, 208);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Gui";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Euphony(hidden)";
            this.VisibleChanged += new EventHandler(EuphonyGui_VisibleChanged);
		}
		#endregion
		
		

		/// <summary>
		/// Unloads every loaded plugin on the GUI thread and hides the tray icon before ending the
		/// process, so no stale icon stays in the tray.
		/// </summary>
		public void Exit()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EuphonyApi.RunInGuiFunction(Exit));
			}
			else
			{
				
				foreach (PluginProxy proxy in Core.Instance.PluginProxies)
				{
					if (proxy.Loaded) proxy.UnLoad();
				}

				this.notifyIcon.Visible = false;
				Core.Instance.Logger.Info("shutting down");
				Environment.Exit(0);
			}
		}

        /// <summary>
        /// Keeps one settings window at a time: a later call restores and focuses the open one.
        /// </summary>
        public void ShowSettings()
        {
			if (this.InvokeRequired)
			{
				this.Invoke(new EuphonyApi.RunInGuiFunction(ShowSettings));
				return;
			}
				
			if (_settingsGui != null)
			{
				this._settingsGui.WindowState = FormWindowState.Normal;
				this._settingsGui.Focus();
				return;
			}

            this._settingsGui = new Euphony.Settings.SettingsGui();
            this._settingsGui.StartPosition = FormStartPosition.CenterScreen;
            this._settingsGui.Closed += new EventHandler(FormClosed);
            this._settingsGui.Show();
        }

        public void PluginMenuItemClick(object sender, EventArgs e)
        {
            PluginMenuItem item = sender as PluginMenuItem;
            item.Execute();
        }

        /// <summary>
        /// Clearing the field lets the next ShowSettings build a fresh window.
        /// </summary>
        private void FormClosed(object sender, EventArgs e)
        {
            this._settingsGui.Dispose();
            this._settingsGui = null;
        }

        /// <summary>
        /// Only left clicks count. A click within 500 ms of the previous one adds to the count, and
        /// the timer restarts so it fires 250 ms after the last click; e.g. clicks at 0 and 200 ms
        /// fire at 450 ms with a count of 2.
        /// </summary>
        private void notifyIcon_MouseDown(object sender, MouseEventArgs e)
        {
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				if (this.notifyIcon.ContextMenu == null) return;
				int now = Environment.TickCount;
				if ((now - _timeLast) > 500)
				{
					_nClicks = 1;
				}
				else
				{
					_nClicks++;
				}

				timerClick.Stop();
				timerClick.Start();
				_timeLast = now;


			}
        }

		private int _nClicks = 0;

		/// <summary>
		/// Stopping the timer makes it fire once per burst, and the count is reset for the next
		/// burst.
		/// </summary>
		private void timerClick_Tick(object sender, EventArgs e)
		{
			timerClick.Stop();
			Core.Instance.ExecuteNClick(_nClicks);
			Console.WriteLine("EXECUTING CLICK FOR " + _nClicks + " CLICKS!");		
			_nClicks = 0;
		}

		private int _timeLast = 0;

		/// <summary>
		/// Blocks its thread for 250 ms while the acknowledgement icon shows, then returns to the
		/// idle icon.
		/// </summary>
		private void ShowAckIcon(object nil)
		{
			this.notifyIcon.Icon = _iconAck;
			System.Threading.Thread.Sleep(250);
			this.notifyIcon.Icon = _iconIdle;
		}

		/// <summary>
		/// Hiding on every visibility change keeps the form unseen although Application.Run shows
		/// it.
		/// </summary>
		private void EuphonyGui_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible)
			{
				this.Hide();
			}
		}
	}
}
