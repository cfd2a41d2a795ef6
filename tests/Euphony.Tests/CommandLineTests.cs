/*
 * checks that a command line reaches the named plugin, once through the remoting endpoint a second
 * start connects to and once through CommandLineHandler directly. Effects are read from Probe's
 * recorded calls, and errors only from the log text written during the test.
 */
using System.IO;
using System.Runtime.Remoting;
using Xunit;

namespace Euphony.Tests
{
	[Collection("core")]
	public class CommandLineTests
	{
		CoreFixture _fixture;

		public CommandLineTests(CoreFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void RunningInstanceRunsTheNamedPluginWithItsParameters()
		{
			_fixture.ProbeCalls.Clear();
			// as a second start does
			Interprocess ipro = (Interprocess)RemotingServices.Connect(typeof(Interprocess), "tcp://localhost:10010/interprocess.rem");

			// the line starts with the program path; "a=1;b=two words" splits on ';' and then '=',
			// and a value may hold spaces.
			ipro.HandleCommandLineArgs("/opt/euphony/Euphony.exe --execute-plugin probe --plugin-params \"a=1;b=two words\"");

			CoreFixture.WaitFor(() => _fixture.ProbeCalls.Contains("execute:a=1,b=two words"));
		}

		[Fact]
		public void PairsWithoutValueAndUnknownPluginsAreOnlyLogged()
		{
			_fixture.ProbeCalls.Clear();
			string logFile = Path.Combine(_fixture.InstallPath, "euphony.log");
			// the log length before the calls, so Substring below reads only what these calls
			// appended.
			int logged = File.ReadAllText(logFile).Length;
			CommandLineHandler handler = new CommandLineHandler();

			// "b" has no value: it is logged as an error, yet Probe still runs with b empty.
			handler.HandleCommandLine("Euphony.exe --execute-plugin Probe --plugin-params a=1;b");
			handler.HandleCommandLine("Euphony.exe --execute-plugin Nope");
			// a missing plugin name is only required not to throw.
			handler.HandleCommandLine("Euphony.exe --execute-plugin");

			CoreFixture.WaitFor(() => _fixture.ProbeCalls.Contains("execute:a=1,b="));
			string log = File.ReadAllText(logFile).Substring(logged);
			Assert.Contains("error in parameters 'a=1;b'", log);
			Assert.Contains("plugin 'Nope' not found", log);
		}
	}
}
