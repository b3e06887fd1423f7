// Stand-in for Google Analytics v3 (Com.Google.Analytics.Tracking.Android; no Google services here): records the hits sent.
using System.Collections.Generic;
using Android.Content;

namespace Com.Google.Analytics.Tracking.Android
{
	public class GoogleAnalytics
	{
		static readonly GoogleAnalytics s_instance = new GoogleAnalytics();

		public static GoogleAnalytics GetInstance(Context context)
		{
			return s_instance;
		}

		public Tracker GetTracker(string trackingId)
		{
			return new Tracker(trackingId);
		}
	}

	public class Tracker
	{
		/// <summary>Every hit sent, each its fields ("&amp;tid" is the tracker's id).</summary>
		public static readonly List<IDictionary<string, string>> Hits = new List<IDictionary<string, string>>();

		string m_trackingId;

		internal Tracker(string trackingId)
		{
			m_trackingId = trackingId;
		}

		public void Send(IDictionary<string, string> fields)
		{
			Dictionary<string, string> hit = new Dictionary<string, string>(fields);
			hit["&tid"] = m_trackingId;
			lock (Hits)
				Hits.Add(hit);
		}
	}
}
