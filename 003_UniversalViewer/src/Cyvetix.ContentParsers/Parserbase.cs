/*
 * Shared helpers for XML-based parsers. They read attributes and child text with a required flag
 * and a default, convert strings to typed values, list child elements, and build file or directory
 * paths under a data root. Missing required values throw a plain Exception with a message, which
 * subclasses catch and write into Diagnostics. When CaseInsensitiveFileSystem is set, relative
 * path values are lowercased before they are combined. Path here is Cymetra.FileSystem.Path, not
 * System.IO.Path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using Cymetra;
using System.ComponentModel;
using Path = Cymetra.FileSystem.Path;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Dispose does nothing here; subclasses can override it.
	/// </summary>
	public class Parserbase : IDisposable
	{
		public Diagnostics Diagnostics { get; private set; }
		/// <summary>
		/// False by default, in which case Lower returns paths as written.
		/// </summary>
		public bool CaseInsensitiveFileSystem{ get; set; }

		/// <summary>
		/// Written by TrackParsingBegin and read by GetParsingName, and stays "unknown" until
		/// TrackParsingBegin is called.
		/// </summary>
		private string _parsingName = "unknown";

		public Parserbase() : this(new Diagnostics())
		{
		}

		public Parserbase(Diagnostics diagnostics)
		{
			this.Diagnostics = diagnostics;
			this.CaseInsensitiveFileSystem = false;
		}

		public void UseDiagnostics(Diagnostics diagnostics)
		{
			// A null argument is ignored, so this method never sets Diagnostics to null.
			if (diagnostics != null) {
				this.Diagnostics = diagnostics;
			}
		}

		protected virtual void TrackParsingBegin(string name)
		{
			this._parsingName = name;
		}

		protected string GetParsingName()
		{
			return this._parsingName;
		}

		/// <summary>
		/// A missing key and an empty value both take def. A required option throws only if def is
		/// also empty; for example, {"w": ""} with def "10" gives "10".
		/// </summary>
		public string GetOption(Dictionary<string, string> options, string key, bool required, string def = "")
		{
			string value = "";

			if (options.ContainsKey (key)) {
				value = options [key];
			}

			if (string.IsNullOrEmpty (value)) {
				value = def;
			}

			if (required && string.IsNullOrEmpty(value)) {
				throw new Exception(string.Format ("Requires missing option '{0}'", key));
			}

			return value;
		}

		public string LoadAttribute(XElement item, string key, string attribute, bool required, string def = "")
		{
			// Reads the attribute from the first child named key. With no such child, def is used,
			// and it throws if required and def is empty.
			var child = item.Elements (key).FirstOrDefault ();
			if (child != null) {
				return this.LoadAttribute (child, attribute, required, def);
			}

			var value = def;

			if (required && string.IsNullOrEmpty(value)) {
				throw new Exception(string.Format ("Requires missing attribute '{0}'", attribute));
			}

			return value;
		}

		public int LoadAttributeAsInt(XElement item, string attribute, bool required, int def = 0)
		{
			int value;

			if(int.TryParse(LoadAttribute(item, attribute, required, def.ToString ()), out value)) {
				return value;
			}

			return def;
		}

		public bool LoadAttributeAsBool(XElement item, string attribute, bool required, bool def = false)
		{
			bool value;

			if(bool.TryParse(LoadAttribute(item, attribute, required, def.ToString ()), out value)) {
				return value;
			}

			return def;
		}

		public string LoadAttribute(XElement item, string attribute, bool required = true, string def = "")
		{
			string value = "";

			// Compares the XName with a string, which matches only attributes with no namespace.
			var attr = item.Attributes ().Where (a => a.Name == attribute).FirstOrDefault ();
			if (attr != null) {
				value = attr.Value;
			}

			// An empty attribute value is treated the same as a missing one.
			if (string.IsNullOrEmpty (value)) {
				value = def;
			}

			if (required && string.IsNullOrEmpty(value)) {
				throw new Exception(string.Format ("Requires missing attribute '{0}'", attribute));
			}

			return value;
		}

		public string LoadChildValue(XElement item, string key, bool required = true, string def = "")
		{
			string value = "";

			// With a null item, value stays empty and def is not applied, so a required call
			// throws and an optional one returns "".
			if(item != null) {
				var child = item.Elements (key).FirstOrDefault ();

				if (child != null) {
					value = child.Value;
				}

				if (string.IsNullOrEmpty(value)) {
					value = def;
				}
			}

			if (required && string.IsNullOrEmpty(value)) {
				throw new Exception(string.Format ("Requires missing child value '{0}'", key));
			}

			return value;
		}

		public T LoadChildValue<T>(XElement item, string key, bool required, T def = default(T))
		{
			// def goes through ToString as the text default, then back through Convert, which also
			// uses it as the fallback.
			return Convert<T> (this.LoadChildValue (item, key, required, (def != null ? def.ToString() : "")), def);
		}

		public T LoadAttribute<T>(XElement item, string attribute, bool required, T def = default(T))
		{
			return Convert<T> (this.LoadAttribute (item, attribute, required, (def != null ? def.ToString() : "")), def);
		}

		public T LoadChildAttribute<T>(XElement item, string key, string attribute, bool required, T def=default(T))
		{
			var child = item.Element (key);
			if (child != null) {
				var value = this.LoadAttribute (child, attribute, required, (def != null ? def.ToString() : ""));
				return Convert<T> (value, def);
			} else if(required) {
				throw new Exception(string.Format ("Requires missing child value '{0}'", key));
			}

			// A missing optional child returns def directly, without any conversion.
			return def;
		}

		/// <summary>
		/// Handles bool, double, DateTime and int by type name, and other types through a
		/// TypeDescriptor converter. For bool, double and int, TryParse failure yields false, 0.0
		/// or 0 rather than def; Convert&lt;int&gt;("abc", 5) gives 0. Exceptions are caught,
		/// written to the console, and def is returned.
		/// </summary>
		private T Convert<T>(string input, T def)
		{
			try
			{
				var type = typeof(T);

				if (type.Name.Equals ("Boolean")) {
					var b = false;
					bool.TryParse (input, out b);
					return (T)(object)b;
				} else if (type.Name.Equals ("Double")) {
					var d = 0.0;
					double.TryParse(input, out d);
					return (T)(object)d;
				} else if (type.Name.Equals ("DateTime")) {
					// Expects a date and time split by 'T', or failing that by a space: three '-'
					// parts, then three ':' parts after any 'Z' is removed. The seconds part must
					// be present, but the DateTime is built with 0 seconds.
					var datetime = input.Split (new char[]{ 'T' });

					if (datetime.Length != 2) {
						// attempt space version instead
						datetime = input.Split (new char[]{ ' ' });
						if (datetime.Length != 2) {
							return (T)(object)null;
						}
					}

					var date = datetime [0].Split (new char[] { '-' });
					if (date.Length != 3) {
						return (T)(object)null;
					}

					var time = datetime [1].Replace ("Z", "").Split (new char[]{ ':' });
					if (time.Length != 3) {
						return (T)(object)null;
					}

					return (T)(object)new DateTime (int.Parse (date [0]), int.Parse (date [1]), int.Parse (date [2]),
						int.Parse (time [0]), int.Parse (time [1]), 0);
				} else if (type.Name.Equals ("Int32")) {
					var i = 0;
					int.TryParse (input, out i);
					return (T)(object)i;
				}

				// Types other than the four above fall back to the component-model converter for
				// T.
				var converter = TypeDescriptor.GetConverter(typeof(T));
				if (converter != null) {
					return (T)converter.ConvertFromString (input);
				}
			}
			catch (Exception ex) {
				Console.WriteLine ("Convert exception: " + ex.Message);
			}

			return def;
		}

		public IEnumerable<XElement> TryParseItems(XElement item, string type, bool required = true)
		{
			if (item != null) {
				var children = item.Elements (type);

				// Count() enumerates the children once. An empty set throws when required, and
				// otherwise becomes an empty sequence.
				if (children == null || children.Count () == 0) {
					if (required) {
						throw new Exception(string.Format ("Does not contain any '{0}'", type));
					}

					// return nothing
					return Enumerable.Empty<XElement>();
				}

				// Returns the lazy Elements query, which is evaluated again when the caller
				// iterates it.
				return children;
			} else if (required) {
				throw new Exception(string.Format ("Invalid root node for type '{0}'", type));
			}

			// return nothing
			return Enumerable.Empty<XElement>();
		}

		/// <summary>
		/// Lowercases val when CaseInsensitiveFileSystem is set (root is not lowercased) and strips
		/// one leading slash or backslash from root and from val. It then combines rootPath, root
		/// and val and turns backslashes into forward slashes. For example, root "/img" and val
		/// "\x.png" are combined as rootPath, "img", "x.png". The full path is returned whether or
		/// not the directory exists; required only adds a throw. An empty val is returned
		/// unchanged, or throws when required.
		/// </summary>
		public string MakePathValue(string rootPath, string val, string root, bool required = false)
		{
			if (!string.IsNullOrEmpty (val)) {
				val = this.Lower (val);

				// first index back to root
				if (root.Length > 0) {
					if (root [0] == '/' || root [0] == '\\') {
						root = root.Substring (1);
					}
				}

				var full = Path.Combine (rootPath, root);

				// index to the file
				if (val.Length > 0) {
					if (val [0] == '/' || val [0] == '\\') {
						val = val.Substring (1);
					}
				}

				full = Path.Combine (full, val);
				full = CleanPath (full);

				if (Directory.Exists (full)) {
					val = full;
				} else {
					if (required) {
						throw new Exception (string.Format ("Missing path '{0}'", full));
					}

					val = full;
				}
			} else {
				if (required) {
					throw new Exception ("Missing path value");
				}
			}

			return val;
		}

		/// <summary>
		/// Same steps as MakePathValue, but checks File.Exists instead of Directory.Exists.
		/// </summary>
		public string MakeFileValue(string rootPath, string val, string root, bool required = false)
		{
			if (!string.IsNullOrEmpty (val)) {
				val = this.Lower (val);

				// first index back to root
				if (root.Length > 0) {
					if (root [0] == '/' || root [0] == '\\') {
						root = root.Substring (1);
					}
				}

				var full = Path.Combine (rootPath, root);

				// index to the file
				if (val.Length > 0) {
					if (val [0] == '/' || val [0] == '\\') {
						val = val.Substring (1);
					}
				}

				full = Path.Combine (full, val);
				full = CleanPath (full);

				if (File.Exists(full)) {
					val = full;
				} else {
					if (required) {
						throw new Exception (string.Format ("Missing path '{0}'", full));
					}

					val = full;
				}
			} else {
				if (required) {
					throw new Exception ("Missing file value");
				}
			}

			return val;
		}

		/// <summary>
		/// Clears options first, so a null item leaves the list empty. Keys are set through Set, so
		/// a repeated key keeps the last value. A missing key attribute throws partway through the
		/// loop and leaves the earlier options set.
		/// </summary>
		public int LoadOptions(XElement item, ref OptionsList options)
		{
			// clear the options list
			options.Clear();

			int numOptions = 0;

			if (item != null) {
				// parse options
				foreach (var option in this.TryParseItems(item.Element("options"), "option", false)) {
					string key = LoadAttribute (option, "key", true);
					string value = option.Value;

					options.Set (key, value);
				}
			}

			return numOptions;
		}

		public string CleanPath(string path)
		{
			// Only swaps backslashes for forward slashes; it does not collapse or resolve
			// segments.
			return path.Replace ("\\", "/");
		}

		public string Lower(string input)
		{
			if (this.CaseInsensitiveFileSystem) {
				// ToLower uses the current culture.
				return input.ToLower ();
			}

			return input;
		}

		public virtual void Dispose ()
		{
		}
	}
}
