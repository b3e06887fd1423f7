using System;
using System.Globalization;
using System.Linq;

namespace Cymetra.And.Packaging
{
	/// <summary>
	/// A package version "major.minor.patch[-prerelease][+build]" (any count of numeric parts), ordered as semantic versions.
	/// </summary>
	public class SemanticVersion
	{
		private readonly string _text;
		private readonly int[] _numbers;
		private readonly string[] _prerelease;

		public SemanticVersion(string version)
		{
			if (string.IsNullOrWhiteSpace(version))
			{
				throw new ArgumentException("A version is required", "version");
			}

			_text = version.Trim();
			string core = _text.Split('+')[0];
			int dash = core.IndexOf('-');

			_prerelease = dash < 0 ? new string[0] : core.Substring(dash + 1).Split('.');
			_numbers = (dash < 0 ? core : core.Substring(0, dash)).Split('.')
				.Select(part => int.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture))
				.ToArray();
		}

		public override string ToString()
		{
			return _text;
		}

		public override bool Equals(object obj)
		{
			var other = obj as SemanticVersion;
			return other != null && Compare(this, other) == 0;
		}

		public override int GetHashCode()
		{
			int hash = string.Join(".", _prerelease).GetHashCode();
			foreach (int number in _numbers.Reverse().SkipWhile(n => n == 0))
			{
				hash = hash * 31 + number;
			}
			return hash;
		}

		public static bool operator ==(SemanticVersion a, SemanticVersion b)
		{
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return ReferenceEquals(a, b);
			}
			return Compare(a, b) == 0;
		}

		public static bool operator !=(SemanticVersion a, SemanticVersion b)
		{
			return !(a == b);
		}

		public static bool operator >(SemanticVersion a, SemanticVersion b)
		{
			return Compare(a, b) > 0;
		}

		public static bool operator <(SemanticVersion a, SemanticVersion b)
		{
			return Compare(a, b) < 0;
		}

		private static int Compare(SemanticVersion a, SemanticVersion b)
		{
			// numeric parts, missing ones count as 0
			for (int i = 0; i < Math.Max(a._numbers.Length, b._numbers.Length); i++)
			{
				int result = (i < a._numbers.Length ? a._numbers[i] : 0).CompareTo(i < b._numbers.Length ? b._numbers[i] : 0);
				if (result != 0)
				{
					return result;
				}
			}

			// a prerelease comes before its release
			if (a._prerelease.Length == 0 || b._prerelease.Length == 0)
			{
				return b._prerelease.Length.CompareTo(a._prerelease.Length);
			}

			// prerelease identifiers: numbers by value and before words, words by ordinal text
			for (int i = 0; i < Math.Min(a._prerelease.Length, b._prerelease.Length); i++)
			{
				int x, y;
				bool xNumeric = int.TryParse(a._prerelease[i], NumberStyles.None, CultureInfo.InvariantCulture, out x);
				bool yNumeric = int.TryParse(b._prerelease[i], NumberStyles.None, CultureInfo.InvariantCulture, out y);
				int result = xNumeric && yNumeric ? x.CompareTo(y)
					: xNumeric != yNumeric ? (xNumeric ? -1 : 1)
					: string.CompareOrdinal(a._prerelease[i], b._prerelease[i]);
				if (result != 0)
				{
					return Math.Sign(result);
				}
			}
			return a._prerelease.Length.CompareTo(b._prerelease.Length);
		}
	}
}
