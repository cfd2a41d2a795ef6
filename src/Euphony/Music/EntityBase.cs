/*
 * Common base for music entities: it holds an ID, a Key, an optional resource file, a parent, an
 * owning album and a child list Entities. Searches and visits on an entity go through Entities, so
 * they find only children added there. Subclasses supply the concrete EntityType.
 */
using System.IO;

using EuphonyApi.Music;

namespace Euphony.Music
{
	public abstract class EntityBase : PropertyContainer
	{
		private EntityCollection _entities		= new EntityCollection();

		private int				_id;
		private int				_key;

		private FileInfo		_resource;
		private	IEntity			_parent;
		private IAlbum			_album;

		public abstract EntityType EntityType { get; }

		/// <summary>
		/// Orders by ID; o must be a non-null IEntity.
		/// </summary>
		public int CompareTo(object o)
		{
			IEntity entity = o as IEntity;
			if( ID > entity.ID )
				return 1;
			else if( ID < entity.ID )
				return -1;
			else
				return 0;			
		}

		public int ID
		{
			get	{ return _id; }
			set	{ _id = value; }
		}

		public int Key
		{
			get	{ return _key; }
			set	{ _key = value; }
		}

		/// <summary>
		/// The hash is the Key alone, so entities with equal keys share a hash code.
		/// </summary>
		public override int GetHashCode() 
		{
			return Key;
		}

		/// <summary>
		/// See if the entity is of given type. This check is based on the boolean-OR operator.
		/// For example:
		/// 
		/// EntityType ALBUM_TRACK = EntityType.ALBUM | EntityType.TRACK;
		/// IEntity albumTracksEntity = ...; // an album or track
		/// bool albumEntityType = albumTracksEntity.IsType(ALBUM_TRACK);
		/// 
		/// </summary>
		public bool IsType(EntityType type)
		{
			// Treats the type as a flag set: with type ALBUM|TRACK on a TRACK entity, the masked
			// value equals TRACK, so the check passes.
			if(((type & EntityType) == EntityType))
				return true;
			else
				return false;
		}

		public FileInfo Resource
		{
			get	{ return _resource; }
			set { _resource = value; }
		}

		public bool HasResource
		{
			get { return Resource != null; }
		}

		public string GetRelativeResourcePath()
		{
			// Needs Resource and Album set, with the resource under the album directory. For
			// example, directory C:\m\A and resource C:\m\A\cd1.cue give cd1.cue; the +1 drops the
			// separator.
			return Resource.FullName.Substring(Album.Directory.FullName.Length + 1);
		}

		public IEntity Parent
		{
			get	{ return _parent; }
			set	{ _parent = value; }
		}

		public IAlbum Album
		{
			get	{ return _album; }
			set	{ _album = value; }
		}
		
		public EntityCollection Entities
		{
			get { return _entities; }
		}

		public EntityCollection Search(ISearchFilter filter)
		{
			return Entities.Search(filter);
		}

		public EntityCollection Search(EntityType type)
		{
			return Entities.Search(new EntityTypeSearchFilter(type));
		}

		public EntityCollection Search(int key)
		{
			return Entities.Search(new KeySearchFilter(key));
		}

		public void Visit(IEntityVisitor visitor)
		{
			Entities.Visit(visitor);
		}
	}
}
