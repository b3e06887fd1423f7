/*
 * A string key/value store for settings, with typed getters that fall back to a default when a key
 * is missing or won't parse. The dictionary is created lazily on the first Set, SetAsFile or copy,
 * so every reader checks for null first. File entries live under a "OPTION-FILE-" key prefix, and
 * ToJSON turns the whole set into a JSON object for a web view. Parserbase.LoadOptions fills it
 * from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymetra;
using Cymetra.UI;

namespace Cyvetix.ContentParsers
{
	public class OptionsList
	{
		/// <summary>
		/// Stays null until the first Set, SetAsFile, or a copy from a non-empty list.
		/// </summary>
		Dictionary<string,string> _options;

		public OptionsList ()
		{
		}

		/// <summary>
		/// Copies into a new dictionary, so a later Set on either list leaves the other one
		/// unchanged.
		/// </summary>
		public OptionsList(OptionsList options)
		{
			// copy the raw dictionary
			if (options != null && options._options != null) {
				this._options = new Dictionary<string, string> ();
				foreach (var opt in options._options) {
					this._options.Add (opt.Key, opt.Value);
				}
			}
		}

		/// <summary>
		/// For passing settings to the WebView
		/// </summary>
		/// <returns>The json.</returns>
		public string ToJSON(Color captionColor)
		{
			// With no dictionary, the result is "{}" and has no button-color entry.
			if (_options == null) {
				return "{}";
			}

			// Keys escape backslashes and double quotes. Values double their backslashes, turn
			// tab, CR and LF into spaces, and turn double quotes into single ones. For example,
			// key k with value a"b becomes "k": "a'b". The Join over one element yields the value
			// itself.
			var list = _options.Select (d => string.Format ("\"{0}\": \"{1}\"", d.Key.Replace("\\", "\\\\").Replace("\"", "\\\""), string.Join(",",new string[] { d.Value.Replace("\\", "\\\\").Replace("\t"," ").Replace("\r", " ").Replace("\n", " ").Replace("\"", "'") }))).ToList();

			var color = captionColor.ToCssString();
			// Added after the options, so a stored "button-color" key would appear twice in the
			// output.
			list.Add("\"button-color\":\"" + color + "\"");

			return "{" + string.Join (",", list) + "}";
		}

		public string[] Keys { 
			get {
				if (_options == null) {
					return new string[]{ };
				}

				return _options.Keys.ToArray ();
			} 
		}

		/// <summary>
		/// Clear everything.
		/// </summary>
		public void Clear()
		{
			if (_options != null) {
				// Keeps the dictionary, so Keys returns an empty array either way.
				this._options.Clear ();
			}
		}

		/// <summary>
		/// Set an option.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void Set(string key, string value)
		{
			if (_options == null) {
				_options = new Dictionary<string, string> ();
			}

			// Overwrites an existing key instead of adding it, which would throw on a duplicate.
			if (_options.ContainsKey (key)) {
				_options [key] = value;
			} else {
				_options.Add (key, value);
			}
		}

		public bool Has(string key)
		{
			if (_options == null) {
				return false;
			}

			return _options.ContainsKey (key);
		}

		/// <summary>
		/// Gets an option a string.
		/// </summary>
		/// <returns>The as.</returns>
		/// <param name="key">Key.</param>
		/// <param name="def">Def.</param>
		public string GetAsString(string key, string def = "")
		{
			// A stored empty string is returned as it is; def applies only when the key is absent.
			if (!Has (key)) {
				return def;
			}

			return _options [key];
		}

		public int GetAsInt(string key, int def = 0)
		{
			if (!Has (key)) {
				return def;
			}

			int result;

			// Text that won't parse, such as "12px", falls back to def.
			if (int.TryParse (_options [key], out result)) {
				return result;
			}

			return def;
		}

		public bool GetAsBool(string key, bool def = false)
		{
			if (!Has (key)) {
				return def;
			}

			bool result;

			// bool.TryParse accepts only "true" or "false", ignoring case, so "1" or "yes" gives
			// def.
			if (bool.TryParse (_options [key], out result)) {
				return result;
			}

			return def;
		}

		/// <summary>
		/// The default is taken as a double and cast to float on both fallback paths, with 1 as the
		/// default default.
		/// </summary>
		public float GetAsFloat(string key, double def = 1)
		{
			if (!Has (key)) {
				return (float)def;
			}

			float result;

			// float.TryParse uses the current culture, so the decimal separator it accepts depends
			// on the device settings.
			if (float.TryParse (_options [key], out result)) {
				return result;
			}

			return (float)def;
		}

		public Color GetAsColor(string key, Color def)
		{
			if (!Has (key)) {
				return def;
			}

			return Parsing.TryParseColor(_options [key], def);
		}

		public Rectangle GetAsRectangle(string key, Rectangle def = null)
		{
			// A null def becomes Rectangle.Empty before both the missing-key path and the parse
			// path.
			if (def == null) {
				def = Rectangle.Empty;
			}

			if (!Has (key)) {
				return def;
			}

			return Parsing.TryParseFrame(_options [key], def);
		}

		/// <summary>
		/// Sets a property to be a file, the option is automatically prepended with "OPTION-FILE"
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="file">File.</param>
		public void SetAsFile(string key, string file)
		{
			if (this._options == null) {
				this._options = new Dictionary<string, string> ();
			}

			// For example, key "logo" is stored as "OPTION-FILE-logo", so Has("logo") is false
			// while HasFile("logo") is true.
			Set ("OPTION-FILE-" + key, file);
		}

		public bool HasFile(string key)
		{
			if (_options == null) {
				return false;
			}

			return _options.ContainsKey ("OPTION-FILE-" + key);
		}

		public string GetAsFile(string key, string def = "")
		{
			return GetAsString ("OPTION-FILE-" + key, def);
		}

		/// <summary>
		/// Returns this so checks can be chained, for example Require("a").Require("b").
		/// </summary>
		public OptionsList Require(string key)
		{
			if(!this.Has(key)) {
				throw new Exception(string.Format ("Required field '{0}' missing", key));
			}

			return this;
		}
	}
}
