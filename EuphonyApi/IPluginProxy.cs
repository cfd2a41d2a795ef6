/*
 * Describes one plugin to the core and to other plugins: its file, identity, what it supports and
 * how to run it, with or without parameters; the list gives index and name lookup over all
 * proxies.
 */
using System.Collections;
using System.IO;

namespace EuphonyApi
{
	public interface IPluginProxy
	{
		FileInfo File { get; }
		bool Loaded { get; }
		string Id { get; }
		string Name { get; }
		string Version { get; }
		string About { get; }
		bool SupportsMenuEntry { get; }
		bool SupportsShortcut { get; }
		bool SupportsSettings { get; }
		ArrayList SupportedParams { get; }

		void Execute();
		void Execute(PluginParams pp);
	}

	public interface IPluginProxyList : IEnumerable
	{
		int Count { get; }
		IPluginProxy this[int i] { get; }
		IPluginProxy GetProxyByName(string name);
	}
}
