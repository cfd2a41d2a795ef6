using System;
using System.Diagnostics;
using System.IO;

using EuphonyApi.Music;
using EuphonyApi.Player;

namespace Euphony.Player.Players
{
	/// <summary>
	/// Drives the external player by command line: the quoted path, prefixed with /ADD to enqueue.
	/// </summary>
	public abstract class SlashAddPlayerBase : PlayerBase
	{
		protected override void Execute(PlayerCommandPackage package)
		{
			string add = "";
			switch(package.Command)
			{
				case PlayerCommand.ENQUEUE:
					add = "/ADD ";
					break;
			}

			add += @"""" + package.Resource + @"""";

			FileInfo player		= new FileInfo(Core.Instance.Settings.Player.Path);
			// Strips the extension, e.g. "x.exe" gives "x", because process names are given
			// without it.
			string nameShort	= player.Name.Substring(0, player.Name.Length - (player.Extension.Length));
			bool isRunning		= false;
			foreach(Process p in Process.GetProcessesByName(nameShort)) 
			{
				if(nameShort == p.ProcessName)
					isRunning = true;
				p.Dispose();
			}

			// invoke player process
			Process invoked = new Process();
			invoked.StartInfo.FileName		= player.FullName;
			invoked.StartInfo.Arguments		= add;
			invoked.Start();
		
			try
			{
				// wait for player to come up, so the next command would not start another instance
				// this is no guarantee though. kinda hacky...
				if(!isRunning)
					invoked.WaitForExit(1000);
			}
			catch(Exception)
			{
			}
			invoked.Dispose();
		}
	}
}
