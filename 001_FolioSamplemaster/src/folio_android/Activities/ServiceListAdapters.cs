/*
 * Two list adapters show either a service's groups or a list of services as rows of the
 * ServiceElement layout, each row with a text label and a checkmark image. Both reuse recycled row
 * views and rewrite the label and checkmark on every GetView call. Setting Checkmark stores the
 * selected row position and asks the list to redraw, so at most one row shows its checkmark.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Java.Interop;
using Cymetra.And.Controls;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;

using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;

namespace folio_android.Activities {
	public class SubServiceListAdapter : BaseAdapter<Norralor.Models.ServiceGroup> {
	Activity m_context;
	Norralor.Models.Service m_service;
	int m_iCheckIndex;
	public SubServiceListAdapter(Activity context,Norralor.Models.Service service) {
		m_context = context;
		m_service = service;
	}
	public override long GetItemId(int position) {
		return position;
	}
	public override Norralor.Models.ServiceGroup this[int position] {
		get { return m_service.Groups[position]; }
	}
	public override int Count {
		// One extra row for the leading "All" entry, so with 3 groups Count is 4.
		get { return m_service.Groups.Count+1; }
	}
	/// <summary>
	/// Position of the checked row; it starts at 0, the "All" row, and setting it redraws the list.
	/// </summary>
	public int Checkmark {
		get { return m_iCheckIndex; }
		set { m_iCheckIndex = value;  NotifyDataSetChanged(); }
	}
	public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent) {
		var view = convertView;
		if (view == null) {
			// Inflate only when no recycled view is given; a reused view keeps its old text and
			// checkmark, so both are set below.
			view = m_context.LayoutInflater.Inflate(Resource.Layout.ServiceElement, null); ;
		}
		// Row 0 is "All" and later rows shift back by one, so position 2 shows Groups[1].
		if (position == 0)
			view.FindViewById<TextView>(Resource.Id.ElementText).Text = "All";
		else
		view.FindViewById<TextView>(Resource.Id.ElementText).Text = m_service.Groups[position-1].Name;

		view.FindViewById<ImageView>(Resource.Id.ServiceCheckmark).Visibility = m_iCheckIndex == position ? ViewStates.Visible : ViewStates.Gone;

		return view;
	}
}
	public class ServiceListAdapter : BaseAdapter<Norralor.Models.Service> {
	Activity m_context;
	Norralor.Models.Service[] m_service;
	int m_iCheckIndex;
	public ServiceListAdapter(Activity context, List<Norralor.Models.Service> items) {
		m_context = context;
		// Copies the list, so later changes to it are not shown.
		m_service = items.ToArray();
	}
	public override long GetItemId(int position) {
		return position;
	}
	public override Norralor.Models.Service this[int position] {
		get { return m_service[position]; }
	}
	public override int Count {
		get { return m_service.Length; }
	}
	public int Checkmark {
		get { return m_iCheckIndex;}
		set { m_iCheckIndex = value;  NotifyDataSetChanged(); }
	}
	public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent) {
		var view = convertView;
		if (view == null) {
			view = m_context.LayoutInflater.Inflate(Resource.Layout.ServiceElement, null); ;
		}
		view.FindViewById<TextView>(Resource.Id.ElementText).Text = m_service[position].Name;

		view.FindViewById<ImageView>(Resource.Id.ServiceCheckmark).Visibility =  m_iCheckIndex == position ? ViewStates.Visible : ViewStates.Gone;
		return view;
	}
}
}
