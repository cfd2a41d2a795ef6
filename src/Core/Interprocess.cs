/*
 * Remotable entry point a second instance calls to hand over its command line; calls whose
 * recorded client address is not the loopback address are dropped.
 */
namespace Euphony
{
	using System;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Messaging;

	public class Interprocess : MarshalByRefObject
	{		
		public static CommandLineHandler CommandLineHandlerInstance;
		
		public void HandleCommandLineArgs(string commandLine)
		{
			if (CallContext.GetData("ClientIPAddress").Equals("127.0.0.1"))
			{
				CommandLineHandlerInstance.HandleCommandLine(commandLine);
			}
		}
	}
}
