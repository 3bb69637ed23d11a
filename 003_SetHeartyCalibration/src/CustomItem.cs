/*
 * Builds a WPF Image from the bitmap file whose path is in FileName, by loading it with
 * System.Drawing and converting it through a GDI bitmap handle. Each read of CalibrationImage
 * reloads the file and returns a new Image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace SetHeartyCalibration
{
    public class CustomItem
    {
        private string mFileName;

        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }

        public Image CalibrationImage {
            get
            {
                ImageSource img;
                // Only the conversion is guarded, so a failed conversion gives an Image with no
                // Source, while an error loading the file propagates out of the getter.
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(mFileName);
                IntPtr ip = bmp.GetHbitmap();
                try {
                    img = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                } catch {
                    img = null;
                } finally {
                    // Runs whether or not the conversion succeeds, and frees the GDI handle too.
                    bmp.Dispose();
                    COptionData.DeleteObject(ip);
                }
                Image imgobj = new Image { Source = img };
                return imgobj;
            
            }
        
        }
    }
}
