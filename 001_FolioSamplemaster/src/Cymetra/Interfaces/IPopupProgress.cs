/*
 * Contract for a progress popup with title, detail text, progress value and mode;
 * ShowWhileExecutingEx takes a second action, finishedMethod, besides the one to run.
 */
using System;

namespace Cymetra.Interfaces
{
	public interface IPopupProgress
	{
		string TitleText { get; set; }

		string DetailText { get; set; }

		float Progress { get; set; }

		PopupProgressMode Mode { get; set; }

		bool IsVisible { get; }

		void Show(bool animate);

		void Hide(bool animate);

		void ShowWhileExecuting(Action method, bool animated);

		void ShowWhileExecutingEx(Action method, Action finishedMethod, bool animated);
	}

	public enum PopupProgressMode
	{
	}
}
