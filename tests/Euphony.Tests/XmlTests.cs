/*
 * Tests, on the shared core fixture, that the music XML export parses back into equal albums and
 * that showing an nfo opens a read-only text window. One reader walks the whole export, and
 * LoadAlbumXml is called once per album in collection order.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

using EuphonyApi.Music;

namespace Euphony.Tests
{
	[Collection("core")]
	public class XmlTests
	{
		CoreFixture _fixture;

		public XmlTests(CoreFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// Flattens the artist, title, directory and each track's title and path into one string,
		/// so two albums compare in a single assertion.
		/// </summary>
		private static string Describe(IAlbum album)
		{
			return album.Artist + "|" + album.Title + "|" + album.Directory.FullName + "|" +
				string.Join("|", album.Search(EntityType.TRACK).Cast<ITrack>().Select(track => track.Title + "=" + track.Resource.FullName));
		}

		[Fact]
		public void MusicExportReadsBackAlbumByAlbum()
		{
			// written at the start beside Euphony.exe
			Assert.Contains("title=\"Kind of Blue\"", File.ReadAllText(Path.Combine(_fixture.InstallPath, "music.xml")));
			XmlTextReader reader = new XmlTextReader(new StringReader(Core.Instance.XmlManager.GetXml(Core.Instance.Music)));
			// Skipping whitespace nodes lets MoveToContent land straight on the root element.
			reader.WhitespaceHandling = WhitespaceHandling.None;
			reader.MoveToContent();
			Assert.Equal("music", reader.Name);

			foreach (IAlbum album in Core.Instance.Music.Albums)
			{
				IAlbum read = Core.Instance.XmlManager.LoadAlbumXml(reader);
				Assert.Equal(Describe(album), Describe(read));
			}
			// After the last album the next node must close the music element, so the export holds
			// no extra albums.
			reader.Read();
			Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
		}

		[Fact]
		public void ShowNfoOpensAWindowWithTheAlbumsNfo()
		{
			Core.Instance.ShowNfo(_fixture.Album("Kind of Blue"));

			// The window may appear later, so the test polls until a form titled nfo exists.
			CoreFixture.WaitFor(() => Application.OpenForms.Cast<Form>().Any(form => form.Text == "nfo"));
			Form window = Application.OpenForms.Cast<Form>().First(form => form.Text == "nfo");
			Assert.Equal("Kind of Blue, 1959", window.Controls[0].Text);
			Assert.True(((TextBox)window.Controls[0]).ReadOnly);
			// Close is run through Invoke on the form's own thread.
			window.Invoke(new MethodInvoker(window.Close));
		}
	}
}
