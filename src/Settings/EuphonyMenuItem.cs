using System.Windows.Forms;

namespace Euphony.Settings
{
	public enum EuphonyMenuItemType
	{
		SEPARATOR,
		PLUGIN
	}
}

namespace Euphony.Settings
{
	/// <summary>
	/// an entry of the menu page's lists: a plugin or a separator
	/// </summary>
	public class EuphonyMenuItem
	{
		private EuphonyMenuItemType _type;
		private PluginProxy _proxy;

		public EuphonyMenuItem(EuphonyMenuItemType type, PluginProxy proxy)
		{
			_type = type;
			_proxy = proxy;
		}

		/// <summary>
		/// Separators use this constructor, so Id is null and ToString shows dashes.
		/// </summary>
		public EuphonyMenuItem(EuphonyMenuItemType type) : this(type, null)
		{
		}

		public EuphonyMenuItemType Type
		{
			get { return _type; }
		}

		public string Id
		{
			get { return _proxy == null ? null : _proxy.Id; }
		}

		// the text the list boxes show
		public override string ToString()
		{
			// Reading Name needs the proxy's info to be loaded.
			return _proxy == null ? "----------" : _proxy.Name;
		}
	}
}
