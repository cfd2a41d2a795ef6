/*
 * Visitor that gives entities sequential IDs per type, starting at 1, in visit order.
 */
using System.Collections;
using EuphonyApi.Music;

namespace Euphony.Music.Visitors
{
	public class VIDGenerator :
		EntityVisitorBase
	{
		protected Hashtable		_ids		= new Hashtable();

		public override void Visit(IAlbum album)
		{
			Visit((IEntity)album);
		}

		public override void Visit(ICD cd)
		{
			Visit((IEntity)cd);
		}

		public override void Visit(ITrack track)
		{
			Visit((IEntity)track);
		}

		public override void Visit(IPicture picture)
		{
			Visit((IEntity)picture);
		}

		public void Visit(IEntity entity)
		{
			// The first entity of a type gets 1, and each later one takes the stored next value;
			// three albums in a row get 1, 2, 3.
			if(_ids[entity.EntityType] == null)
				_ids[entity.EntityType] = 1;

			entity.ID = (int)_ids[entity.EntityType];
			_ids[entity.EntityType] = entity.ID + 1;
		}
	}
}
