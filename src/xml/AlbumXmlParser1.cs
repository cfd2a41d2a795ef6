/*
 * Parses the unversioned album XML layout into an Album. It reads the album attributes, then the
 * info, art and cd children in one forward pass that stops at the closing album tag. Each CD
 * carries a temporary __temp_directory property from LoadCd until the end of ParseAlbumXml.
 * LoadTrack resolves track filenames against it, and multi-CD playlist names are built from its
 * folder name; then it is removed. Playlists missing from the XML get derived .m3u names in the
 * album directory.
 */
using System;
using System.Xml;
using System.IO;
using EuphonyApi.Music;

namespace Euphony.Xml
{
	using Euphony.Music;

	public class AlbumXmlParser1 : Euphony.Xml.IAlbumXmlParser
	{
		public AlbumXmlParser1()
			: base()
		{
		}

		public override string ToString()
		{
			return "AlbumXmlParser 1.0";
		}

		public bool HandlesVersion( string version )
		{
			// Only a root without a version attribute is handled here.
			if (version == null) return true;
			return false;
		}

		public EuphonyApi.Music.IAlbum ParseAlbumXml( DirectoryInfo albumDirectory, XmlTextReader reader )
		{
			Euphony.Music.Album album = new Euphony.Music.Album();

			album.Artist = reader.GetAttribute( "artist" );
			if (album.Artist == null)
			{
				throw new XmlException( "album element missing artist attribute" );
			}

			album.Title = reader.GetAttribute( "title" );
			if (album.Title == null)
			{
				throw new XmlException( "album element missing title attribute" );
			}

			album.Directory = new DirectoryInfo( albumDirectory.FullName );

			// The playlist attribute is a file name relative to the album directory. Without it,
			// the playlist defaults to "<artist> - <title>.m3u"; for example, artist A and title B
			// give "A - B.m3u".
			if (reader.GetAttribute( "playlist" ) == null)
			{
				album.Resource = null;
			}
			else
			{
				album.Resource = new FileInfo( album.Directory.FullName + Path.DirectorySeparatorChar + reader.GetAttribute( "playlist" ) );
			}
			if (album.Resource == null)
			{
				album.Resource = new FileInfo( album.Directory.FullName + Path.DirectorySeparatorChar + album.Artist + " - " + album.Title + ".m3u" );
			}

			while (reader.Read())
			{
				// Empty elements and non-element nodes are passed over, so an empty info, art or
				// cd element adds nothing to the album.
				if (reader.IsEmptyElement || reader.NodeType != XmlNodeType.Element)
				{
					// skip these
				}
				else
				{
					// Each loader reads through to its own end tag, so the loop resumes after that
					// child; other element names are ignored.
					switch (reader.Name)
					{
						case "info":
							LoadAlbumInfo( reader, album );
							break;

						case "art":
							LoadAlbumArt( reader, album );
							break;

						case "cd":
							LoadCd( reader, album );
							break;
					}
				}

				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "album")
				{
					break;
				}
			}

			// A lone CD with no playlist of its own uses the album playlist file.
			if (album.CDs.Count == 1 && album.CDs[0].Resource == null)
			{
				album.CDs[0].Resource = new System.IO.FileInfo( album.Resource.FullName );
			}

			// With several CDs, each missing playlist is named from the CD's folder: artist A,
			// title B and directoryname CD1 give "A - B (CD1).m3u". A CD without directoryname
			// uses the album folder's own name.
			if (album.CDs.Count > 1)
			{
				foreach (Euphony.Music.CD cd in album.CDs)
				{
					if (cd.Resource == null)
					{
						cd.Resource = new System.IO.FileInfo( album.Directory.FullName + Path.DirectorySeparatorChar + album.Artist + " - " + album.Title + " (" + ((DirectoryInfo)cd.GetProperty( "__temp_directory" ).Value).Name + ").m3u" );
					}
				}
			}

