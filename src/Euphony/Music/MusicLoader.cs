/*
 * Rebuilds the music library from the settings under one write lock. Old entities and categories
 * are cleared first; then each configured category gets its classifier, and every album.xml
 * anywhere below its location is loaded into both the library and the category. IDs, keys and
 * counts are computed only after all albums are in place. Per-file failures go to Errors, and
 * loading goes on with the next file.
 */
using System;
using System.Collections;
using System.IO;

using EuphonyApi.Music;

using Euphony.Music.Visitors;
using Euphony.Presentation;

namespace Euphony
{
	/// <summary>
	/// loads the album descriptions (album.xml) below the location of each category
	/// </summary>
	public class MusicLoader
	{
		private MusicImpl _music;
		private ArrayList _errors = new ArrayList();

		public MusicLoader(MusicImpl music)
		{
			_music = music;
		}

		// one line per file that could not be loaded
		public ArrayList Errors
		{
			get { return _errors; }
		}

		public void LoadMusic()
		{
			// The try/finally releases the lock even when a step throws, for example when a row
			// names a classifier that GroupClassifierFactory does not know.
			_music.WriteLock();
			try
			{
				_errors.Clear();

				// clear the old music
				_music.Visit(new VClear());
				_music.Albums.Clear();
				_music.Tracks.Clear();
				Core.Instance.ClearCategories();

				foreach (Settings.settings.CategoryRow row in Core.Instance.Settings.Categories.GetCategoryRows())
				{
					Category category = new Category(row.Name, GroupClassifierFactory.Instance.Create(row.GroupClassifier));
					LoadCategory(category, row.Location);
					Core.Instance.AddCategory(category);
				}

				// Run after all categories are loaded so they cover every album; counting follows
				// ID and key generation.
				_music.Visit(new VIDGenerator());
				_music.Visit(new VKeyGenerator());
				_music.Visit(new VEntityCounter(_music));
			}
			finally
			{
				_music.WriteUnlock();
			}
		}

		private void LoadCategory(Category category, string location)
		{
			if (!Directory.Exists(location))
			{
				// A missing location skips the category without adding an error per file, but the
				// category is still added to the core, with no albums.
				_errors.Add(location + ": location of category '" + category.Name + "' not found");
				return;
			}

			foreach (FileInfo file in new DirectoryInfo(location).GetFiles("album.xml", SearchOption.AllDirectories))
			{
				try
				{
					IAlbum album = Core.Instance.XmlManager.LoadAlbumXml(file.FullName);
					// The album goes into the library before the category; if AddAlbum throws, the
					// album is in neither the category nor any later step.
					_music.AddAlbum(album);
					category.Albums.Add(album);
				}
				catch (Exception e)
				{
					_errors.Add(file.FullName + ": " + e.Message);
				}
			}
		}
	}
}
