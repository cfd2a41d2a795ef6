/*
 * builds a working copy of the core's settings, hands it to its own pages and shows one page at a
 * time in the panel as the list selection changes. The Player and Menu pages come first, then the
 * page of each loaded plugin that has one, so a list index always points at the page at the same
 * index in _pages. OK has every page save into the copy, works out what changed against the core's
 * settings, saves, copies back into the core's settings object and tells the core; Cancel closes
 * with no save and no copy back.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using EuphonyApi;

namespace Euphony.Settings
{
	/// <summary>
	/// the settings window: edits a copy of the core's settings, page by page
	/// </summary>
	public class SettingsGui : Form
	{
		private System.Windows.Forms.ListBox lbPages;
		private System.Windows.Forms.Panel pnlPage;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// the pages edit this copy, not Core.Instance.Settings, so closing without OK leaves the
		/// core's settings object untouched.
		/// </summary>
		private SettingsWrapper _settings = new SettingsWrapper();
		/// <summary>
		/// kept in the same order as lbPages.Items, which lbPages_SelectedIndexChanged relies on.
		/// </summary>
		private ArrayList _pages = new ArrayList();
		private SettingsPage _current = null;

		public SettingsGui()
		{
			InitializeComponent();

			// taken before any page is added, because AddPage calls PageInitialize on each page
			// right away.
			_settings.MakeCopyOf(Core.Instance.Settings);

			AddPage("Player", new PPlayer());
			AddPage("Menu", new PMenu());
			foreach (PluginProxy proxy in Core.Instance.PluginProxies)
			{
				if (proxy.Loaded && proxy.GetSettingsPage() != null) AddPage(proxy.Name, proxy.GetSettingsPage());
			}

			// setting the index raises SelectedIndexChanged, which shows the first page; index 0
			// always exists because the Player page is always added.
			lbPages.SelectedIndex = 0;
		}

		private void AddPage(string name, SettingsPage page)
		{
			// only EuphonySettingsPage pages receive the shared working copy; plugin pages do not.
			if (page is EuphonySettingsPage) ((EuphonySettingsPage)page)._settings = _settings;

			// every page sits in the same panel, filling it, and stays hidden until selected.
			page.Visible = false;
			page.Dock = DockStyle.Fill;
			pnlPage.Controls.Add(page);
			page.PageInitialize();

			_pages.Add(page);
			lbPages.Items.Add(name);
		}

		private void lbPages_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_current != null)
			{
				_current.PageHide();
				_current.Visible = false;
			}

			_current = (SettingsPage)_pages[lbPages.SelectedIndex];
			_current.Visible = true;
			_current.PageShow();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// every page saves, shown or not, so the comparisons below see all edits.
			foreach (SettingsPage page in _pages)
			{
				page.PageSave();
			}

			SettingsWrapper old = Core.Instance.Settings;
			// each flag is true when that part differs between the core's current settings and the
			// edited copy; categories and plugins are compared through the text built by the two
			// Describe methods.
			SettingsChangedEventArgs args = new SettingsChangedEventArgs(
				old.Core.ViewFilter != _settings.Core.ViewFilter,
				old.Player.Type != _settings.Player.Type,
				DescribeCategories(old) != DescribeCategories(_settings),
				DescribePlugins(old) != DescribePlugins(_settings));

			// old is the core's own settings object, so MakeCopyOf updates it in place before the
			// core is told what changed.
			_settings.Save();
			old.MakeCopyOf(_settings);
			Core.Instance.SettingsChanged(args);

			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			// the plugins' pages outlive this window
			pnlPage.Controls.Clear();
			// the panel is cleared first, so the pages are no longer child controls and closing
			// the form does not dispose them; only the built-in pages are disposed here.
			foreach (SettingsPage page in _pages)
			{
				if (page is EuphonySettingsPage) page.Dispose();
			}
			base.OnClosed(e);
		}

		private static string DescribeCategories(SettingsWrapper wrapper)
		{
			string text = string.Empty;
			foreach (settings.CategoryRow row in wrapper.Categories.GetCategoryRows())
			{
				// e.g. one row Jazz, /music, Artist gives "Jazz|/music|Artist;"; the same rows in
				// another order compare as different.
				text += row.Name + "|" + row.Location + "|" + row.GroupClassifier + ";";
			}
			return text;
		}

		private static string DescribePlugins(SettingsWrapper wrapper)
		{
			// e.g. click ids A, B and C with one disabled plugin D give "A|B|C|D".
			string text = wrapper.GetSingleclickPluginId() + "|" + wrapper.GetDoubleclickPluginId() + "|" + wrapper.GetTrippleclickPluginId();
			foreach (settings.DisablePluginRow row in wrapper.Plugins.GetDisablePluginRows())
			{
				text += "|" + row.Id;
			}
			return text;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lbPages = new System.Windows.Forms.ListBox();
			this.pnlPage = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbPages
			// 
			this.lbPages.Location = new System.Drawing.Point(8, 8);
			this.lbPages.Name = "lbPages";
			this.lbPages.Size = new System.Drawing.Size(120, 355);
			this.lbPages.TabIndex = 0;
			this.lbPages.SelectedIndexChanged += new System.EventHandler(this.lbPages_SelectedIndexChanged);
			// 
			// pnlPage
			// 
			this.pnlPage.Location = new System.Drawing.Point(136, 8);
			this.pnlPage.Name = "pnlPage";
			this.pnlPage.Size = new System.Drawing.Size(400, 355);
			this.pnlPage.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Location = new System.Drawing.Point(376, 372);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(461, 372);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// SettingsGui
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(544, 403);
			this.Controls.Add(this.lbPages);
			this.Controls.Add(this.pnlPage);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsGui";
			this.Text = "euphony settings";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
