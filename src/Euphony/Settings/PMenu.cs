/*
 * Settings page where the user picks which menu-capable plugins appear in the menu and in what
 * order. The visible list holds plugin and separator entries in menu order, and the combo box
 * holds hidden plugins. Every time the page is shown, both lists are rebuilt from the stored menu
 * rows. The buttons, the context menu and left-button dragging edit the lists and set _bChanged.
 * PageSave rewrites all stored rows from the lists, but only when _bChanged is set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Euphony.Settings
{
	/// <summary>
	/// Configuration section for the Menu.
	/// </summary>
	public class PMenu : EuphonySettingsPage
	{
		private System.Windows.Forms.ContextMenu cmMenu;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox lbMenu;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbHiddenPlugins;
		private System.Windows.Forms.MenuItem miRemove;
		private System.Windows.Forms.MenuItem miAddSep;
		private System.Windows.Forms.Label label3;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Index of the item being dragged; it is updated after each swap so it follows the
		/// pointer.
		/// </summary>
		private int _index;
		/// <summary>
		/// True only while a left-button press started on an item.
		/// </summary>
		private bool _dragging = false;

		public PMenu()
		{
			InitializeComponent();
		}

		public override void PageInitialize()
		{ 
		}

		public override void PageShow()
		{
			PopulateComponents();
		}

		public override void PageHide()
		{
		}
		
		/// <summary>
		/// Clears _bChanged first, then replaces every stored menu row and hidden row with rows
		/// built from the two lists.
		/// </summary>
		public override void PageSave()
		{
			if(!_bChanged)
				return;
			
			_bChanged = false;

			Console.WriteLine("saving menu");
						
			foreach(settings.MenuItemRow row in _settings.Menu.GetMenuItemRows())
				row.Delete();

			settings.MenuItemRow itemrow;
			
			int i = 0;
			foreach(EuphonyMenuItem mnuItem in lbMenu.Items)
			{
				itemrow = _settings.MenuItemRows.NewMenuItemRow();
				// Positions are written as 0, 1, 2… with no gaps, which is the only layout
				// PopulateComponents reads completely.
				itemrow.Position = i;
				// The type is stored as the lower-cased enum name, for example "separator".
				// PopulateComponents parses it back case-insensitively.
				itemrow.Type = mnuItem.Type.ToString().ToLower();
				if(mnuItem.Type == EuphonyMenuItemType.PLUGIN)
					itemrow.Id = mnuItem.Id;

				itemrow.MenuRow = this._settings.Menu;
				this._settings.MenuItemRows.AddMenuItemRow(itemrow);

				i++;
			}

			//save the hidden plugins too :)
			//delete all hidden
			foreach(settings.MenuItemHiddenRow row in _settings.Menu.GetMenuItemHiddenRows())
				row.Delete();

			settings.MenuItemHiddenRow hiddenRow;

			foreach(EuphonyMenuItem mnuItem in cbHiddenPlugins.Items)
			{
				hiddenRow = _settings.MenuItemHiddenRows.NewMenuItemHiddenRow();
				hiddenRow.Type = mnuItem.Type.ToString().ToLower();
				if(mnuItem.Type == EuphonyMenuItemType.PLUGIN)
					hiddenRow.Id = mnuItem.Id;

				hiddenRow.MenuRow = this._settings.Menu;
				this._settings.MenuItemHiddenRows.AddMenuItemHiddenRow(hiddenRow);
				
				i++;
			}
		}

		/// <summary>
		/// Rebuilds both lists from the settings, so unsaved edits are dropped each time the page
		/// is shown.
		/// </summary>
		private void PopulateComponents()
		{
			// BEGIN RESET FIELDS
			cbHiddenPlugins.Items.Clear();
			lbMenu.Items.Clear();

			// END RESET FIELDS
			
			//first fill hidden plugins with all available plugins
			ArrayList allPlugins = new ArrayList();
			// Plugins that do not support a menu entry are never offered.
			foreach(PluginProxy pp in Core.Instance.PluginProxies)
			{
				if(!pp.SupportsMenuEntry)
					continue;

				allPlugins.Add(new EuphonyMenuItem(EuphonyMenuItemType.PLUGIN, pp));
			}
			
			int i;
			EuphonyMenuItem mi;
			
			//now recreate the hidden plugins
			foreach(settings.MenuItemHiddenRow row in _settings.Menu.GetMenuItemHiddenRows())
			{
				for(i = 0; i < allPlugins.Count; i++)
				{
					mi = allPlugins[i] as EuphonyMenuItem;
					if(mi.Id == row.Id)
					{
						cbHiddenPlugins.Items.Add(mi);
						allPlugins.Remove(mi);
						// Steps back because Remove shifted the next element into slot i.
						i--;
					}
				}
			}

			EuphonyMenuItemType type;
			
			//fill
			int pos = 0;
			bool bFound;
			
			//for each position (repeat while items are found)
			while(true)
			{
				bFound = false;

				foreach(settings.MenuItemRow row in _settings.Menu.GetMenuItemRows())
				{
					if(row.Position != pos)
						continue;
					
					// The position counts as found even if its type fails to parse, so one bad row
					// does not end the scan.
					bFound = true;

					try
					{
						type = (EuphonyMenuItemType)Enum.Parse(typeof(EuphonyMenuItemType), row.Type, true);
						switch(type)
						{
							case EuphonyMenuItemType.PLUGIN:
								for(i = 0; i < allPlugins.Count; i++)
								{
									mi = allPlugins[i] as EuphonyMenuItem;
									if(mi.Id == row.Id)
									{
										lbMenu.Items.Add(mi);
										allPlugins.Remove(mi);
										i--;
									}
								}
								break;
								
							case EuphonyMenuItemType.SEPARATOR:
								lbMenu.Items.Add(new EuphonyMenuItem(EuphonyMenuItemType.SEPARATOR));
								break;
						}
					}
					catch(ArgumentException)
					{
						Core.Instance.Logger.Error("could not parse enum EuphonyMenuItemType");
						//simply skip them
					}
					
				}

				if(!bFound)
					break;

				pos++;
			}
			
			//important: the remaining plugins are added at the END of the menu
			foreach(object obj in allPlugins)
				lbMenu.Items.Add(obj);

			SelectFirstCbItem();
		}

		/// <summary>
		/// Selects the first hidden plugin, or blanks the combo box when it is empty.
		/// </summary>
		private void SelectFirstCbItem()
		{
			if(cbHiddenPlugins.Items.Count > 0)
				this.cbHiddenPlugins.SelectedIndex = 0;
			else
				this.cbHiddenPlugins.Text = "";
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
			this.cmMenu = new System.Windows.Forms.ContextMenu();
			this.miRemove = new System.Windows.Forms.MenuItem();
			this.miAddSep = new System.Windows.Forms.MenuItem();
			this.btnAdd = new System.Windows.Forms.Button();
			this.cbHiddenPlugins = new System.Windows.Forms.ComboBox();
			this.btnRemove = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.lbMenu = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cmMenu
			// 
			this.cmMenu.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
														this.miRemove,
														this.miAddSep});
			// 
			// miRemove
			// 
			this.miRemove.Index = 0;
			this.miRemove.Text = "Remove Item";
			this.miRemove.Click += new System.EventHandler(this.miRemove_Click);
			// 
			// miAddSep
			// 
			this.miAddSep.Index = 1;
			this.miAddSep.Text = "Add Separator";
			this.miAddSep.Click += new System.EventHandler(this.miAddSep_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAdd.Location = new System.Drawing.Point(184, 45);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(24, 21);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = ">>";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// cbHiddenPlugins
			// 
			this.cbHiddenPlugins.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbHiddenPlugins.Location = new System.Drawing.Point(8, 45);
			this.cbHiddenPlugins.Name = "cbHiddenPlugins";
			this.cbHiddenPlugins.Size = new System.Drawing.Size(168, 21);
			this.cbHiddenPlugins.TabIndex = 1;
			// 
			// btnRemove
			// 
			this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnRemove.Location = new System.Drawing.Point(304, 314);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(64, 21);
			this.btnRemove.TabIndex = 4;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 29);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 23);
			this.label1.TabIndex = 12;
			this.label1.Text = "Hidden Plugins:";
			// 
			// lbMenu
			// 
			this.lbMenu.ContextMenu = this.cmMenu;
			this.lbMenu.Location = new System.Drawing.Point(216, 16);
			this.lbMenu.Name = "lbMenu";
			this.lbMenu.Size = new System.Drawing.Size(152, 290);
			this.lbMenu.TabIndex = 3;
			this.lbMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbMenu_MouseDown);
			this.lbMenu.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lbMenu_MouseMove);
			this.lbMenu.SelectedIndexChanged += new System.EventHandler(this.lbMenu_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(216, 2);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(176, 23);
			this.label2.TabIndex = 13;
			this.label2.Text = "Visible Plugins:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(10, 321);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(208, 23);
			this.label3.TabIndex = 14;
			this.label3.Text = "(hint: use right mouse button in listbox)";
			// 
			// PMenu
			// 
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.cbHiddenPlugins);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbMenu);
			this.Controls.Add(this.label2);
			this.Name = "PMenu";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Swaps the items at i1 and i2. The worked case uses the list [A,B,C] with i1=0 and i2=2:
		/// removing A gives [B,C], and C is then found at index 1. Removing C gives [B], inserting
		/// A at 1 gives [B,A], and inserting C at 0 gives [C,B,A]. The index of second is looked up
		/// again because removing first can shift it.
		/// </summary>
		private void SwapItems(int i1, int i2)
		{
			this._bChanged = true;
			
			object first = this.lbMenu.Items[i1];
			object second = this.lbMenu.Items[i2];

			this.lbMenu.Items.Remove(first);
			int index = this.lbMenu.Items.IndexOf(second);
			this.lbMenu.Items.Remove(second);
			
			this.lbMenu.Items.Insert(index, first);
			this.lbMenu.Items.Insert(i1, second);

			// Keeps the moved item selected at its new place.
			this.lbMenu.SelectedIndex = i2;
		}

		private void lbMenu_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//left mouse BUTTON
			if(e.Button == MouseButtons.Left)
			{
				int i = this.lbMenu.IndexFromPoint(e.X, e.Y);
				// A press on empty space turns dragging off, so MouseMove ignores it.
				if(i != ListBox.NoMatches)
				{
					this._index = i;
					this._dragging = true;
				}
				else
					this._dragging = false;

			}
			//right mouse button -> context menu
			else if(e.Button == MouseButtons.Right)
			{
				ListBox lb = sender as ListBox;
				int hitIndex = lb.IndexFromPoint(e.X, e.Y);
				
				if(hitIndex != ListBox.NoMatches)
				{
					//check if the item is in the selection list. if yes, don't change the selection
					foreach(object obj in lb.SelectedItems)
						if(lb.Items[hitIndex] == obj)
							return;
					
					//item not selected, so change selection
					lb.SelectedItem = null;
					lb.SelectedIndex = hitIndex;
				}
			}
		}

		private void lbMenu_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//if left mouse is down && dragging has been started
			if((e.Button & MouseButtons.Left) == MouseButtons.Left &&
				this._dragging)
			{
				int i = this.lbMenu.IndexFromPoint(e.X, e.Y);
				
				//if the position has changed
				if(this._index != i && i != ListBox.NoMatches)
				{
					SwapItems(this._index, i);

					//set new index position
					this._index = i;
				}
			}
		}

		private void miAddSep_Click(object sender, System.EventArgs e)
		{
			this._bChanged = true;
			
			int selItem = this.lbMenu.SelectedIndex;
			EuphonyMenuItem emnu = new EuphonyMenuItem(EuphonyMenuItemType.SEPARATOR);
			
			//there is no item selected, add to the end
			if(selItem == -1)
			{
				this.lbMenu.Items.Add(emnu);
				return;
			}
				//insert the item after it
			else
			{
				this.lbMenu.Items.Insert(selItem+1, emnu);
				return;
			}
		}

		private void miRemove_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedItem();
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedItem();
		}

		/// <summary>
		/// Plugins go back to the hidden combo box, while separators are simply discarded.
		/// _bChanged is set even when nothing is selected.
		/// </summary>
		private void RemoveSelectedItem()
		{
			this._bChanged = true;
			
			EuphonyMenuItem emnu = this.lbMenu.SelectedItem as EuphonyMenuItem;
			if(emnu != null)
			{
				if(emnu.Type == EuphonyMenuItemType.PLUGIN)
					this.cbHiddenPlugins.Items.Add(emnu);
				
				this.lbMenu.Items.Remove(emnu);
			}

			SelectFirstCbItem();
		}

		/// <summary>
		/// Only ever enables the remove controls; nothing here disables them.
		/// </summary>
		private void lbMenu_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EuphonyMenuItem emnu = this.lbMenu.SelectedItem as EuphonyMenuItem;
			if(emnu != null)
			{
				this.miRemove.Enabled = true;
				this.btnRemove.Enabled = true;
			}
		}

		/// <summary>
		/// Moves the chosen hidden plugin to the end of the visible menu.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			this._bChanged = true;
			
			EuphonyMenuItem emnu = this.cbHiddenPlugins.SelectedItem as EuphonyMenuItem;
			if(emnu != null)
			{
				this.cbHiddenPlugins.Items.Remove(emnu);
				this.lbMenu.Items.Add(emnu);
			}

			SelectFirstCbItem();
		}


	}
}
