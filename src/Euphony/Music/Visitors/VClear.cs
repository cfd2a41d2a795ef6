/*
 * Visitor that empties albums and CDs after a walk. During the walk it records each album and CD
 * under the current nesting level. Stop then clears them from the deepest recorded level up,
 * removing child lists and properties. Tracks and pictures are not recorded.
 */
using System;
using System.Collections;

using EuphonyApi.Music;

using Euphony.Music;

namespace Euphony.Music.Visitors
{
	public class VClear : IEntityVisitor
	{
		private Hashtable _levelStorage		= new Hashtable();
		private int		  _level;
		private int		  _levelMax;

		public void Visit(IAlbum album)
		{
			Visit((IEntity)album);
		}

		public void Visit(ICD cd)
		{
			Visit((IEntity)cd);
		}

		public void Visit(ITrack track)
		{
		}

		public void Visit(IPicture picture)
		{
		}

		private void Visit(IEntity entity)
		{
			ArrayList storage = (ArrayList)_levelStorage[_level];
			if(storage == null)
			{
				storage = new ArrayList();
				_levelStorage[_level] = storage;
			}
			storage.Add(entity);
		}

		public void Start()
		{
			_level = 0;
			_levelMax = 0;
		}

		public void LevelIncrease()
		{
			_level++;
			_levelMax = Math.Max(_level, _levelMax);
		}

		public void LevelDecrease()
		{
			_level--;
		}

		public void Stop()
		{
			// Runs from _levelMax down to 0, so entities recorded at deeper levels are cleared
			// before those above them.
			for(int level=_levelMax; level >= 0; level--)
			{
				ArrayList storage = (ArrayList)_levelStorage[level];
				if(storage != null)
				{
					foreach(IEntity entity in storage)
					{
						ClearEntity(entity);
					}
				}
			}
		}

		private void ClearEntity(IEntity entity)
		{
			// Clears the generic child list first, then the typed lists that only albums and CDs
			// keep.
			entity.Entities.Clear();

			switch( entity.EntityType )
			{
				case EntityType.ALBUM:
					((Album)entity).CDs.Clear();
					((Album)entity).Pictures.Clear();
					break;
				
				case EntityType.CD:
					((CD)entity).Tracks.Clear();
					break;
			}

			entity.ClearProperties();
		}
	}
}
