/*
 * Represents an album entity with an artist, a title, a directory, and two typed child lists for
 * CDs and pictures. AddCd and AddPicture put each child both in its typed list and in the
 * inherited Entities list. That way, searches and visitors that walk Entities find the child too.
 */
using System.IO;

using EuphonyApi.Music;

namespace Euphony.Music
{
	public class Album : EntityBase, IAlbum
	{
		private string			_artist;
		private string			_title;
		
		private EntityCollection _pictures = new EntityCollection(); 
		private EntityCollection _cds = new EntityCollection(); 

		/// <summary>
		/// Base directory that EntityBase.GetRelativeResourcePath strips from resource paths.
		/// </summary>
		private DirectoryInfo	_directory;

		public override EntityType EntityType
		{
			get { return EntityType.ALBUM; }
		}

		public void Accept(IEntityVisitor visitor)
		{
            visitor.Visit(this);
		}

		public string Artist
		{
			get { return _artist; }
			set { _artist = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public DirectoryInfo Directory
		{
			get { return _directory; }
			set { _directory = value; }
		}

		public EntityCollection Pictures
		{
			get { return _pictures; }
			set { _pictures = value; }
		}

		public EntityCollection CDs
		{
			get { return _cds; }
			set { _cds = value; }
		}

		public void AddCd(ICD cd)
		{
			CDs.Add(cd);
			Entities.Add(cd);
		}

		public void AddPicture(IPicture picture)
		{
			Pictures.Add(picture);
			Entities.Add(picture);
		}
	}
}
