/*
 * Defines the music model: one library holds albums and tracks, an album holds CDs and pictures,
 * and a CD holds tracks. Each entity carries properties, a file resource, a parent, an album and
 * child entities, and it can be searched and walked by a visitor.
 */
using System;
using System.IO;

namespace EuphonyApi.Music
{
	/// <summary>
	/// Each value is a separate bit, so types can be combined with a bitwise OR.
	/// </summary>
	[Flags]
	public enum EntityType
	{
		ALBUM = 0x01,
		CD = 0x02,
		TRACK = 0x04,
		PICTURE = 0x08
	}

	public interface IEntity : IComparable, IPropertyContainer
	{
		EntityType EntityType { get; }
		int ID { get; set; }
		int Key { get; set; }
		bool IsType(EntityType type);

		FileInfo Resource { get; set; }
		bool HasResource { get; }
		string GetRelativeResourcePath();

		IEntity Parent { get; }
		IAlbum Album { get; set; }
		EntityCollection Entities { get; }

		EntityCollection Search(ISearchFilter filter);
		EntityCollection Search(EntityType type);
		EntityCollection Search(int key);

		void Accept(IEntityVisitor visitor);
		void Visit(IEntityVisitor visitor);
	}

	public interface IAlbum : IEntity
	{
		string Artist { get; }
		string Title { get; }
		DirectoryInfo Directory { get; }
		EntityCollection Pictures { get; }
		EntityCollection CDs { get; }
	}

	public interface ICD : IEntity
	{
		string Title { get; }
		int Number { get; }
		EntityCollection Tracks { get; }
	}

	public interface ITrack : IEntity
	{
		string Artist { get; }
		string Title { get; }
		int Number { get; }
		ICD CD { get; }
		bool IsOrphan { get; }
	}

	public interface IPicture : IEntity
	{
		string Name { get; }
	}

	public interface IMusic : IPropertyContainer
	{
		EntityCollection Albums { get; }
		EntityCollection Tracks { get; }

		void Visit(IEntityVisitor visitor);
		/// <summary>
		/// The result is IDisposable, so a caller can hold the lock in a using block and release it
		/// by disposing.
		/// </summary>
		IDisposable Lock();
		bool IsLocked { get; }

		EntityCollection Search(EntityType type);
		EntityCollection Search(ISearchFilter filter);
		EntityCollection Search(int key);
	}
}
