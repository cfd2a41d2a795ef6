using System.Windows.Forms;

namespace Euphony
{
	/// <summary>
	/// a menu item that runs its plugin
	/// </summary>
	public class PluginMenuItem : MenuItem
	{
		private PluginProxy _proxy;

		public PluginMenuItem(PluginProxy proxy) : base(proxy.Name)
		{
			_proxy = proxy;
		}

		public void Execute()
		{
			_proxy.Execute();
		}
	}
}
