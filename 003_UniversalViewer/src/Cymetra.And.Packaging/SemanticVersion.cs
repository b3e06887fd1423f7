/*
 * Parses a version string into its dot-separated numbers and compares versions by those numbers
 * only, padding the shorter list with zeros. The constructor keeps the trimmed text for ToString
 * and the numbers for Compare, which backs Equals, ==, !=, > and <. GetHashCode drops trailing
 * zeros, so versions that compare equal, such as 1.2 and 1.2.0, hash the same.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Cymetra.And.Packaging
{
	/// <summary>
	/// A package version "major.minor.patch" (any count of numeric parts; a "-" or "+" suffix is not compared), ordered by its numbers.
	/// </summary>
	public class SemanticVersion
	{
		private readonly string _text;
		private readonly int[] _numbers;

		public SemanticVersion(string version)
		{
			if (string.IsNullOrWhiteSpace(version))
			{
				throw new ArgumentException("A version is required", "version");
			}

			_text = version.Trim();
			// Only the part before the first '-' or '+' is parsed, and NumberStyles.None rejects
			// signs and spaces, so "1.x" or "1..2" throws FormatException; "2.10.1-beta" gives {2,
			// 10, 1}.
			_numbers = _text.Split('-', '+')[0].Split('.')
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
			int hash = 0;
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

		/// <summary>
		/// Both operands must be non-null here and in &lt;, since Compare reads their numbers
		/// directly.
		/// </summary>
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
				// For 1.2 against 1.2.1, the first two steps are equal, and at i = 2 the 0 that
				// pads 1.2 is compared with 1, giving -1.
				int result = (i < a._numbers.Length ? a._numbers[i] : 0).CompareTo(i < b._numbers.Length ? b._numbers[i] : 0);
				if (result != 0)
				{
					return result;
				}
			}

			return 0;
		}
	}
}
