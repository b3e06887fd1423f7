// Stand-in for the StickyListHeaders binding (no Android SDK here): a ListView whose adapter also gives section headers.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace com.refractored.components.stickylistheaders
{
	public interface IStickyListHeadersAdapter
	{
		long GetHeaderId(int position);
		View GetHeaderView(int position, View convertView, ViewGroup parent);
	}

	public class StickyListHeadersListView : ListView
	{
		public StickyListHeadersListView(Context context) : base(context)
		{
		}
	}
}
