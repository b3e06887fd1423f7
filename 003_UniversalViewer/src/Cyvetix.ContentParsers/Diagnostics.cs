/*
 * Collects parser messages in memory as formatted text, each tagged Info or Warning, and also
 * keeps a running count of warnings. Messages are formatted with string.Format when written.
 */
using System;
using System.Collections.Generic;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Neither write method produces All, and ToString prints "WARNING" for any level other than
	/// Info.
	/// </summary>
	public enum DiagnosticLevel
	{
		Info,
		Warning,
		All
	}

	public class DiagnosticsItem
	{
		public DiagnosticsItem(string text, DiagnosticLevel level)
		{
			this.Level = level;
			this.Text = text;
		}

		public DiagnosticLevel Level { get; set; }
		public string Text { get; set; }

		public override string ToString ()
		{
			return string.Format ("{0}: {1}", (this.Level== DiagnosticLevel.Info ? "INFO" : "WARNING"), this.Text);
		}
	}

	public class Diagnostics
	{
		public Diagnostics()
		{
			this.Items = new List<DiagnosticsItem> ();
			this.Warnings = 0;
			// Set only when the object is built; nothing in this class updates it later.
			LastScanned = DateTime.Now;
		}

		public DateTime LastScanned { get; private set; }

		public void WriteInfo(string format, params object[] args)
		{
			// string.Format throws a FormatException if the format refers to more arguments than
			// are given.
			var text = string.Format(format, args);
			this.Items.Add(new DiagnosticsItem(text, DiagnosticLevel.Info));
		}

		public void WriteWarning(string format, params object[] args)
		{
			var text = string.Format(format, args);
			this.Items.Add(new DiagnosticsItem(text, DiagnosticLevel.Warning));
			// Warnings equals the number of items added through WriteWarning, since Items has a
			// private setter.
			this.Warnings++;
		}

		public List<DiagnosticsItem> Items { get; private set; }
		public int Warnings { get; private set;}
	}

}
