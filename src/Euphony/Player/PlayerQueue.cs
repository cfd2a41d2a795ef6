/*
 * Blocking queue between callers and the player thread, guarded by a monitor on the inner Queue.
 * Enqueueing a PLAY command first drops every pending package, so playback restarts from it.
 */
using System.Threading;
using System.Collections;
using System.Windows.Forms;

using EuphonyApi.Music;
using EuphonyApi.Player;

namespace Euphony.Player
{
	public class PlayerQueue
	{
		private Queue _queue;

		public PlayerQueue()
		{
			_queue = new Queue();
		}

		public void Enqueue(PlayerCommandPackage package)
		{
			Monitor.Enter(_queue);
			if(package.Command == PlayerCommand.PLAY)
				_queue.Clear();

			_queue.Enqueue(package);
			
			Monitor.Pulse(_queue);
			Monitor.Exit(_queue);
		}

		public PlayerCommandPackage Dequeue()
		{
			Monitor.Enter(_queue);
			if(_queue.Count == 0)
				Monitor.Wait(_queue);

			PlayerCommandPackage package = (PlayerCommandPackage)_queue.Dequeue();			
			
			Monitor.Exit(_queue);
			return package;
		}
	}
}