			// The temporary directory is only needed while parsing, so it is removed before the
			// album is returned.
			foreach (Euphony.Music.CD cd in album.CDs)
			{
				if (cd.HasProperty( "__temp_directory" ))
				{
					cd.RemoveProperty( "__temp_directory" );
				}
			}

			return album;
		}

		/// <summary>
		/// Stores the text of label and year as album properties and hands each item to
		/// LoadAlbumInfoItem, reading until the closing info tag.
		/// </summary>
		private void LoadAlbumInfo( XmlTextReader reader, Euphony.Music.Album album )
		{
			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "label":
							album.SetProperty( new StaticProperty( "label", reader.ReadString() ) );
							break;

						case "year":
							album.SetProperty( new StaticProperty( "year", reader.ReadString() ) );
							break;

						case "item":
							LoadAlbumInfoItem( reader, album );
							break;
					}
				}

				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "info")
				{
					break;
				}
			}
		}

		private void LoadAlbumInfoItem( XmlTextReader reader, Euphony.Music.Album album )
		{
			string key, value;

			// The property key comes from the attribute literally named attribute, and it is
			// required.
			key = reader.GetAttribute( "attribute" );
			if (key == null)
			{
				throw new XmlException( "info_item element missing attribute 'attribute'" );
			}

			
			// The value is either the item's direct text or its line children joined by newlines;
			// an empty item, or one with no content, leaves it null.
			value = null;
			// For an empty element no Read happens, so the reader stays on the item start tag and
			// neither branch below applies.
			if (!reader.IsEmptyElement) reader.Read();
			if (reader.NodeType == XmlNodeType.Text)
			{
				value = reader.Value;
			}
			else if (reader.Name != "item")
			{
				// Walks until the closing item tag, appending each line element's text; lineCount
				// numbers the lines so AddToString puts a newline before all but the first.
				int lineCount = 0;
				do
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "line")
					{
						if (reader.IsEmptyElement)
						{
							value = AddToString( value, "", lineCount++ );
						}
						else
						{
							// Moves from the line start tag onto its text node so its Value can be
							// read.
							reader.Read();
							value = AddToString( value, reader.Value, lineCount++ );
						}
					}
				}
				while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == "item"));
			}

			album.SetProperty( new StaticProperty( key, value ) );
		}

		/// <summary>
		/// Appends line to text, preceded by a newline when lineNumber is above 0, and adds only
		/// the newline for an empty or null line. Lines "a", "", "b" numbered 0, 1, 2 give "a",
		/// then "a" plus one newline, then "a", two newlines and "b". An empty first line adds
		/// nothing, so text stays null until a later line arrives.
		/// </summary>
		private string AddToString( string text, string line, int lineNumber )
		{
			if (line == null || line.Length < 1)
			{
				if (lineNumber > 0)
				{
					text += System.Environment.NewLine;
				}
			}
			else
			{
				if (lineNumber > 0)
				{
					text += System.Environment.NewLine;
				}
				text += line;
			}

			return text;
		}

		private void LoadAlbumArt( XmlTextReader reader, Euphony.Music.Album album )
		{
			if (reader.IsEmptyElement)
			{
				return;
			}

			// Read before the loop moves the reader off the art start tag, where its attributes
			// are still available.
			string defaultPicture = reader.GetAttribute( "default" );
				
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "picture")
				{
					Euphony.Music.Picture picture = new Euphony.Music.Picture();

					picture.Name = reader.GetAttribute( "name" );
					// A missing width or height becomes 0; a non-numeric value makes int.Parse
					// throw.
					picture.SetProperty( new StaticProperty( "width", (reader.GetAttribute( "width" ) == null ? 0 : int.Parse( reader.GetAttribute( "width" ) )) ) );
					picture.SetProperty( new StaticProperty( "height", (reader.GetAttribute( "height" ) == null ? 0 : int.Parse( reader.GetAttribute( "height" ) )) ) );
					picture.Resource = new System.IO.FileInfo( (album.Directory.FullName + Path.DirectorySeparatorChar + reader.GetAttribute( "filename" )) );

					album.AddPicture( picture );
				}

				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "art")
				{
					break;
				}
			}

			// Stored even when the default attribute is absent; AlbumXmlLoader later matches it
			// against picture names to pick the cover.
			album.SetProperty( new StaticProperty( EuphonyApi.Music.PropertyName.defaultPicture, defaultPicture ) );
		}

		/// <summary>
		/// Builds one CD from a non-empty cd element. Title defaults to empty and number to 1, and
		/// the playlist is relative to the album directory. Track files live in the subfolder named
		/// by directoryname, or in the album directory itself when that attribute is absent.
		/// </summary>
		private void LoadCd( XmlTextReader reader, Euphony.Music.Album album )
		{
			Euphony.Music.CD cd = new Euphony.Music.CD();

			cd.Title = (reader.GetAttribute( "title" ) == null ? "" : reader.GetAttribute( "title" ) );
			cd.Number = (reader.GetAttribute( "number" ) == null ? 1 : int.Parse( reader.GetAttribute( "number" ) ) );
			if (reader.GetAttribute( "playlist" ) == null)
			{
				cd.Resource = null;
			}
			else
			{
				cd.Resource = new System.IO.FileInfo( (album.Directory.FullName + Path.DirectorySeparatorChar + reader.GetAttribute( "playlist" ))   );
			}
			// Kept only until ParseAlbumXml finishes; LoadTrack and the multi-CD playlist naming
			// both read it.
			cd.SetProperty( new EuphonyApi.Music.Property( "__temp_directory", new DirectoryInfo( album.Directory.FullName + (reader.GetAttribute( "directoryname" ) == null ? "" : (Path.DirectorySeparatorChar + reader.GetAttribute( "directoryname" )) ) ) ) );
				
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "track":
							LoadTrack( reader, cd );
							break;
					}
				}

				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "cd")
				{
					break;
				}
			}

			album.AddCd( cd );
		}

		/// <summary>
		/// Number, artist, title and filename are required. The filename is resolved against the
		/// CD's temporary directory, so this must run inside LoadCd after that property is set.
		/// </summary>
		private void LoadTrack( XmlTextReader reader, Euphony.Music.CD cd )
		{
			Euphony.Music.Track track = new Euphony.Music.Track();

			if (reader.GetAttribute( "number" ) == null)
			{
				throw new XmlException( "track element missing number attribute" );
			}
			track.Number = int.Parse( reader.GetAttribute( "number" ) );

			track.Artist = reader.GetAttribute( "artist" );
			if (track.Artist == null)
			{
				throw new XmlException( "track element missing artist attribute" );
			}

			track.Title = reader.GetAttribute( "title" );
			if (track.Title == null)
			{
				throw new XmlException( "track element missing title attribute" );
			}

			if (reader.GetAttribute( "filename" ) == null)
			{
				throw new XmlException( "track element missing filename attribute" );
			}
			track.Resource = new System.IO.FileInfo( ((DirectoryInfo)cd.GetProperty( "__temp_directory" ).Value).FullName + Path.DirectorySeparatorChar + reader.GetAttribute( "filename" ) );
			// length, bitrate and filesize default to 0 when absent; filesize is stored under the
			// name size, and each value must parse as an int.
			track.SetProperty( new StaticProperty( "length", (reader.GetAttribute( "length" ) == null ? 0 : int.Parse( reader.GetAttribute( "length" ) ) ) ) );
			track.SetProperty( new StaticProperty( "bitrate", (reader.GetAttribute( "bitrate" ) == null ? 0 : int.Parse( reader.GetAttribute( "bitrate" ) ) ) ) );
			track.SetProperty( new StaticProperty( "size", (reader.GetAttribute( "filesize" ) == null ? 0 : int.Parse( reader.GetAttribute( "filesize" ) ) ) ) );

			cd.AddTrack( track );
		}
	}
}
