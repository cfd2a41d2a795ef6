/*
 * Parses album XML of versions it reports handling into an album.
 */
using EuphonyApi.Music;
using System.IO;
using System.Xml;

namespace Euphony.Xml
{
	public interface IAlbumXmlParser
	{
		bool HandlesVersion(string version);
		IAlbum ParseAlbumXml(DirectoryInfo albumDirectory, XmlTextReader reader);
	}
}
