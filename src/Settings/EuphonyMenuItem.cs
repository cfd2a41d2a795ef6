using System.Windows.Forms;

namespace Euphony.Settings
{
	public enum EuphonyMenuItemType
	{
		SEPARATOR,
		PLUGIN
	}
}
