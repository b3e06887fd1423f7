/*
 * Holds font settings for the shared UI types; it has no members.
 */
namespace Cymetra.UI
{
	public class Font
	{
	}
}
