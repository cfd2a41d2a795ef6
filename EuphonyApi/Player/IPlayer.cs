/*
 * Lets a plugin ask the active player to play, enqueue or append one entity or a sequence of
 * entities, and report its name.
 */
using System.Collections;

using EuphonyApi.Music;

namespace EuphonyApi.Player
{
	public enum PlayerCommand
	{
		PLAY,
		ENQUEUE,
		PLAY_APPEND_CURRENT
	}

	public interface IPlayer
	{
		void Execute(PlayerCommand command, IEntity entity);
		void Execute(PlayerCommand command, IEnumerable entities);
		string GetName();
	}
}
