/*
 * Pair of a player command and the resource path it applies to, passed through PlayerQueue to the
 * player thread.
 */
using EuphonyApi.Music;
using EuphonyApi.Player;

namespace Euphony.Player
{
	public class PlayerCommandPackage
	{
		private	PlayerCommand	_command;
		private string			_resource;


		public PlayerCommand Command
		{
			get { return _command; }
		}

		public string Resource
		{
			get { return _resource; }
		}

		public PlayerCommandPackage(PlayerCommand command, string resource)
		{
			_command = command;
			_resource = resource;
		}
	}
}
