/*
 * Runs a plugin's Execute on a new thread, with parameters only when some were given, and turns
 * any exception from the plugin into a message box instead of ending the process.
 */
namespace Euphony
{
	using System;
	using System.Threading;
	using System.Windows.Forms;

	using EuphonyApi;

	public class ExecutePluginThread
	{
		Thread _thread = null;
		PluginProxy _proxy = null;
		EuphonyApi.PluginParams _pp = null;

		public ExecutePluginThread(PluginProxy proxy) : this(proxy, null)
		{
		}

		public ExecutePluginThread(PluginProxy proxy, EuphonyApi.PluginParams pp)
		{
			_proxy = proxy;
			_pp = pp;

			_thread = new Thread(new ThreadStart(this.Run));
		}

		public void Start()
		{
			_thread.Start();
		}

		private void Run()
		{
			try
			{
				// A null parameter object selects the parameterless overload.
				if (_pp == null)
				{
					_proxy.Plugin.Execute();
				}
				else
				{
					_proxy.Plugin.Execute(_pp);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(
					"plugin '" + _proxy.Name + "' - unhandled exception in Plugin::Execute()\n\n" + e.ToString(),
					"plugin exception");
			}
		}
	}
}
