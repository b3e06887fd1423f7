/*
 * A two-member enum; Zero has underlying value 0 and One 1.
 */
namespace Cyvetix.Ios
{
	public enum Version
	{
		Zero,
		One
	}
}
