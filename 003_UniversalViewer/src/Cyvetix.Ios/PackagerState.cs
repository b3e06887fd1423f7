/*
 * Names three installer states: idle, installing and uninstalling.
 */
namespace Cyvetix.Ios
{
	public enum PackagerState
	{
		Idle,
		Installing,
		Uninstalling
	}
}
