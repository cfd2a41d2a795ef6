/*
 * Settings page for the external player's executable path and player type. PageInitialize fills
 * the type list from PlayerFactory's names, selects the stored type and falls back to the first
 * entry. PageSave writes the text box and combo box text back without checking them. The browse
 * button fills the path from a file dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Euphony.Player;

namespace Euphony.Settings
{
	/// <summary>
	/// Configuration section for the Player.
	/// </summary>
	public class PPlayer : EuphonySettingsPage
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbPlayerPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.ComboBox cbPlayerTypes;
		private System.ComponentModel.IContainer components = null;

		public PPlayer()
		{
			InitializeComponent();
		}

		public override void PageInitialize()
		{
			this.tbPlayerPath.Text = this._settings.Player.Path;
			foreach(string sPlayer in PlayerFactory.Instance.Names)
			{
				this.cbPlayerTypes.Items.Add(sPlayer);
				if(this._settings.Player.Type == sPlayer)
					this.cbPlayerTypes.SelectedItem = sPlayer;
			}

			// If the stored type matches no factory name, the first type is chosen.
			if(this.cbPlayerTypes.SelectedIndex == -1)
				this.cbPlayerTypes.SelectedIndex = 0;
		}
		
		public override void PageShow()
		{
			//nothing
		}

		public override void PageHide()
		{
			//nothing
		}
		
		public override void PageSave()
		{
			this._settings.Player.Path = this.tbPlayerPath.Text;
			// The combo box is a drop-down list, so its Text is the selected factory name.
			this._settings.Player.Type = this.cbPlayerTypes.Text;
		}

		/// <summary> 
		/// Let's go and clean up the resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.tbPlayerPath = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbPlayerTypes = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 23);
			this.label2.TabIndex = 10;
			this.label2.Text = "Player Type:";
			// 
			// btnBrowse
			// 
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnBrowse.Location = new System.Drawing.Point(344, 24);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(32, 23);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowsePlayer_Click);
			// 
			// tbPlayerPath
			// 
			this.tbPlayerPath.Location = new System.Drawing.Point(0, 24);
			this.tbPlayerPath.Name = "tbPlayerPath";
			this.tbPlayerPath.Size = new System.Drawing.Size(336, 20);
			this.tbPlayerPath.TabIndex = 1;
			this.tbPlayerPath.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.TabIndex = 13;
			this.label1.Text = "Player Path:";
			// 
			// cbPlayerTypes
			// 
			this.cbPlayerTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPlayerTypes.Location = new System.Drawing.Point(0, 80);
			this.cbPlayerTypes.Name = "cbPlayerTypes";
			this.cbPlayerTypes.Size = new System.Drawing.Size(376, 21);
			this.cbPlayerTypes.TabIndex = 3;
			// 
			// PPlayer
			// 
			this.Controls.Add(this.cbPlayerTypes);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.tbPlayerPath);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "PPlayer";
			this.ResumeLayout(false);
		}

		private void btnBrowsePlayer_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.DefaultExt = "exe";
			ofd.Filter = "Executable files (*.exe)|*.exe";
			ofd.DereferenceLinks = true;

			// When a path is present, the dialog opens in that path's folder with the file name
			// filled in.
			if(tbPlayerPath.Text.Length > 0)
			{
				FileInfo fi = new FileInfo(tbPlayerPath.Text);
				ofd.InitialDirectory = fi.Directory.FullName;
				ofd.FileName = fi.Name;
				fi = null;
			}
			
			ofd.Multiselect = false;
			ofd.RestoreDirectory = true;
			ofd.ShowHelp = false;
			ofd.ShowReadOnly = false;
			ofd.Title = "Select the mp3 player you want to use";
			ofd.ValidateNames = true;

			// Any result other than Cancel stores the chosen path, lower-cased.
			if(ofd.ShowDialog() != DialogResult.Cancel)
				tbPlayerPath.Text = ofd.FileName.ToLower();
			ofd.Dispose();
		}
	}
}
