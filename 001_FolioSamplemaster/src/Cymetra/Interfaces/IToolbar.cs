/*
 * Contract for a toolbar whose whole button array is replaced or cleared.
 */
namespace Cymetra.Interfaces
{
	public interface IToolbar
	{
		ToolbarButton[] Items { get; }

		void SetItems(ToolbarButton[] items, bool animate);

		void ClearItems();
	}

	public class ToolbarButton
	{
	}
}
