/*
 * Runs a form's message loop on a new foreground thread so the creating thread continues right
 * away.
 */
namespace Euphony
{
	using System.Windows.Forms;
	using System.Threading;

	public class CustomFormThread
	{
		Thread _thread = null;
		Form _form = null;

		public CustomFormThread(Form form)
		{
			_form = form;
			_thread = new Thread(new ThreadStart(this.Run));
		}

		public void Start()
		{
			_thread.Start();
		}

		private void Run()
		{
			Application.Run(_form);
		}
	}
}
