/*
 * Parses version "2.0" album XML into an Album in one forward pass that stops at the closing album
 * tag. The album, each CD, each track and each picture take a resource path relative to the album
 * directory. Any of them may carry property children, which ReadProperty stores either as text or
 * as a link to an existing file. CDs, pictures and album-level properties come from the album's
 * content; tracks are read only inside a CD.
 */
using System.Xml;
using System.IO;
using EuphonyApi.Music;

namespace Euphony.Xml
{
	using Euphony.Music;

	public class AlbumXmlParser2 : Euphony.Xml.IAlbumXmlParser
	{

		public AlbumXmlParser2()
			: base()
		{
		}

		public override string ToString()
		{
			return "AlbumXmlParser 2.0";
		}

		public bool HandlesVersion( string version )
		{
			// Matches only the exact string "2.0", case-sensitively.
			if (version != null && version.Equals( "2.0" )) return true;
			return false;
		}

		public EuphonyApi.Music.IAlbum ParseAlbumXml( DirectoryInfo albumDirectory, XmlTextReader reader )
		{
			Euphony.Music.Album album = new Euphony.Music.Album();

			album.Directory = new DirectoryInfo( albumDirectory.FullName );

			// Optional; without it Album.Resource is not set here. Path.Combine returns resource
			// unchanged when it is an absolute path, which holds for every resource in this
			// parser.
			string resource = reader.GetAttribute( "resource" );
			if (resource != null)
			{
				album.Resource = new FileInfo( Path.Combine( album.Directory.FullName, resource ) );
			}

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

			// Property elements met at this level belong to the album; those inside cd, track or
			// picture elements are consumed by their own readers first.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "cd":
							ReadCd( reader, album );
							break;

						case "picture":
							ReadPicture( reader, album );
							break;

						case "property":
							ReadProperty( reader, album, album );
							break;
					}
				}

				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "album")
				{
					break;
				}
			}

			return album;
		}

		/// <summary>
		/// Stores one property element on entity. Without a resource attribute, its text becomes a
		/// static value. With one, it links to that file relative to the album directory, or is
		/// skipped with a warning when the file does not exist.
		/// </summary>
		private void ReadProperty( XmlTextReader reader, EuphonyApi.Music.IEntity entity, EuphonyApi.Music.IAlbum album )
		{
			string name, resource;

			name = reader.GetAttribute( "name" );

			resource = reader.GetAttribute( "resource" );
			if (resource == null)
			{
				entity.SetProperty( new StaticProperty( name, reader.ReadString() ) );
			}
			else
			{
				FileInfo file = new FileInfo( Path.Combine( album.Directory.FullName, resource ) );
				if (file.Exists)
				{
					entity.SetProperty( new LinkedProperty( name, file ) );
				}
				else
				{
					Euphony.Core.Instance.Logger.Warn( "linked property '{0}' not found, ignoring", resource );
				}

				// Moves off the start tag of a non-empty linked property, whose content is not
				// read.
				if (!reader.IsEmptyElement)
				{
					reader.Read();
				}
			}
		}

		/// <summary>
		/// Number is required and must parse as an int, while title may stay null; an empty cd
		/// element is still added, with no tracks.
		/// </summary>
		private void ReadCd( XmlTextReader reader, Euphony.Music.Album album )
		{
			Euphony.Music.CD cd = new Euphony.Music.CD();

			cd.Title = reader.GetAttribute( "title" );

			string number = reader.GetAttribute( "number" );
			if (number == null)
			{
				throw new XmlException( "cd element missing number attribute" );
			}
			cd.Number = int.Parse( number );

			string resource = reader.GetAttribute( "resource" );
			if (resource != null)
			{
				cd.Resource = new FileInfo( Path.Combine( album.Directory.FullName, resource ) );
			}

			// An empty element has no end tag, so without this check the loop would read on into
			// later siblings looking for the closing cd tag.
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "track":
								ReadTrack( reader, cd, album );
								break;

							case "property":
								ReadProperty( reader, cd, album );
								break;
						}
					}

					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "cd")
					{
						break;
					}
				}
			}

			album.AddCd( cd );
		}

		/// <summary>
		/// Number, artist, title and resource are all required, and each missing one raises
		/// XmlException; number must parse as an int.
		/// </summary>
		private void ReadTrack( XmlTextReader reader, Euphony.Music.CD cd, Euphony.Music.Album album )
		{
			Euphony.Music.Track track = new Euphony.Music.Track();

			string number = reader.GetAttribute( "number" );
			if (number == null)
			{
				throw new XmlException( "track element missing number attribute" );
			}
			track.Number = int.Parse( number );

			string artist = reader.GetAttribute( "artist" );
			if (artist == null)
			{
				throw new XmlException( "track element missing artist attribute" );
			}
			track.Artist = artist;

			string title = reader.GetAttribute( "title" );
			if (title == null)
			{
				throw new XmlException( "track element missing title attribute" );
			}
			track.Title = title;

			string resource = reader.GetAttribute( "resource" );
			if (resource == null)
			{
				throw new XmlException( "track element missing resource attribute" );
			}
			track.Resource = new FileInfo( Path.Combine( album.Directory.FullName, resource ) );

			// Only property children are read; the IsEmptyElement check keeps the loop from
			// running past a self-closing track into later siblings.
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "property":
								ReadProperty( reader, track, album );
								break;
						}
					}

					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "track")
					{
						break;
					}
				}
			}

			cd.AddTrack( track );
		}

		/// <summary>
		/// Name and resource are both required; property children attach to the picture, which is
		/// added to the album after its end tag is reached.
		/// </summary>
		private void ReadPicture( XmlTextReader reader, Euphony.Music.Album album )
		{
			Euphony.Music.Picture picture = new Euphony.Music.Picture();

			string name = reader.GetAttribute( "name" );
			if (name == null)
			{
				throw new XmlException( "picture element missing name attribute" );
			}
			picture.Name = name;

			string resource = reader.GetAttribute( "resource" );
			if (resource == null)
			{
				throw new XmlException( "picture element missing resource attribute" );
			}
			picture.Resource = new FileInfo( Path.Combine( album.Directory.FullName, resource ) );

			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "property":
								ReadProperty( reader, picture, album );
								break;
						}
					}

					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "picture")
					{
						break;
					}
				}
			}

			album.AddPicture( picture );
		}
	}
}
