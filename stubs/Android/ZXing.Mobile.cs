// Stand-in for ZXing.Net.Mobile's camera scanner (no camera here): Scan returns the result the host gives.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using ZXing;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions
	{
		public List<BarcodeFormat> PossibleFormats { get; set; }
		public bool? AutoRotate { get; set; }
	}

	public class MobileBarcodeScanner
	{
		/// <summary>What the next Scan returns (taken by it); null answers as a cancelled scan.</summary>
		public static Result NextResult { get; set; }

		public bool UseCustomOverlay { get; set; }
		public View CustomOverlay { get; set; }

		public static void Initialize(Application application)
		{
		}

		public static void Uninitialize(Application application)
		{
		}

		public Task<Result> Scan(MobileBarcodeScanningOptions options)
		{
			Result result = NextResult;
			NextResult = null;
			return Task.FromResult(result);
		}

		public void ToggleTorch()
		{
		}

		public void AutoFocus()
		{
		}

		public void Cancel()
		{
		}
	}
}
