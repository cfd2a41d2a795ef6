/*
 * Converts music, albums and tracks to XML text, writes them to a writer or a file, and reads
 * albums and tracks back from a reader or file.
 */
using System.Xml;

using EuphonyApi.Music;

namespace EuphonyApi
{
	public interface IXmlManager
	{
		string GetXml(IMusic music);
		string GetXml(IAlbum album);
		string GetXml(ITrack track);

		void WriteXml(IAlbum album, XmlTextWriter writer);
		void WriteXml(ITrack track, XmlTextWriter writer);
		void WriteXml(IMusic music, XmlTextWriter writer);
		void WriteXml(IAlbum album, string filename);
		void WriteXml(IMusic music, string filename);

		ITrack LoadTrackXml(XmlTextReader reader);
		IAlbum LoadAlbumXml(XmlTextReader reader);
		IAlbum LoadAlbumXml(string filename);
	}
}
