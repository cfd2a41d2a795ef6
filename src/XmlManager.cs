/*
 * Serializes albums (with pictures, CDs, tracks and properties), standalone tracks and whole music
 * collections to XML strings or files, and reads tracks and albums back. The GetXml overloads
 * build an indented XmlTextWriter over a StringWriter and delegate to the WriteXml overloads,
 * which write nested elements onto that shared writer. The file overloads write a GetXml string to
 * disk. XmlOutputType chooses Normal output, a standalone document with a declaration, or Cache
 * output, which omits the declaration and records each album's location. A track element is read
 * directly, while albums are handed to AlbumXmlLoader.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using EuphonyApi;
using EuphonyApi.Music;
using Euphony.Music;

namespace Euphony.Xml
{
    public class XmlManager : IXmlManager
    {
        /// <summary>
        /// Created once in the constructor and reused for every album load.
        /// </summary>
        private AlbumXmlLoader _albumXmlLoader;
        
        public XmlManager()
        {
            _albumXmlLoader = new AlbumXmlLoader();
        }

        #region IXmlManager Members

        #region GetXml
        /// <summary>
        /// The music element is written with no XML declaration, and the albums inside it use Cache
        /// form, so each one carries its location attribute.
        /// </summary>
        public string GetXml(IMusic music)
        {
            StringWriter stringWriter = new StringWriter(); 
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            WriteXml(music, writer);
            writer.Flush();
            writer.Close();
            return stringWriter.GetStringBuilder().ToString();
        }

        public string GetXml(IAlbum album)
        {
            return GetXml(album, XmlOutputType.Normal);
        }    

        public string GetXml(ITrack track)
        {
            return GetXml(track, XmlOutputType.Normal); 
        }

        public string GetXml(ITrack track, XmlOutputType type)
        {
            StringWriter stringWriter = new StringWriter(); 
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            if (type == XmlOutputType.Normal)
                writer.WriteStartDocument();
            WriteXml(track, writer, type);
            if (type == XmlOutputType.Normal)
            {
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            // A newline is appended after the track XML; the album overload adds none.
            return stringWriter.GetStringBuilder().ToString() + Environment.NewLine;
        }

        public string GetXml(IAlbum album, XmlOutputType type)
        {
            StringWriter stringWriter = new StringWriter(); 
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            if (type == XmlOutputType.Normal)
                writer.WriteStartDocument();
            WriteXml(album, writer, type);
            if (type == XmlOutputType.Normal)
            {
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            return stringWriter.GetStringBuilder().ToString();
        }
        #endregion
        #region WriteXml
        public void WriteXml(IAlbum album, XmlTextWriter writer)
        {
            WriteXml(album, writer, XmlOutputType.Normal);
        }

        public void WriteXml(ITrack track, XmlTextWriter writer)
        {
            WriteXml(track, writer, XmlOutputType.Normal);
        }

        public void WriteXml(IAlbum album, XmlTextWriter writer, XmlOutputType type)
        {
            // Output order is version, artist, title, location (Cache only) and resource (if any),
            // then property, picture and cd children; each cd writes its tracks before its own
            // properties. Track resources here are relative through GetRelativeResourcePath,
            // whereas a standalone track stores its full path.
            writer.WriteStartElement("album");

            // album specific stuff
            writer.WriteAttributeString("version", "2.0");
            writer.WriteAttributeString("artist", album.Artist);
            writer.WriteAttributeString("title", album.Title);
            if (type == XmlOutputType.Cache)
                writer.WriteAttributeString("location", album.Directory.FullName);
            if (album.HasResource)
                writer.WriteAttributeString("resource", album.Resource.Name);
            WriteProperties(album, writer);

            // pictures
            foreach (IPicture picture in album.Pictures)
            {
                writer.WriteStartElement("picture");
                writer.WriteAttributeString("name", picture.Name);
                writer.WriteAttributeString("resource", picture.Resource.Name);
                WriteProperties(picture, writer);
                writer.WriteEndElement();
            }

            // cds
            foreach (ICD cd in album.CDs)
            {
                writer.WriteStartElement("cd");
                writer.WriteAttributeString("number", cd.Number.ToString());
                if (cd.HasResource)
                    writer.WriteAttributeString("resource", cd.GetRelativeResourcePath());
                foreach (ITrack track in cd.Tracks)
                {
                    writer.WriteStartElement("track");
                    writer.WriteAttributeString("number", track.Number.ToString());
                    writer.WriteAttributeString("artist", track.Artist);
                    writer.WriteAttributeString("title", track.Title);
                    writer.WriteAttributeString("resource", track.GetRelativeResourcePath());
                    WriteProperties(track, writer);
                    writer.WriteEndElement();
                }
                WriteProperties(cd, writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public void WriteXml(ITrack track, XmlTextWriter writer, XmlOutputType type)
        {
            writer.WriteStartElement("track");
            writer.WriteAttributeString("artist", track.Artist);
            writer.WriteAttributeString("title", track.Title);
            // The full path is written, and LoadTrackXml rebuilds a FileInfo from this attribute.
            writer.WriteAttributeString("resource", track.Resource.FullName);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Properties with an empty name are skipped. A linked property stores its resource
        /// relative to the album directory by cutting off that directory and one separator: an
        /// album at /music/a with resource /music/a/art/cover.jpg gives art/cover.jpg. This
        /// requires entity.Album to be set and the resource path to be longer than the directory
        /// path, or Substring throws.
        /// </summary>
        private void WriteProperties(IEntity entity, XmlTextWriter writer)
        {
            foreach (Property p in entity.Properties)
            {
                if (p.Name.Length > 0)
                {
                    if (p.IsLinked)
                    {
                        writer.WriteStartElement("property");
                        writer.WriteAttributeString("name", p.Name);
                        writer.WriteAttributeString("resource", ((LinkedProperty)p).Resource.FullName.Substring(entity.Album.Directory.FullName.Length + 1));
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteStartElement("property");
                        writer.WriteAttributeString("name", p.Name);
                        // Non-linked values become element text through Convert.ToString, so the
                        // value's type is not recorded.
                        writer.WriteString(Convert.ToString(p.Value));
                        writer.WriteEndElement();
                    }
                }
            }
        }

        public void WriteXml(IMusic music, XmlTextWriter writer)
        {
            writer.WriteStartElement("music");
            foreach (IAlbum album in music.Albums)
                WriteXml(album, writer, XmlOutputType.Cache);
            foreach (ITrack track in music.Tracks)
                WriteXml(track, writer);
            writer.WriteEndElement();
        }

        #endregion
        #region WriteXmlFile
        
        public void WriteXml(IAlbum album, string filename)
        {
            // The file is overwritten and encoded as UTF-16; the declaration GetXml writes over a
            // StringWriter also names utf-16, so the two agree.
            using (StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Unicode))
            {
                writer.AutoFlush = false;
                writer.Write(GetXml(album));
                writer.Flush();
                writer.Close();
            }
        }
        
        public void WriteXml(IMusic music, string filename)
        {
            // No encoding is given, so StreamWriter uses UTF-8, and the file is overwritten.
            using (StreamWriter writer = new StreamWriter(filename, false))
            {
                writer.Write(GetXml(music));
                writer.Flush();
                writer.Close();
            }
        }
        #endregion

        /// <summary>
        /// Reads the attributes of the element the reader is on without advancing it. They are
        /// checked in the order artist, title, resource, and the first one missing raises
        /// XmlException. FileInfo resolves a relative resource path against the current directory.
        /// </summary>
        public ITrack LoadTrackXml(XmlTextReader reader)
        {
            Track track = new Track();

            string artist = reader.GetAttribute("artist");
            if (artist == null)
                throw new XmlException("single track element missing artist attribute");
            track.Artist = artist;
            string title = reader.GetAttribute("title");
            if (title == null)
                throw new XmlException("single track element missing title attribute");
            track.Title = title;
            string resource = reader.GetAttribute("resource");
            if (resource == null)
                throw new XmlException("single track element missing resource attribute");
            track.Resource = new FileInfo(resource);

            return track;
        }
        /// <summary>
        /// The two album loaders differ only in their source and in the option passed: SKIP_HEADER
        /// for an open reader, NONE for a file path.
        /// </summary>
        public IAlbum LoadAlbumXml(XmlTextReader reader)
        {
            return _albumXmlLoader.LoadAlbumXml(reader, AlbumXmlLoader.XmlLoaderOptions.SKIP_HEADER);
        }
        public IAlbum LoadAlbumXml(string filename)
        {
            return _albumXmlLoader.LoadAlbumXml(new FileInfo(filename), AlbumXmlLoader.XmlLoaderOptions.NONE);
        }
        #endregion
        /// <summary>
        /// Normal gives a standalone document with an XML declaration; Cache omits the declaration
        /// and adds the album location attribute.
        /// </summary>
        public enum XmlOutputType
        {
            Normal,
            Cache
        }
    }
}
