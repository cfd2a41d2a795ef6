/*
 * Player that starts the configured program with the quoted resource path as its only argument.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Euphony.Player.Players
{
	/// <summary>
	/// mmm... right. Windows.
	/// </summary>
	public class PWindowsMediaPlayer : PlayerBase
	{
		public override string GetName()
		{
			return "Wmp";
		}


		protected override void Execute(PlayerCommandPackage package)
		{
			// invoke player process
			Process invoked = new Process();
			invoked.StartInfo.FileName		= new FileInfo(Core.Instance.Settings.Player.Path).FullName;
			// The command is not passed on, so ENQUEUE and PLAY start the program the same way.
			invoked.StartInfo.Arguments		= @"""" + package.Resource + @"""";
			invoked.Start();
			invoked.Dispose();
		}
	}
}
