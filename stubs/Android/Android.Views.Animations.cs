// Stand-in for Android.Views.Animations (no Android SDK here): nothing moves; a started animation runs at once, raising start then end.
using System;
using Android.Content;

namespace Android.Views.Animations
{
	public interface IInterpolator
	{
	}

	public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
	{
	}

	public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
	}

	public class Animation : Java.Lang.Object
	{
		IAnimationListener m_listener;

		public long Duration { get; set; }
		public bool FillAfter { get; set; }
		public IInterpolator Interpolator { get; set; }

		public event EventHandler<AnimationStartEventArgs> AnimationStart;
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		public void SetAnimationListener(IAnimationListener listener)
		{
			m_listener = listener;
		}

		/// <summary>
		/// Start and end are called at once, one after the other, with no repeat, unlike Android,
		/// which calls them across the Duration as the animation runs.
		/// </summary>
		internal void Play()
		{
			if (m_listener != null)
			{
				m_listener.OnAnimationStart(this);
			}
			if (AnimationStart != null)
			{
				AnimationStart(this, new AnimationStartEventArgs(this));
			}
			if (m_listener != null)
			{
				m_listener.OnAnimationEnd(this);
			}
			if (AnimationEnd != null)
			{
				AnimationEnd(this, new AnimationEndEventArgs(this));
			}
		}

		public interface IAnimationListener
		{
			void OnAnimationStart(Animation animation);
			void OnAnimationRepeat(Animation animation);
			void OnAnimationEnd(Animation animation);
		}

		public class AnimationStartEventArgs : EventArgs
		{
			public AnimationStartEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}

		public class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}
	}

	public class AlphaAnimation : Animation
	{
		/// <summary>
		/// The alpha values are ignored here, unlike Android, which fades between them.
		/// </summary>
		public AlphaAnimation(float fromAlpha, float toAlpha)
		{
		}
	}

	public class TranslateAnimation : Animation
	{
		public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
		{
		}
	}

	public static class AnimationUtils
	{
		// The animation's look (read from res/anim) does not matter to a stand-in where nothing moves.
		public static Animation LoadAnimation(Context context, int id)
		{
			return new Animation();
		}
	}
}
