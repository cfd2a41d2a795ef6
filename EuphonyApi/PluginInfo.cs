/*
 * Holds a plugin's self-description as loose key-value pairs, read back as text or a boolean with
 * a caller default, plus the descriptions of the parameters a plugin takes and the named parameter
 * values passed to one run.
 */
using System;
using System.Collections;

namespace EuphonyApi
{
	/// <summary>
	/// name, version and the supports_* flags a plugin describes itself with
	/// </summary>
	public class PluginInfo
	{
		private Hashtable _values = new Hashtable();

		public void Add(string key, object value)
		{
			// Adding under an existing key overwrites the value.
			_values[key] = value;
		}

		public string GetString(string key, string defaultValue)
		{
			object value = _values[key];
			return value == null ? defaultValue : value.ToString();
		}

		public bool GetBool(string key, bool defaultValue)
		{
			object value = _values[key];
			// Convert.ToBoolean accepts a bool or the text "true" or "false" in any case; other
			// text throws FormatException.
			return value == null ? defaultValue : Convert.ToBoolean(value);
		}

		public PluginInfo DeepCopy()
		{
			PluginInfo copy = new PluginInfo();
			// Hashtable.Clone copies the table but not its values, so the copy gets its own key
			// set while the stored objects are shared with the original.
			copy._values = (Hashtable)_values.Clone();
			return copy;
		}
	}

	public class ParamDescription
	{
		private string _name;
		private string _description;

		public ParamDescription(string name, string description)
		{
			_name = name;
			_description = description;
		}

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public ParamDescription Clone()
		{
			return new ParamDescription(_name, _description);
		}
	}

	/// <summary>
	/// the named values given with --plugin-params
	/// </summary>
	public class PluginParams
	{
		private Hashtable _params = new Hashtable();

		public void Add(string name, string value)
		{
			// Giving a name again overwrites its earlier value.
			_params[name] = value;
		}

		// null when not given
		public string this[string name]
		{
			get { return (string)_params[name]; }
		}
	}
}
