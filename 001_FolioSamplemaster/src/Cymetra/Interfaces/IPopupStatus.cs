/*
 * Contract for a status popup that shows text, optionally with an icon and a duration, plus
 * shortcut calls for created, action, failed and success messages.
 */
namespace Cymetra.Interfaces
{
	public interface IPopupStatus
	{
		void Hide(bool animate);

		void Show(string text);

		void Show(string text, int duration);

		void Show(string text, IconType iconType);

		void Show(string text, IconType iconType, int duration);

		void ShowCreated(string text);

		void ShowAction(string text);

		void ShowFailed(string text);

		void ShowSuccess(string text);
	}

	public enum IconType
	{
	}
}
