// Stand-in for Android.Text (no Android SDK here): spannable text that keeps its plain text and its spans.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence
	{
		int Length();
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
	}

	[Flags]
	public enum SpanTypes
	{
		ExclusiveExclusive = 0x21,
	}

	public class SpannableString : Java.Lang.Object, ISpannable
	{
		readonly string m_text;
		readonly List<Span> m_spans = new List<Span>();

		public SpannableString(string source)
		{
			m_text = source ?? "";
		}

		public IReadOnlyList<Span> Spans { get { return m_spans; } }

		public int Length()
		{
			return m_text.Length;
		}

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			m_spans.Add(new Span(what, start, end));
		}

		public override string ToString()
		{
			return m_text;
		}

		public class Span
		{
			public Span(Java.Lang.Object what, int start, int end)
			{
				What = what;
				Start = start;
				End = end;
			}

			public Java.Lang.Object What { get; private set; }
			public int Start { get; private set; }
			public int End { get; private set; }
		}
	}

	public static class Html
	{
		// The text of the HTML (line breaks for <br> and paragraph ends, tags dropped, entities decoded); its styling is not kept.
		public static ISpanned FromHtml(string source)
		{
			string text = Regex.Replace(source ?? "", @"<br\s*/?>|</p\s*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", "");
			return new SpannableString(WebUtility.HtmlDecode(text));
		}
	}

	public static class TextUtils
	{
		public enum TruncateAt
		{
			Start = 0,
			Middle = 1,
			End = 2,
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public string Text { get; set; }
	}
}
