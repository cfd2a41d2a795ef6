/*
 * Base for external players that turns commands on entities into file paths and queues them. A
 * background thread started in the constructor takes each package off the queue and passes it to
 * the subclass Execute. PLAY_APPEND_CURRENT becomes ENQUEUE when only Control is held, and PLAY
 * otherwise. When several items are sent, only the first keeps PLAY and the rest become ENQUEUE,
 * so one play replaces the queue and the others follow it.
 */
using System.Threading;
using System.Windows.Forms;
using System.Collections;

using EuphonyApi.Music;
using EuphonyApi.Player;

namespace Euphony.Player
{
	public abstract class PlayerBase : IPlayer
	{
		private Thread			_thread;
		private PlayerQueue		_queue;

		public PlayerBase()
		{
			_queue	= new PlayerQueue();
			_thread = new Thread(new ThreadStart(Run));
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Execute(PlayerCommand command, IEntity entity)
		{
			if(command == PlayerCommand.PLAY_APPEND_CURRENT)
				command = GetPreferredCommand();
			
			// Resource paths are read while the music read lock is held.
			using(Core.Instance.Music.Lock())
			{
				_Execute(command, entity);
			}
		}

		public void Execute(PlayerCommand command, System.Collections.IEnumerable entities)
		{
			if(command == PlayerCommand.PLAY_APPEND_CURRENT)
				command = GetPreferredCommand();

			int i = 0;
			foreach(IEntity entity in entities)
			{
				if((i > 0) && (command == PlayerCommand.PLAY))
					_Execute(PlayerCommand.ENQUEUE, entity);
				else
					_Execute(command, entity);

				i++;
			}
		}

		private void _Execute(PlayerCommand command, IEntity entity)
		{
			ArrayList resources = GetResources(entity);
			for(int i = 0; i < resources.Count; i++)
			{
				string resource = (string)resources[i];
										
				// play only the first from a list, enqueue the rest
				_queue.Enqueue(new PlayerCommandPackage(
					(i > 0) && (resources.Count > 1) && (command == PlayerCommand.PLAY) ? 
					PlayerCommand.ENQUEUE : 
					command, 
					resource)
					);
			}
		}

		protected virtual ArrayList GetResources(IEntity entity)
		{
			switch(entity.EntityType)
			{
				case EntityType.ALBUM:
					return GetAlbumResource((IAlbum)entity);
				
				case EntityType.CD:
					return GetCDResource((ICD)entity);
				
				case EntityType.TRACK:
					return GetTrackResource((ITrack)entity);
			}

			// Entity types other than album, CD and track give null.
			return null;
		}

		private ArrayList GetAlbumResource(IAlbum album)
		{
			ArrayList resources = new ArrayList();
			resources.Add(album.Resource.FullName);
			return resources;
		}

		private ArrayList GetCDResource(ICD cd)
		{
			ArrayList resources = new ArrayList();
			resources.Add(cd.Resource.FullName);
			return resources;
		}

		private ArrayList GetTrackResource(ITrack track)
		{
			ArrayList resources = new ArrayList();
			resources.Add(track.Resource.FullName);
			return resources;
		}

		private PlayerCommand GetPreferredCommand()
		{
			Keys modifiers = Control.ModifierKeys;

			// ModifierKeys is read at call time; Control combined with another modifier does not
			// match.
			if(modifiers == Keys.Control)
				return PlayerCommand.ENQUEUE;
			else
				return PlayerCommand.PLAY;
		}

		private void Run()
		{
			// Dequeue blocks while the queue is empty, so this loop waits instead of spinning.
			while(true)
			{
				Execute(_queue.Dequeue());
			}
		}

		protected abstract void Execute(PlayerCommandPackage package);
		
		public abstract string GetName();
	}
}
