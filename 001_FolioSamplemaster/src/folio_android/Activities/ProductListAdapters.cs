namespace folio_android.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Norralor.Models;

    /// <summary>
    /// Product list adapter for list of subproducts
    /// -1 index is the product itself, and then the subproduct index is one greater than /
    /// the adapter index.
    /// </summary>
    public class SubProductListAdapter : BaseAdapter<ProductGroup>
    {
        /// <summary>
        /// Calling context
        /// </summary>
        private Activity m_context = null;

        /// <summary>
        /// Product with subproducts
        /// </summary>
        private Product m_product;

        /// <summary>
        /// Index of checkmark
        /// </summary>
        private int m_iCheckIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:folio_android.Activities.SubProductListAdapter" /> class.
        /// </summary>
        public SubProductListAdapter(Activity context, Product product)
            : base()
        {
            m_context = context;
            m_product = product;
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <returns>The count.</returns>
        public override int Count
        {
            get 
            {
                // One extra row sits in front of the groups for "All". With 3 groups the count is
                // 4, and with no groups the list still shows the "All" row.
                return m_product.Groups.Count + 1;
            }
        }

        /// <summary>
        /// Gets the item id.
        /// </summary>
        /// <returns>The item identifier.</returns>
        /// <param name="position">Position.</param>
        public override long GetItemId (int position)
        {
            return position;
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <returns>The view.</returns>
        /// <param name="position">Position.</param>
        public override View GetView (int position,  View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available

            if (view == null)
            {
                view = m_context.LayoutInflater.Inflate (Resource.Layout.ProductListItemEntry, null);
            }

            // Row 0 is the "All" row. Every later row maps to the group one below it, so position
            // 2 shows Groups[1].
            if (position == 0)
            {
                view.FindViewById<TextView> (Resource.Id.tvProductListItemEntry).Text = "All";
            }
            else
            {
                view.FindViewById<TextView> (Resource.Id.tvProductListItemEntry).Text = m_product.Groups [position - 1].Name;
            }

            // Visibility is set on every call, because a recycled view may still carry the check
            // state of the row it last showed.
            view.FindViewById (Resource.Id.ivProductListItemCheck).Visibility = (m_iCheckIndex == position) ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }

        /// <summary>
        /// Gets the <see cref="T:folio_android.Activities.SubProductListAdapter"/> with the specified position.
        /// </summary>
        /// <param name="position">Position.</param>
        public override ProductGroup this [int position]
        {
            get 
            {
                return m_product.Groups [position];
            }
        }

        /// <summary>
        /// Gets or sets the index of the check.
        /// </summary>
        /// <value>The index of the check.</value>
        public int Checkmark
        {
            get
            {
                return m_iCheckIndex;
            }

            set
            {
                m_iCheckIndex = value;
                // Redraws the visible rows so the old row drops its check and the new one shows
                // it. The field starts at 0, so the "All" row is checked until this is set.
                NotifyDataSetChanged ();
            }
        }
    }

    /// <summary>
    /// Product list adapter for list of products.
    /// </summary>
    public class ProductListAdapter : BaseAdapter<Product>
    {
        /// <summary>
        /// Calling context
        /// </summary>
        private Activity m_context = null;

        /// <summary>
        /// Product item array
        /// </summary>
        private Product[] m_product;

        /// <summary>
        /// Index of checkmark
        /// </summary>
        private int m_iCheckIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:folio_android.Activities.ProductListAdapter"/> class.
        /// </summary>
        public ProductListAdapter(Activity context, List<Product> items)
            : base()
        {
            m_context = context;
            // Copies the caller's list into an array. Items added to or removed from that list
            // later do not reach this adapter.
            m_product = items.ToArray();
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <returns>The count.</returns>
        public override int Count
        {
            get 
            {
                return m_product.Length;
            }
        }

        /// <summary>
        /// Gets the item id.
        /// </summary>
        /// <returns>The item identifier.</returns>
        /// <param name="position">Position.</param>
        public override long GetItemId (int position)
        {
            // The id is just the position, so it does not follow a product if the order changes.
            return position;
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <returns>The view.</returns>
        /// <param name="position">Position.</param>
        public override View GetView (int position,  View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available

            if (view == null)
            {
                view = m_context.LayoutInflater.Inflate (Resource.Layout.ProductListItemEntry, null);
            }

            view.FindViewById<TextView> (Resource.Id.tvProductListItemEntry).Text = m_product [position].Name;
            // Set on every call so a reused view never keeps a stale check. The index starts at 0,
            // so the first product shows checked until Checkmark is set.
            view.FindViewById (Resource.Id.ivProductListItemCheck).Visibility = (m_iCheckIndex == position) ? ViewStates.Visible : ViewStates.Gone;
            return view;
        }

        /// <summary>
        /// Gets the <see cref="T:folio_android.Activities.ProductListAdapter"/> with the specified position.
        /// </summary>
        /// <param name="position">Position.</param>
        public override Product this [int position]
        {
            get 
            {
                return m_product [position];
            }
        }

        /// <summary>
        /// Gets or sets the index of the check.
        /// </summary>
        /// <value>The index of the check.</value>
        public int Checkmark
        {
            get
            {
                return m_iCheckIndex;
            }

            set
            {
                m_iCheckIndex = value;
                // Redraws the list so the check moves to the new index at once.
                NotifyDataSetChanged ();
            }
        }
    }
}
