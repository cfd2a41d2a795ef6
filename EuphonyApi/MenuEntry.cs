/*
 * A plugin's tray-menu contribution, a tree of items that each carry text, a click handler,
 * enabled and checked states and sub-items.
 */
using System;

namespace EuphonyApi
{
	/// <summary>
	/// the items a plugin puts in the tray menu
	/// </summary>
	public class MenuEntry
	{
		private MenuEntryItem[] _items;

		/// <summary>
		/// The array is stored as passed; calling with no arguments gives an empty array.
		/// </summary>
		public MenuEntry(params MenuEntryItem[] items)
		{
			_items = items;
		}

		public MenuEntryItem[] Items
		{
			get { return _items; }
		}
	}

	public class MenuEntryItem
	{
		private string _text;
		private EventHandler _click;
		/// <summary>
		/// A new item starts enabled and unchecked, with an empty sub-item array rather than null,
		/// so callers can walk Items without a null check.
		/// </summary>
		private bool _enabled = true;
		private bool _checked = false;
		private MenuEntryItem[] _items = new MenuEntryItem[0];

		public MenuEntryItem(string text, EventHandler click)
		{
			_text = text;
			_click = click;
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public EventHandler Click
		{
			get { return _click; }
			set { _click = value; }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public bool Checked
		{
			get { return _checked; }
			set { _checked = value; }
		}

		// sub-items
		public MenuEntryItem[] Items
		{
			get { return _items; }
			set { _items = value; }
		}
	}
}
