/*
 * checks rules of the plugin API on entity trees built in memory by MakeAlbum, mostly without
 * touching files or the running core. The class joins the "core" collection so that the tests
 * reaching Core.Instance, for the default property controller and the current settings schema, run
 * against the core that CoreFixture started.
 */
using System;
using System.Collections;
using System.Linq;
using Xunit;

using EuphonyApi;
using EuphonyApi.Music;

using Euphony.Music;
using Euphony.Music.Visitors;
using Euphony.Player;
using Euphony.Presentation;

namespace Euphony.Tests
{
	/// <summary>
	/// the rules of the plugin API, through the real entity classes
	/// </summary>
	[Collection("core")]
	public class ApiRuleTests
	{
		/// <summary>
		/// the fixture is not kept; tests that need the core go through Core.Instance.
		/// </summary>
		public ApiRuleTests(CoreFixture fixture)
		{
		}

		/// <summary>
		/// one album holding one CD numbered 1 with one track numbered 1, plus one picture; every
		/// child has its Parent set and is added to its parent, four entities in all.
		/// </summary>
		private static Album MakeAlbum()
		{
			Album album = new Album();
			album.Artist = "A";
			album.Title = "T";
			CD cd = new CD();
			cd.Number = 1;
			cd.Parent = album;
			Track track = new Track();
			track.Number = 1;
			track.Parent = cd;
			cd.AddTrack(track);
			album.AddCd(cd);
			Picture picture = new Picture();
			picture.Parent = album;
			album.AddPicture(picture);
			return album;
		}

		/// <summary>
		/// records each callback as a word, so the whole walk can be compared as one string.
		/// </summary>
		class Recorder : EntityVisitorBase
		{
			public ArrayList Steps = new ArrayList();
			public override void Visit(IAlbum album) { Steps.Add("album"); }
			public override void Visit(ICD cd) { Steps.Add("cd"); }
			public override void Visit(ITrack track) { Steps.Add("track"); }
			public override void Visit(IPicture picture) { Steps.Add("picture"); }
			public override void Start() { Steps.Add("start"); }
			public override void LevelIncrease() { Steps.Add("+"); }
			public override void LevelDecrease() { Steps.Add("-"); }
			public override void Stop() { Steps.Add("stop"); }
		}

		[Fact]
		public void VisitsParentsBeforeChildrenBetweenStartAndStop()
		{
			EntityCollection albums = new EntityCollection();
			albums.Add(MakeAlbum());
			Recorder recorder = new Recorder();

			albums.Visit(recorder);

			// every entity is followed by its own "+ ... -" pair, even with no children: album +,
			// cd +, track + - (no children), - closes the CD, picture + -, - closes the album; CDs
			// come before pictures.
			Assert.Equal("start album + cd + track + - - picture + - - stop", string.Join(" ", recorder.Steps.Cast<string>()));
		}

		[Fact]
		public void SearchesReachChildrenByTypeAndKey()
		{
			MusicImpl music = new MusicImpl();
			Album album = MakeAlbum();
			music.AddAlbum(album);
			Track loose = new Track();
			music.AddTrack(loose);
			// keys and IDs are generated before searching, since Search by key needs the keys.
			music.Visit(new VKeyGenerator());
			music.Visit(new VIDGenerator());

			// both the album's track and the loose track are found, so Search goes into children;
			// CD | TRACK matches one CD and two tracks.
			Assert.Equal(2, music.Search(EntityType.TRACK).Count);
			Assert.Equal(3, music.Search(EntityType.CD | EntityType.TRACK).Count);
			IEntity track = ((ICD)album.CDs[0]).Tracks[0];
			Assert.Same(track, music.Search(track.Key).Cast<IEntity>().Single());
			// the two tracks carry IDs 1 and 2 in the order Search returns them.
			Assert.Equal(new[] { 1, 2 }, music.Search(EntityType.TRACK).Cast<IEntity>().Select(entity => entity.ID));
		}

		[Fact]
		public void PropertyNamesMatchWithoutRegardToCase()
		{
			Album album = MakeAlbum();
			album.SetProperty(new StaticProperty("label", "Blue Note"));
			// the second set differs only in case, so it replaces the first rather than adding
			// another property.
			album.SetProperty(new StaticProperty("LABEL", "Impulse!"));

			Assert.Equal("Impulse!", album.GetProperty("Label").Value);
			Assert.Single(album.Properties);
			album.RemoveProperty("label");
			Assert.False(album.HasProperty("Label"));
		}

		[Fact]
		public void PropertyControllerConvertsValuesAndFallsBackToTheDefault()
		{
			PropertyController pc = Core.Instance.DefaultPropertyController;
			Album album = MakeAlbum();

			// with no length property the int reads as 0, and a missing string reads as empty.
			Assert.Equal(0, pc.GetInt(album, PropertyName.length));
			Assert.Equal(string.Empty, pc.GetString(album, "genre"));

			// the stored text "215" is converted to the int 215.
			pc.Set(album, new StaticProperty("length", "215"));
			Assert.Equal(215, pc.GetInt(album, PropertyName.length));
		}

		[Fact]
		public void VisitorsClearAndCountTheMusic()
		{
			MusicImpl music = new MusicImpl();
			Album album = MakeAlbum();
			music.AddAlbum(album);
			// VEntityCounter writes the counts as properties on the music: one album and one
			// track.
			music.Visit(new VEntityCounter(music));
			Assert.Equal(1, Core.Instance.DefaultPropertyController.GetInt(music, PropertyName.NUM_ALBUMS));
			Assert.Equal(1, Core.Instance.DefaultPropertyController.GetInt(music, PropertyName.TRACKS));

			// VClear empties the album's CDs and its entities.
			music.Visit(new VClear());
			Assert.Empty(album.CDs);
			Assert.Empty(album.Entities);
		}

		[Fact]
		public void PluginInfoGivesDefaultsAndCopiesDeeply()
		{
			PluginInfo info = new PluginInfo();
			info.Add("supports_menu_entry", true);
			// the copy is taken before "name" is added, so it falls back to the given default
			// "none".
			PluginInfo copy = info.DeepCopy();
			info.Add("name", "changed");

			Assert.True(copy.GetBool("supports_menu_entry", false));
			Assert.False(copy.GetBool("supports_settings", false));
			Assert.Equal("none", copy.GetString("name", "none"));
		}

		[Fact]
		public void FactoriesRefuseUnknownNames()
		{
			// known names build; "None" returns the text unchanged, and any unknown name throws
			// ApplicationException.
			Assert.Equal("Year", GroupClassifierFactory.Instance.Create("Year").GetName());
			Assert.Equal("x", ViewFilterFactory.Create("None").Filter("x"));
			Assert.Throws<ApplicationException>(() => GroupClassifierFactory.Instance.Create("Genre"));
			Assert.Throws<ApplicationException>(() => ViewFilterFactory.Create("Upper"));
			Assert.Throws<ApplicationException>(() => PlayerFactory.Instance.Create("Vlc"));
		}

		[Fact]
		public void SettingsWithoutFileHaveTheSchemaDefaults()
		{
			// no file is read, so new rows carry the schema defaults.
			Euphony.Settings.settings settings = new Euphony.Settings.settings();

			Assert.Equal("None", settings.CoreRows.NewCoreRow().ViewFilter);
			Assert.Equal("Foobar", settings.PlayerRows.NewPlayerRow().Type);
			Assert.Equal("", settings.PlayerRows.NewPlayerRow().Path);
		}
	}
}
