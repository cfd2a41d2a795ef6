/*
 * Holds the whole music collection as two top-level lists, albums and tracks, guarded by one
 * reader-writer lock. Readers call Lock and dispose the result to release the read lock, and
 * internal WriteLock and WriteUnlock bracket changes. Visit walks albums before tracks. Each
 * Search returns one new collection with album matches first and track matches appended.
 */
using System;
using System.Threading;

using EuphonyApi;
using EuphonyApi.Music;
using EuphonyApi.Presentation;

using Euphony.Music;

namespace Euphony
{
	public class MusicImpl : PropertyContainer, IMusic
	{
		protected ReaderWriterLock _rwLock	= new ReaderWriterLock();

		private EntityCollection _albums	= new EntityCollection();
		private EntityCollection _tracks	= new EntityCollection();

		public EntityCollection Albums
		{
			get { return _albums; }
		}

		public EntityCollection Tracks
		{
			get { return _tracks; }
		}

		public MusicImpl()
		{
		}

		public void AddAlbum(IAlbum album)
		{
			_albums.Add(album);
		}

		public void AddTrack(ITrack track)
		{
			_tracks.Add(track);
		}

		public void Visit(IEntityVisitor visitor)
		{
			_albums.Visit(visitor);
			_tracks.Visit(visitor);
		}

		/// <summary>
		/// Locking the music indicates that the user is browsing the music. Therefore all write actions on the
		/// music are blocked, including re-loading the music.
		/// </summary>
		/// <returns>IDisposable</returns>
		public IDisposable Lock()
		{
			Core.Instance.Logger.Debug("acquiring read-lock");
			
			// Waits without limit; a reader blocks while a writer holds the lock.
			_rwLock.AcquireReaderLock(Timeout.Infinite);
			return new AutoReleaseReaderLock(_rwLock);
		}

		public bool IsLocked
		{
			// Reports only whether the calling thread holds a reader lock.
			get { return _rwLock.IsReaderLockHeld; }
		}

		public EntityCollection Search(EntityType type)
		{
			EntityCollection entities = _albums.Search(type);
			entities.AddRange(_tracks.Search(type));
			return entities;
		}

		public EntityCollection Search(ISearchFilter filter)
		{
			EntityCollection entities = _albums.Search(filter);
			entities.AddRange(_tracks.Search(filter));
			return entities;
		}

		public EntityCollection Search(int key)
		{
			EntityCollection entities = _albums.Search(key);
			entities.AddRange(_tracks.Search(key));
			return entities;
		}

		internal void WriteLock()
		{
			try
			{
				_rwLock.AcquireWriterLock(Timeout.Infinite);
			}
			catch(ApplicationException)
			{
				Core.Instance.Logger.Warn("warning: timeout acquiring write lock. mis-behaved plugin?");
			}
		}

		internal void WriteUnlock()
		{
			try
			{
				_rwLock.ReleaseWriterLock();
			}
			catch(ApplicationException)
			{
			}
		}
	}
}
