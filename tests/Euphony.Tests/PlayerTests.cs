/*
 * checks the arguments each player type is started with, by reading the lines the player at
 * stubs/player writes to the log file, and tests PlayerQueue on its own. Play sets the player type
 * in the core's settings, has the core switch player, runs one command and waits until n lines are
 * written.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

using EuphonyApi.Music;
using EuphonyApi.Player;

using Euphony.Player;

namespace Euphony.Tests
{
	[Collection("core")]
	public class PlayerTests
	{
		CoreFixture _fixture;

		public PlayerTests(CoreFixture fixture)
		{
			_fixture = fixture;
		}

		// the argument lines the stand-in player wrote, once n starts have happened
		private string[] Play(string type, int n, System.Action play)
		{
			// deleted first so the n lines come only from this command.
			File.Delete(_fixture.PlayerLog);
			Core.Instance.Settings.Player.Type = type;
			// must follow setting Type, since the core builds the player from it.
			Core.Instance.UpdatePlayerType();

			play();

			CoreFixture.WaitFor(() => File.Exists(_fixture.PlayerLog) && File.ReadAllLines(_fixture.PlayerLog).Length == n);
			// sorted, so the order in which separate player starts finish does not matter.
			return File.ReadAllLines(_fixture.PlayerLog).OrderBy(line => line).ToArray();
		}

		private string Music(params string[] path)
		{
			return Path.Combine(_fixture.MusicPath, Path.Combine(path));
		}

		private ITrack SoWhat
		{
			// the first track of the first CD of Kind of Blue: "So What".
			get { return ((ICD)_fixture.Album("Kind of Blue").CDs[0]).Tracks[0] as ITrack; }
		}

		[Fact]
		public void FoobarPlaysTheFirstCdOfAnAlbumAndAddsTheSecond()
		{
			string[] lines = Play("Foobar", 2, () => Core.Instance.Player.Execute(PlayerCommand.PLAY, _fixture.Album("Kind of Blue")));

			// the first CD's playlist is played and the second's added with /ADD, two starts.
			Assert.Equal(new[] { "/ADD " + Music("a1", "cd2.m3u"), Music("a1", "cd1.m3u") }, lines);
			// the player's thread does not keep the process alive
			Assert.True(((Thread)typeof(PlayerBase).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Core.Instance.Player)).IsBackground);
		}

		[Fact]
		public void WinampEnqueuesATrack()
		{
			string[] lines = Play("Winamp", 1, () => Core.Instance.Player.Execute(PlayerCommand.ENQUEUE, SoWhat));

			Assert.Equal(new[] { "/ADD " + Music("a1", "01 So What.mp3") }, lines);
		}

		[Fact]
		public void WmpPlaysATrack()
		{
			string[] lines = Play("Wmp", 1, () => Core.Instance.Player.Execute(PlayerCommand.PLAY, SoWhat));

			Assert.Equal(new[] { Music("a1", "01 So What.mp3") }, lines);
		}

		[Fact]
		public void PlayAppendCurrentWithoutCtrlPlaysAndFurtherEntitiesAreEnqueued()
		{
			IAlbum album = _fixture.Album("Blue Train");
			ITrack[] tracks = album.Search(EntityType.TRACK).Cast<ITrack>().OrderBy(track => track.Number).ToArray();

			// with no Ctrl held, the first track is played and the second added with /ADD.
			string[] lines = Play("Winamp", 2, () => Core.Instance.Player.Execute(PlayerCommand.PLAY_APPEND_CURRENT, tracks));

			Assert.Equal(new[] { "/ADD " + tracks[1].Resource.FullName, tracks[0].Resource.FullName }, lines);
		}

		[Fact]
		public void PlayClearsTheQueue()
		{
			// a queue on its own, with no player: PLAY drops the ENQUEUE "a" before it, while "c"
			// after it stays.
			PlayerQueue queue = new PlayerQueue();
			queue.Enqueue(new PlayerCommandPackage(PlayerCommand.ENQUEUE, "a"));
			queue.Enqueue(new PlayerCommandPackage(PlayerCommand.PLAY, "b"));
			queue.Enqueue(new PlayerCommandPackage(PlayerCommand.ENQUEUE, "c"));

			Assert.Equal("b", queue.Dequeue().Resource);
			Assert.Equal("c", queue.Dequeue().Resource);
		}
	}
}
