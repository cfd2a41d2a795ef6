/*
 * Loads an album description from XML. It checks the header and the album root element, then hands
 * the reader to whichever registered parser accepts the root's version attribute. It then
 * completes the returned album: it links each CD, track and picture back to its parent and album,
 * sums track lengths into per-CD and album lengths, counts tracks, and turns the named default
 * picture into the cover property. The file overload fixes the album directory to the file's
 * folder. The reader overloads take it from the caller or, failing that, from the root's location
 * attribute.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Euphony.Xml
{
	using Euphony.Music;

	public class AlbumXmlLoader
	{
		/// <summary>
		/// Bit flags; SKIP_HEADER is for readers whose first Read already lands on the album
		/// element, so no XML declaration is required.
		/// </summary>
		[Flags]
		public enum XmlLoaderOptions
		{
			NONE = 0x00,
			SKIP_HEADER = 0x02
		}

		/// <summary>
		/// Parsers are tried in this order. A null version goes to AlbumXmlParser1 and exactly
		/// "2.0" goes to AlbumXmlParser2, so with these two at most one accepts a given version.
		/// </summary>
		private ArrayList _parsers = new ArrayList();

		public AlbumXmlLoader()
		{
			_parsers.Add( new Euphony.Xml.AlbumXmlParser1() );
			_parsers.Add( new Euphony.Xml.AlbumXmlParser2() );
		}

		public EuphonyApi.Music.IAlbum LoadAlbumXml( FileInfo file, XmlLoaderOptions options )
		{
			XmlTextReader fileReader = new XmlTextReader( file.FullName );
			// Insignificant whitespace is skipped, so the single Read calls below land on the
			// declaration and then directly on the album element.
			fileReader.WhitespaceHandling = WhitespaceHandling.Significant;
			// With no resolver, external references such as a DTD are not fetched.
			fileReader.XmlResolver = null;

			EuphonyApi.Music.IAlbum album;
			try
			{
				album = LoadAlbumXml( fileReader, file.Directory, options );
			}
			finally
			{
				// Closes the file even when parsing throws; the exception still reaches the
				// caller.
				fileReader.Close();
			}

			return album;
		}

		public EuphonyApi.Music.IAlbum LoadAlbumXml( XmlTextReader reader, XmlLoaderOptions options )
		{
			// Passing no directory makes the album location come from the root's location
			// attribute.
			return LoadAlbumXml( reader, null, options );
		}

		public EuphonyApi.Music.IAlbum LoadAlbumXml( XmlTextReader reader, DirectoryInfo albumDirectory, XmlLoaderOptions options )
		{
			if ( (options & XmlLoaderOptions.SKIP_HEADER) == 0)
			{
				reader.Read();
				if (reader.NodeType != XmlNodeType.XmlDeclaration)
				{
					throw new XmlException( "xml file is missing xml declaration" );
				}
			}

			// The very next node must be the album element; a comment or doctype before the root
			// fails here.
			reader.Read();
			if (reader.NodeType != XmlNodeType.Element || reader.Name != "album")
			{
				throw new XmlException( "expected <album> element" );
			}

			string albumLocation;
			if (albumDirectory == null)
			{
				// Only used when no directory was supplied; a root without location leaves
				// albumLocation null, which the DirectoryInfo constructor rejects.
				albumLocation = reader.GetAttribute( "location" );
				albumDirectory = new DirectoryInfo( albumLocation );
			}
			string albumXmlVersion = reader.GetAttribute( "version" );

			EuphonyApi.Music.IAlbum album = null;
			foreach (Euphony.Xml.IAlbumXmlParser parser in _parsers)
			{
				if (parser.HandlesVersion( albumXmlVersion ))
				{
					Euphony.Core.Instance.Logger.Debug( "using parser '{0}'", parser.ToString() );
					album = parser.ParseAlbumXml( albumDirectory, reader );
				}
			}
			// A version that no parser accepts leaves album null and ends the load with an
			// XmlException.
			if (album == null)
			{
				throw new XmlException( "album version '" + albumXmlVersion + "' not supported" );
			}

			Euphony.Core.Instance.Logger.Debug( "AlbumXmlLoader - Album '{0} - {1}' loaded successfully!", album.Artist, album.Title );

			// Every CD and track gets its parent and album links set here, and the album refers to
			// itself, so code can walk up from any item.
			foreach (Euphony.Music.CD cd in album.CDs)
			{
				cd.Parent = album;
				cd.Album = album;
				foreach (Euphony.Music.Track track in cd.Tracks)
				{
					track.CD = cd;
					track.Parent = cd;
					track.Album = album;
				}
			}

			foreach (Euphony.Music.Picture picture in album.Pictures)
			{
				picture.Parent = album;
				picture.Album = album;
			}

			album.Album = album;

			EuphonyApi.Music.PropertyController pc = Core.Instance.DefaultPropertyController;

			// Album length is the sum of CD lengths, and each CD length is the sum of its tracks'
			// length property. Tracks of 200 and 180 give a CD of 380, and CDs of 380 and 400 give
			// an album of 780.
			int albumPlayLength = 0;
			foreach (Euphony.Music.CD cd in album.CDs)
			{
				int cdPlayLength = 0;
				foreach (Euphony.Music.Track track in cd.Tracks)
				{
					cdPlayLength += pc.GetInt( track, EuphonyApi.Music.PropertyName.length );
				}

				pc.Set( cd, new EuphonyApi.Music.Property( EuphonyApi.Music.PropertyName.length, cdPlayLength ) );
				albumPlayLength += pc.GetInt( cd, EuphonyApi.Music.PropertyName.length );
			}

			pc.Set( album, new EuphonyApi.Music.Property( EuphonyApi.Music.PropertyName.length, albumPlayLength ) );

			// nTracks counts tracks across all CDs; for example, 10 and 12 give 22.
			int trackCount = 0;
			foreach (Euphony.Music.CD cd in album.CDs)
			{
				trackCount += cd.Tracks.Count;
			}
			pc.Set( album, new EuphonyApi.Music.Property( EuphonyApi.Music.PropertyName.nTracks, trackCount ) );

			// The defaultPicture property holds a picture name. Each picture with that name is set
			// as cover in turn, so with duplicate names the last one wins.
			if (album.HasProperty( EuphonyApi.Music.PropertyName.defaultPicture ))
			{
				foreach (Euphony.Music.Picture picture in album.Pictures)
				{
					if (picture.Name == Convert.ToString( album.GetProperty( EuphonyApi.Music.PropertyName.defaultPicture ).Value ))
					{
						pc.Set( album, new EuphonyApi.Music.Property( EuphonyApi.Music.PropertyName.coverPicture, picture ) );
					}
				}
			}

			return album;
		}
	}
}
