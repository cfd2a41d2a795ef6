/*
 * Keeps the program's settings in the inherited settings tables, reading them from and writing
 * them to settings.xml under the install path. Load reads the file, or keeps the defaults when the
 * file is missing. It then adds one empty row to each of the Core, Player, Categories, Plugins and
 * Menu tables that has none, so the row-0 accessors below have something to return. The plugin and
 * category helpers all read through those accessors, so they rely on Load, or on MakeCopyOf of a
 * loaded instance, having run first.
 */
using System.Data;
using System;
using System.IO;

namespace Euphony.Settings
{
	public class SettingsWrapper : Euphony.Settings.settings
	{
		/// <summary>
		/// Full path of settings.xml, fixed at construction from the core install path; Load and
		/// Save both use it.
		/// </summary>
		private string _filename;

		public SettingsWrapper()
			: base()
		{
			_filename = Path.Combine(Euphony.Core.Instance.InstallPath, "settings.xml");
		}

		public void Load()
		{
			// Only a missing file is tolerated here; any other read error propagates to the
			// caller.
			try
			{
				ReadXml( this._filename );
			}
			catch (FileNotFoundException)
			{
				Euphony.Core.Instance.Logger.Warn( "settings.xml not found, proceeding with defaults" );
			}

			// Runs on both paths, so a missing file, or one lacking some sections, still leaves
			// one row in every table the accessors index.
			AssureRowsExist();
		}

		public void Save()
		{
			// IgnoreSchema writes only the row data, without an inline schema.
			WriteXml( this._filename, XmlWriteMode.IgnoreSchema );
		}

		private void AssureRowsExist()
		{
			if (CoreRows.Count == 0) CoreRows.AddCoreRow( CoreRows.NewCoreRow() );

			if (PlayerRows.Count == 0) PlayerRows.AddPlayerRow( PlayerRows.NewPlayerRow() );

			if (CategoriesRows.Count == 0) CategoriesRows.AddCategoriesRow( CategoriesRows.NewCategoriesRow() );

			if (PluginsRows.Count == 0) PluginsRows.AddPluginsRow( PluginsRows.NewPluginsRow() );

			if (MenuRows.Count == 0) MenuRows.AddMenuRow( MenuRows.NewMenuRow() );
		}

		#region helper accessors

		/// <summary>
		/// Each accessor returns row 0 of its table and fails if the table is empty, which Load
		/// prevents by adding a row.
		/// </summary>
		public settings.CoreRow Core
		{
			get { return CoreRows[0]; }
		}

		public settings.MenuRow Menu
		{
			get { return MenuRows[0]; }
		}

		public settings.PlayerRow Player
		{
			get { return PlayerRows[0]; }
		}

		public settings.CategoriesRow Categories
		{
			get { return CategoriesRows[0]; }
		}

		public settings.PluginsRow Plugins
		{
			get { return PluginsRows[0]; }
		}

		#endregion

		#region plugin helpers

		/// <summary>
		/// A plugin counts as enabled unless its id equals, case-sensitively, the Id of some
		/// DisablePlugin row; with no such rows every plugin is enabled.
		/// </summary>
		public bool PluginEnabled( string id )
		{
			foreach (settings.DisablePluginRow row in Plugins.GetDisablePluginRows())
			{
				if (row.Id == id)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the Id of the first SingleclickPlugin row, or null when there is none; the
		/// double-click and triple-click variants below work the same way.
		/// </summary>
		public string GetSingleclickPluginId()
		{
			foreach (settings.SingleclickPluginRow row in Plugins.GetSingleclickPluginRows())
			{
				return row.Id;
			}

			return null;
		}

		public string GetDoubleclickPluginId()
		{
			foreach (settings.DoubleclickPluginRow row in Plugins.GetDoubleclickPluginRows())
			{
				return row.Id;
			}

			return null;
		}

		public string GetTrippleclickPluginId()
		{
			foreach (settings.TrippleclickPluginRow row in Plugins.GetTrippleclickPluginRows())
			{
				return row.Id;
			}

			return null;
		}

		#endregion

		#region category helpers

		/// <summary>
		/// Treats id as a zero-based index into the category rows in stored order: with 2 rows, id
		/// 1 returns the second row, while id 2 gives 3 &gt; 2 and throws "not found".
		/// </summary>
		public Euphony.Settings.settings.CategoryRow FindCategoryById( int id )
		{
			Euphony.Settings.settings.CategoryRow[] cats = Categories.GetCategoryRows();

			if ((id + 1) > cats.Length)
			{
				throw new Exception( "not found" );
			}

			return cats[id];
		}

		/// <summary>
		/// Returns the first category whose Name equals name exactly and case-sensitively,
		/// otherwise throws.
		/// </summary>
		public Euphony.Settings.settings.CategoryRow FindCategoryByName( string name )
		{
			foreach (Euphony.Settings.settings.CategoryRow cat in Categories.GetCategoryRows())
			{
				if (cat.Name == name)
				{
					return cat;
				}
			}

			throw new Exception( "not found" );
		}

		/// <summary>
		/// Returns the first category whose Location contains path, comparing case-insensitively on
		/// whole directory names; returns null if none matches.
		/// </summary>
		public Euphony.Settings.settings.CategoryRow FindCategoryByPath( string path )
		{
			foreach (Euphony.Settings.settings.CategoryRow cat in Categories.GetCategoryRows())
			{
				// Both sides end in exactly one separator, so only whole directory names match.
				// With '/' as separator, location "/music/" becomes "/music/", and path
				// "/music/rock" becomes "/music/rock/" and matches. "/musical" becomes "/musical/"
				// and does not match. A path equal to the location also matches.
				if ((path.ToLower() + Path.DirectorySeparatorChar).StartsWith( cat.Location.ToLower().TrimEnd( Path.DirectorySeparatorChar ) + Path.DirectorySeparatorChar ))
				{
					return cat;
				}
			}

			return null;
		}

		#endregion
		
		public void MakeCopyOf( SettingsWrapper settings )
		{
			// Emptying this instance first means the result holds the source's rows rather than
			// those plus the old ones.
			Clear();

			System.IO.StringReader reader = new System.IO.StringReader( settings.GetXml() );

			this.ReadXml( reader );
		}
	}
}
