/*
 * Turns a raw command line into tokens and, when the second token is --execute-plugin, runs the
 * named plugin through Core.Instance.PluginProxies. HandleCommandLine tokenizes with
 * ParseCommandLine, picks out the plugin name and an optional --plugin-params value, then calls
 * one of the two ExecutePlugin overloads. The overload that takes parameters parses a semicolon
 * list of name=value pairs into PluginParams before the lookup. Both overloads execute a proxy
 * only when it is found and loaded, and log an error otherwise.
 */
using System;
using EuphonyApi;

namespace Euphony
{
	public class CommandLineHandler
	{
		public CommandLineHandler()
		{
		}

		public void HandleCommandLine(string commandLine)
		{			
			string[] args = ParseCommandLine(commandLine);
			// A single token, including the one empty entry ParseCommandLine returns for an empty
			// line, carries no command, so nothing runs.
			if(args.Length == 1)
				// no command line args to parse
				return;

			string param;
			
			param = args[1];
			// Only args[1] is read as a command; anything unrecognised falls to default and is
			// ignored without logging.
			switch(param)
			{	
				case "--execute-plugin":
				{				
					if(args.Length < 3)
						break;

					string pluginName = args[2];
					string pluginParams = "";
					bool execWithParams = false;
					
					// Scanning continues after a match, so when --plugin-params appears more than
					// once the last one followed by a value wins; a trailing --plugin-params with
					// nothing after it is ignored.
					for(int i = 3; i < args.Length; i++)
					{
						if(args[i] == "--plugin-params" && i + 1 < args.Length)
						{
							execWithParams = true;
							pluginParams = args[i+1];
						}
					}
					
					if(execWithParams)
						this.ExecutePlugin(pluginName,pluginParams);
					else
						this.ExecutePlugin(pluginName);
					
					break;
				}
					
				default:
					break;
			}
		}

		private void ExecutePlugin(string pluginName, string parameters)
		{
			PluginParams pluginParams = new PluginParams();			
			// Example: "a=1;;b=2;c" gives a=1, b=2 and c, with the empty entry dropped by
			// RemoveEmptyEntries; a and b are added, and c logs an error.
			string[] paramSplit = parameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			
			if(paramSplit.Length > 0)
			{
				for(int i = 0;  i < paramSplit.Length; i++)
				{
					string[] singleParam = paramSplit[i].Split('=');
					// Exactly two parts are required, so a value containing '=', such as "x=y=z",
					// is logged and skipped rather than split.
					if(singleParam.Length == 2)
					{
						// name value match found
						string nameMatch = singleParam[0];
						string valueMatch = singleParam[1];
						
						System.Console.WriteLine("Parameter found, Name: '{0}', Value: '{1}'", nameMatch, valueMatch);
						
						pluginParams.Add(nameMatch,valueMatch);
					}
					else
					{
						Core.Instance.Logger.Error( "error in parameters '{0}'",parameters);
					}
				}
			}
			else
			{
				Core.Instance.Logger.Warn( "plugin parameters empty '{0}'",parameters);
			}
			
			IPluginProxy proxy = Core.Instance.PluginProxies.GetProxyByName(pluginName);
			if(proxy != null)
			{
				if(proxy.Loaded)
				{					
					proxy.Execute(pluginParams);
				}
				else
				{
					Core.Instance.Logger.Error( "plugin '{0}' found but not loaded",pluginName);
				}
			}
			else
			{
				Core.Instance.Logger.Error( "plugin '{0}' not found",pluginName);
			}
		}
		private void ExecutePlugin(string pluginName)
		{
			IPluginProxy proxy = Core.Instance.PluginProxies.GetProxyByName(pluginName);
			if(proxy != null)
			{
				if(proxy.Loaded)
				{					
					proxy.Execute();
				}
				else
				{
					Core.Instance.Logger.Error( "plugin '{0}' found but not loaded",pluginName);
				}
			}
			else
			{
				Core.Instance.Logger.Error( "plugin '{0}' not found",pluginName);
			}
		}
		
		/// <summary>
		/// Splits on spaces outside double quotes and keeps a quoted run whole, with its spaces and
		/// without the quotes. A closing quote and the end of input both emit the current text even
		/// when it is empty, so a "b c" yields a, b c and a trailing empty entry.
		/// </summary>
		private string[] ParseCommandLine(string commandLine)
		{			
			System.Collections.ArrayList strList = new System.Collections.ArrayList();
			bool collectsymbols = false;
			string match = string.Empty;
						
			commandLine = commandLine.Trim();
			
			for(int i = 0; i < commandLine.Length; i++)
			{
				char c = commandLine[i];
				if(c == ' ')
				{
					if(collectsymbols)
					{
						match += c;
					}
					else
					{
						if(match.Length > 0)
						{
							strList.Add(match);						
							match = string.Empty;						
						}
					}
				}
				else if(c == '"')
				{
					if(collectsymbols)
					{
						// if quote symbol and already in quote mode, close quote mode
						strList.Add(match);
						match = string.Empty;
						collectsymbols = false;
					}
					else
					{
						collectsymbols = true;
					}
				}
				else
				{
					match += c;
				}
			}
			
			strList.Add(match);

			string[] matches = new string[strList.Count];
			
			for(int i = 0; i < strList.Count; i++)
			{
				matches[i] = (string)strList[i];
			    System.Console.WriteLine("Match: '{0}'", strList[i]);
			}
		    
			return matches;
		}

		private string[] ParseCommandLineRegex(string commandLine)
		{
			System.Collections.ArrayList strList = new System.Collections.ArrayList();
			
			System.Console.WriteLine("Parsing: {0}", commandLine);

			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"(?>""[^""]*"")|(?> [^ ]*$?)", System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
			
			System.Text.RegularExpressions.MatchCollection ms = r.Matches(commandLine);
			
			foreach(System.Text.RegularExpressions.Match m in ms)
			{
				System.Console.WriteLine("Match: {0}", m.Value);
			}
			
			string[] s = new string[strList.Count];
			for(int i = 0; i < strList.Count; i++)
			{
				s[i] = (string)strList[i];
			}

			return s;
		}
	}
}
