/*
 * Shows an image from local content storage, or fetches it from a CDN URL built from dashboard
 * metadata and the shell package key when no local file exists. Locally, each SetImage overload
 * reads the bounds first, decodes with a sample size, shrinks to the optional maximum box through
 * ScaleBitmap, and sets the bitmap. On a miss it raises StartingDownload and starts the download
 * on a worker thread. The completion handler subsamples the bytes, writes a PNG copy under
 * ContentPath, then scales and shows the image on the UI thread and raises DownloadComplete.
 * tMaxWidth and tMaxHeight stay set across later calls once given.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Webkit;
using Android.OS;
using Android.Views;
using Java.Interop;
using Java.Lang;
using System.Net;
using System.IO;
using Android.App;
using Android.Content.PM;

namespace folio_android.Controls
{
  public class WebImage : ImageView
  {
    /// <summary>
    /// StartingDownload runs on the calling thread before a fetch. DownloadComplete runs on the UI
    /// thread after a downloaded image is shown.
    /// </summary>
    public System.Action StartingDownload;
    public System.Action DownloadComplete;
    public string PartialPath = "";
    Context m_context = null;
    /// <summary>
    /// Maximum size in density-independent units; -1 in either one turns off ScaleBitmap's
    /// shrinking.
    /// </summary>
    public int tMaxHeight = -1, tMaxWidth = -1;

    public WebImage(Context context) : base(context)
    {
      Init(context, null);
    }

    public WebImage(Context context, IAttributeSet attrs) : base(context, attrs)
    {
      Init(context, attrs);
    }

    public WebImage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
      Init(context, attrs);
    }

    private void Init(Context context, IAttributeSet attrs)
    {
      // The context must be an Activity whose ApplicationContext is MyApp: the download handlers
      // cast it to Activity, and the scaling code casts its application to MyApp.
      m_context = context;
      TypedArray a = m_context.ObtainStyledAttributes(attrs, folio_android.Resource.Styleable.WebImage);
      string s = a.GetString(folio_android.Resource.Styleable.WebImage_Source);
    }

    /// <summary>
    /// Shrinks in 20% steps, keeping the aspect ratio, until both sides fit the maximum box
    /// converted to pixels by screen density. For example, 1000x500 with a 200x200 maximum at
    /// density 2 (400x400 px) goes to 800x400, 640x320, 512x256, 409.6x204.8 and then
    /// 327.68x163.84, giving 327x163.
    /// </summary>
    private Bitmap ScaleBitmap(Bitmap bmp)
    {
      if (bmp != null && tMaxWidth != -1 && tMaxHeight != -1)
      {
        double fWidth = bmp.Width;
        double fHeight = bmp.Height;

        if (fWidth > 0 && fHeight > 0)
        {
          double fMaxWidth = tMaxWidth * ((MyApp)m_context.ApplicationContext).m_metrics.Density;
          double fMaxHeight = tMaxHeight * ((MyApp)m_context.ApplicationContext).m_metrics.Density;

          if (fMaxWidth > 0 && fMaxHeight > 0)
          {
            while (fWidth > fMaxWidth || fHeight > fMaxHeight)
            {
              fWidth *= 0.8;
              fHeight *= 0.8;
            }

            Bitmap bmp2 = Bitmap.CreateScaledBitmap(bmp, (int)fWidth, (int)fHeight, false);
            // An image already inside the box may come back as the same instance, so the input is
            // recycled only when a new bitmap was made. Callers must then use only the returned
            // bitmap.
            if (bmp2 != bmp)
            {
              bmp.Recycle();
            }

            bmp = bmp2;
          }
        }
      }

      return bmp;
    }

    public void SetImage(string sImage, int iMaxWidth, int iMaxHeight)
    {
      tMaxWidth = iMaxWidth;
      tMaxHeight = iMaxHeight;
      SetImage(sImage);
    }

    public void SetImage(string sImage)
    {
      // Image paths may use backslashes; they are changed to forward slashes under ContentPath.
      string sFilePath = System.IO.Path.Combine(Norralor.Globals.ContentPath, sImage).Replace("\\", "/");

      if (File.Exists(sFilePath))
      {
        BitmapFactory.Options options = new BitmapFactory.Options();
        // The first pass reads only the dimensions. The sample size is the image width divided by
        // the screen width and truncated, so 3000 px on a 1080 px screen gives 2. A result of 0,
        // for images narrower than the screen, decodes at full size.
        options.InJustDecodeBounds = true;
        BitmapFactory.DecodeFile(sFilePath, options);
        int fScale = (int)((float)options.OutWidth / (float)((MyApp)m_context.ApplicationContext).ScreenWidth);

        options = new BitmapFactory.Options();
        options.InSampleSize = fScale;
        Bitmap bmp = BitmapFactory.DecodeFile(sFilePath, options);

        if (bmp != null)
        {
          bmp = ScaleBitmap(bmp);
          SetImageBitmap(bmp);
          bmp.Dispose();
        }
      }
      else
      {
        if (StartingDownload != null)
        {
          StartingDownload();
        }

        // The URL is cdnURL ending in a slash, then the shell package key cut at its first hyphen,
        // then /assets, then the image path with forward slashes. For example, key abc-1 and image
        // img\a.png give cdnURL/abc/assets/img/a.png.
        string sURL = Norralor.Globals.Dashboard.Metadata.GetAsString("cdnURL", "");
        if (!(sURL.EndsWith("/")))
        {
          sURL += "/";
        }
        string sShellPackage = Cyvetix.Folio.AppManager.Config.ShellPackageKey;
        if (sShellPackage.Contains("-"))
        {
          sShellPackage = sShellPackage.Substring(0, sShellPackage.IndexOf("-"));
        }
        sURL += sShellPackage;
        sURL += "/assets";

        // A separator is added only when the path has no leading one, which avoids a double slash.
        if (!(sImage.StartsWith("\\")) && !(sImage.StartsWith("/")))
        {
          sURL += "/";
        }

        sURL += sImage.Replace("\\", "/");

        // The client is created and started on a worker thread. sImage travels as UserState so the
        // handler knows where to save the file.
        var action = new System.Action(() => {
          var webClient = new WebClient();
          webClient.DownloadDataCompleted += ImageDownloadHandlerByFile;
          webClient.DownloadDataAsync(new Uri(sURL), sImage);
        });
        Cymetra.Threading.InvokeOnWorkerThread(action);
      }
    }

    private void ImageDownloadHandlerByFile(object sender, DownloadDataCompletedEventArgs e)
    {
      // Download errors are only logged: no image is set and DownloadComplete is not raised.
      if (e.Error == null)
      {
        string sImage = (string)e.UserState;
        BitmapFactory.Options opts = new BitmapFactory.Options();
        opts.InJustDecodeBounds = true;
        // The downloaded bytes get the same width-over-screen subsampling as a local file.
        BitmapFactory.DecodeByteArray(e.Result, 0, e.Result.Length, opts);
        int fScale = (int)((float)opts.OutWidth / (float)((MyApp)m_context.ApplicationContext).ScreenWidth);
        opts = new BitmapFactory.Options();
        opts.InSampleSize = fScale;
        Bitmap bmp = BitmapFactory.DecodeByteArray(e.Result, 0, e.Result.Length, opts);
        string sFilePath = System.IO.Path.Combine(Norralor.Globals.ContentPath, sImage).Replace("\\", "/");
        string sDirPath = System.IO.Path.GetDirectoryName(sFilePath);
        // Missing folders are created so nested asset paths can be written.
        if (!Directory.Exists(sDirPath))
        {
          Directory.CreateDirectory(sDirPath);
        }
        FileStream os = null;
        try
        {
          // Any existing file is deleted first because FileMode.CreateNew throws if the file
          // exists. Write failures are only logged, and the image is still shown.
          if (File.Exists(sFilePath))
          {
            File.Delete(sFilePath);
          }
          os = new FileStream(sFilePath, FileMode.CreateNew);
          // The cached copy is the subsampled bitmap, not the original bytes, saved as PNG, where
          // the quality value has no effect.
          bmp.Compress(Bitmap.CompressFormat.Png, 100, os);
        }
        catch (System.Exception ex)
        {
          Android.Util.Log.Debug("Vanity", "Exception writing file: " + ex.Message);
        }
        finally
        {
          if (os != null)
          {
            os.Close();
            os = null;
          }
        }

        ((Activity)m_context).RunOnUiThread(new System.Action(() => {
          // Scaling happens only after the cache write, so the stored file keeps its subsampled
          // size rather than the box-scaled one.
          bmp = ScaleBitmap(bmp);
          SetImageBitmap(bmp);
          if (bmp != null)
          {
            bmp.Dispose();
          }
          if (DownloadComplete != null)
          {
            DownloadComplete();
          }
        }));
      }
      else
      {
        Android.Util.Log.Debug("Vanity", "WebImage:Download error: " + e.Error.Message);
      }
    }

    /// <summary>
    /// Checks ThumbPath for a local copy, but a download is fetched from and saved under
    /// PartialPath within ContentPath.
    /// </summary>
    public void SetImage(Norralor.Models.Image image)
    {
      string sFilePath = image.ThumbPath;

      if (File.Exists(sFilePath))
      {
        BitmapFactory.Options options = new BitmapFactory.Options();
        options.InJustDecodeBounds = true;
        BitmapFactory.DecodeFile(sFilePath, options);
        // The sample size is the file's width divided by OriginalWidth as an integer, so 800 over
        // 400 gives 2. It stays 1 when OriginalWidth is zero or less, and a file narrower than
        // OriginalWidth gives 0, which decodes at full size.
        int fScale = 1;
        if (options.OutWidth > -1 && image.OriginalWidth > 0)
        {
          fScale = options.OutWidth / image.OriginalWidth;
        }

        options = new BitmapFactory.Options();
        options.InSampleSize = fScale;

        // Decode failures are swallowed, and the view keeps whatever it showed before.
        try
        {
          Bitmap bmp = BitmapFactory.DecodeFile(sFilePath, options);
          if (bmp != null)
          {
            bmp = ScaleBitmap(bmp);
            SetImageBitmap(bmp);
            bmp.Dispose();
          }
        }
        catch (System.Exception)
        {

        }
      }
      else
      {
        if (StartingDownload != null)
        {
          StartingDownload();
        }

        string sURL = Norralor.Globals.Dashboard.Metadata.GetAsString("cdnURL", "");
        if (!(sURL.EndsWith("/")))
        {
          sURL += "/";
        }
        string sShellPackage = Cyvetix.Folio.AppManager.Config.ShellPackageKey;
        if (sShellPackage.Contains("-"))
        {
          sShellPackage = sShellPackage.Substring(0, sShellPackage.IndexOf("-"));
        }
        sURL += sShellPackage;
        sURL += "/assets";

        if (!(image.PartialPath.StartsWith("\\")) &&
          !(image.PartialPath.StartsWith("/")))
        {
          sURL += "/";
        }

        sURL += image.PartialPath.Replace("\\", "/");

        var action = new System.Action(() => {
          var webClient = new WebClient();
          webClient.DownloadDataCompleted += ImageDownloadHandler;
          webClient.DownloadDataAsync(new Uri(sURL), image);
        });
        Cymetra.Threading.InvokeOnWorkerThread(action);

      }
    }


    private void ImageDownloadHandler(object sender, DownloadDataCompletedEventArgs e)
    {
      if (e.Error == null)
      {
        Norralor.Models.Image image = (Norralor.Models.Image)e.UserState;
        BitmapFactory.Options opts = new BitmapFactory.Options();
        opts.InJustDecodeBounds = true;
        BitmapFactory.DecodeByteArray(e.Result, 0, e.Result.Length, opts);
        // The same ratio rule as the local thumbnail path, using the downloaded image's width.
        int fScale = 1;
        if (opts.OutWidth > -1 && image.OriginalWidth > 0)
        {
          fScale = opts.OutWidth / image.OriginalWidth;
        }
        opts = new BitmapFactory.Options();
        opts.InSampleSize = fScale;
        Bitmap bmp = BitmapFactory.DecodeByteArray(e.Result, 0, e.Result.Length, opts);
        string sFilePath = System.IO.Path.Combine(Norralor.Globals.ContentPath, image.PartialPath).Replace("\\", "/");
        string sDirPath = System.IO.Path.GetDirectoryName(sFilePath);
        if (!Directory.Exists(sDirPath))
        {
          Directory.CreateDirectory(sDirPath);
        }
        FileStream os = null;
        try
        {
          if (File.Exists(sFilePath))
          {
            File.Delete(sFilePath);
          }
          os = new FileStream(sFilePath, FileMode.CreateNew);
          bmp.Compress(Bitmap.CompressFormat.Png, 100, os);
        }
        catch (System.Exception ex)
        {
          Android.Util.Log.Debug("Vanity", "Exception writing file: " + ex.Message);
        }
        finally
        {
          if (os != null)
          {
            os.Close();
            os = null;
          }
        }

        ((Activity)m_context).RunOnUiThread(new System.Action(() =>
       {
         // Scaling and display run on the UI thread because SetImageBitmap changes the view.
         bmp = ScaleBitmap(bmp);
         SetImageBitmap(bmp);
         if (bmp != null)
         {
           bmp.Dispose();
         }
         if (DownloadComplete != null)
         {
           DownloadComplete();
         }
       }));
      }
      else
      {
        Android.Util.Log.Debug("Vanity", "WebImage:Download error: " + e.Error.Message);
      }
    }
  }
}
