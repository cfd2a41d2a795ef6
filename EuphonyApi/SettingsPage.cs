using System.Windows.Forms;

namespace EuphonyApi
{
	/// <summary>
	/// a page of the settings window
	/// </summary>
	public class SettingsPage : UserControl
	{
		public virtual void PageInitialize()
		{
		}

		public virtual void PageShow()
		{
		}

		public virtual void PageHide()
		{
		}

		public virtual void PageSave()
		{
		}
	}
}
