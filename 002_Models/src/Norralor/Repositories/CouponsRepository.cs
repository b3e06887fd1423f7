/*
 * Supplies coupon module items. Loading records that parsing began for the module and returns a
 * list holding one new Coupon. If that throws, it logs a warning and returns an empty list; the
 * default item is also a Coupon.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	public class CouponsRepository : ModuleItemRepository
	{
		public CouponsRepository()
		{
		}

		protected override List<ModuleItem> LoadItems(Module module)
		{
			var series = new List<ModuleItem>();

			try
			{
				// NOTE: This call MUST be synchronous
				TrackParsingBegin(module);

                series.Add(new Coupon());
			}
			catch (Exception ex)
			{
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return series;
		}

		protected override ModuleItem GetDefaultItem(Module module)
		{
		    return new Coupon();
		}
	}
}
