/*
 * Registry of players keyed by GetName. The lazily created singleton registers three built-in
 * players, each starting its own background thread. Create returns the registered instance itself
 * and throws for unknown names.
 */
using System;
using System.Collections;

using EuphonyApi.Player;

using Euphony.Player.Players;

namespace Euphony.Player
{
	public class PlayerFactory
	{
		private Hashtable _players = new Hashtable();

		private static PlayerFactory _instance;

		public void Add(IPlayer player)
		{
			// Adding a player whose name already exists replaces it.
			_players[player.GetName()] = player;
		}

		public ICollection Names
		{
			get { return _players.Keys; }
		}

		public static PlayerFactory Instance
		{
			get	
			{ 
				if(_instance == null)
				{
					_instance = new PlayerFactory();
					_instance.Add(new PFoobar());
					_instance.Add(new PWinamp());
					_instance.Add(new PWindowsMediaPlayer());
				}
				return _instance; 
			}
		}

		public IPlayer Create(string name)
		{
			IPlayer player = (IPlayer)_players[name];
			if(player == null)
				throw new ApplicationException("player not found");
			
			return player;
		}
	}
}
