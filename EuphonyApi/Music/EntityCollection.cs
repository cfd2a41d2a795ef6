/*
 * Searches and visits a tree of entities, depth-first, with each entity followed by its children,
 * and holds the filters and visitor interfaces that drive this. Search builds a new flat
 * collection from the filter's matches; Visit frames a walk with Start and Stop and reports depth
 * changes through LevelIncrease and LevelDecrease.
 */
using System.Collections;

namespace EuphonyApi.Music
{
	/// <summary>
	/// a list of entities; searches and visits reach their children too
	/// </summary>
	public class EntityCollection : ArrayList
	{
		/// <summary>
		/// Casts on read, so an item added through the base ArrayList that is not an IEntity throws
		/// InvalidCastException here.
		/// </summary>
		public new IEntity this[int index]
		{
			get { return (IEntity)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Matches come before their own matching descendants; for an album holding one CD with two
		/// tracks, Search(EntityType.TRACK) returns those two tracks in order.
		/// </summary>
		public EntityCollection Search(ISearchFilter filter)
		{
			EntityCollection found = new EntityCollection();
			foreach (IEntity entity in this)
			{
				if (filter.Match(entity)) found.Add(entity);
				found.AddRange(entity.Entities.Search(filter));
			}
			return found;
		}

		public EntityCollection Search(EntityType type)
		{
			return Search(new EntityTypeSearchFilter(type));
		}

		public EntityCollection Search(int key)
		{
			return Search(new KeySearchFilter(key));
		}

		/// <summary>
		/// Start is called once before the whole walk and Stop once after it, even when the
		/// collection is empty.
		/// </summary>
		public void Visit(IEntityVisitor visitor)
		{
			visitor.Start();
			Walk(visitor);
			visitor.Stop();
		}

		// parent before children
		private void Walk(IEntityVisitor visitor)
		{
			// Each entity is handed to the visitor before its children, and the level is raised
			// and lowered around every entity, even one without children, so the calls always come
			// in pairs.
			foreach (IEntity entity in this)
			{
				entity.Accept(visitor);
				visitor.LevelIncrease();
				entity.Entities.Walk(visitor);
				visitor.LevelDecrease();
			}
		}
	}

	public interface ISearchFilter
	{
		bool Match(IEntity entity);
	}

	public class EntityTypeSearchFilter : ISearchFilter
	{
		private EntityType _type;

		public EntityTypeSearchFilter(EntityType type)
		{
			_type = type;
		}

		public bool Match(IEntity entity)
		{
			return entity.IsType(_type);
		}
	}

	public class KeySearchFilter : ISearchFilter
	{
		private int _key;

		public KeySearchFilter(int key)
		{
			_key = key;
		}

		public bool Match(IEntity entity)
		{
			return entity.Key == _key;
		}
	}

	public interface IEntityVisitor
	{
		void Visit(IAlbum album);
		void Visit(ICD cd);
		void Visit(ITrack track);
		void Visit(IPicture picture);

		void Start();
		void LevelIncrease();
		void LevelDecrease();
		void Stop();
	}

	public abstract class EntityVisitorBase : IEntityVisitor
	{
		public virtual void Visit(IAlbum album)
		{
		}

		public virtual void Visit(ICD cd)
		{
		}

		public virtual void Visit(ITrack track)
		{
		}

		public virtual void Visit(IPicture picture)
		{
		}

		public virtual void Start()
		{
		}

		public virtual void LevelIncrease()
		{
		}

		public virtual void LevelDecrease()
		{
		}

		public virtual void Stop()
		{
		}
	}
}
