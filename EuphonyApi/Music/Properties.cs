/*
 * Stores named values on entities and on the music, and reads them as typed values. A container
 * keeps at most one property per name, ignoring case. A plain property holds its value; a linked
 * one reads it from a file on each access. PropertyController looks a name up in a container first
 * and falls back to the default of a registered description.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace EuphonyApi.Music
{
	public interface IPropertyContainer
	{
		ICollection Properties { get; }
		void SetProperty(Property property);
		Property GetProperty(string name);
		bool HasProperty(string name);
		void RemoveProperty(string name);
		void ClearProperties();
	}

	/// <summary>
	/// named properties; names match without regard to case
	/// </summary>
	public class PropertyContainer : IPropertyContainer
	{
		/// <summary>
		/// Kept in insertion order; a replaced property moves to the end.
		/// </summary>
		private ArrayList _properties = new ArrayList();

		public ICollection Properties
		{
			get { return _properties; }
		}

		/// <summary>
		/// Removes any property with the same name first, so Set "Length"=3 then "LENGTH"=4 leaves
		/// one property, named "LENGTH", with value 4.
		/// </summary>
		public void SetProperty(Property property)
		{
			RemoveProperty(property.Name);
			_properties.Add(property);
		}

		// null when not set
		public Property GetProperty(string name)
		{
			// Returns the first match; the compare ignores case, so "length" finds "Length".
			foreach (Property p in _properties)
			{
				if (string.Compare(p.Name, name, true) == 0) return p;
			}
			return null;
		}

		public bool HasProperty(string name)
		{
			return GetProperty(name) != null;
		}

		public void RemoveProperty(string name)
		{
			// When nothing matches, GetProperty returns null and ArrayList.Remove does nothing, so
			// removing a missing name is harmless.
			_properties.Remove(GetProperty(name));
		}

		public void ClearProperties()
		{
			_properties.Clear();
		}
	}

	public class Property
	{
		private string _name;
		private object _value;

		public Property(string name, object value)
		{
			_name = name;
			_value = value;
		}

		public string Name
		{
			get { return _name; }
		}

		public virtual object Value
		{
			get { return _value; }
		}

		public virtual bool IsLinked
		{
			get { return false; }
		}
	}

	public class StaticProperty : Property
	{
		public StaticProperty(string name, object value)
			: base(name, value)
		{
		}
	}

	/// <summary>
	/// a property whose value is the text of a file
	/// </summary>
	public class LinkedProperty : Property
	{
		private FileInfo _resource;

		public LinkedProperty(string name, FileInfo resource)
			: base(name, null)
		{
			_resource = resource;
		}

		public FileInfo Resource
		{
			get { return _resource; }
		}

		public override object Value
		{
			// Reads the whole file with code page 1252 on every access, so changes to the file
			// show through, and a missing or unreadable file throws from Value.
			get { return File.ReadAllText(_resource.FullName, Encoding.GetEncoding(1252)); }
		}

		public override bool IsLinked
		{
			get { return true; }
		}
	}

	public class PropertyDescription
	{
		private string _name;
		private Type _type;
		private object _defaultValue;

		public PropertyDescription(string name, Type type, object defaultValue)
		{
			_name = name;
			_type = type;
			_defaultValue = defaultValue;
		}

		public string Name
		{
			get { return _name; }
		}

		public Type Type
		{
			get { return _type; }
		}

		public object DefaultValue
		{
			get { return _defaultValue; }
		}
	}

	/// <summary>
	/// reads properties as their described type, falling back to the description's default
	/// </summary>
	public class PropertyController
	{
		/// <summary>
		/// Keys ignore case, so descriptions and lookups match the way PropertyContainer matches
		/// names; adding a description with an existing name replaces it.
		/// </summary>
		private Hashtable _descriptions = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public void AddDescription(PropertyDescription description)
		{
			_descriptions[description.Name] = description;
		}

		private object GetValue(IPropertyContainer container, string name)
		{
			// A property that is set wins even when its value is null; the default is used only
			// when no property of that name exists.
			if (container.HasProperty(name)) return container.GetProperty(name).Value;

			PropertyDescription description = (PropertyDescription)_descriptions[name];
			// When neither a property nor a description exists, the result is null.
			return description == null ? null : description.DefaultValue;
		}

		public int GetInt(IPropertyContainer container, string name)
		{
			// A string value such as "12" converts to 12; a null from GetValue gives 0; text that
			// is not a number throws FormatException.
			return Convert.ToInt32(GetValue(container, name));
		}

		public string GetString(IPropertyContainer container, string name)
		{
			return Convert.ToString(GetValue(container, name));
		}

		public void Set(IPropertyContainer container, Property property)
		{
			container.SetProperty(property);
		}
	}

	/// <summary>
	/// names of the properties the core describes
	/// </summary>
	public class PropertyName
	{
		public const string NUM_ALBUMS = "NumAlbums";
		/// <summary>
		/// Both names hold the same string and so read and write the same property; the same holds
		/// for TRACKS and nTracks.
		/// </summary>
		public const string ALBUMS = NUM_ALBUMS;
		public const string TRACKS = "NumTracks";
		public const string nTracks = TRACKS;
		public const string length = "Length";
		public const string defaultPicture = "DefaultPictureName";
		public const string coverPicture = "DefaultPicture";
	}
}
