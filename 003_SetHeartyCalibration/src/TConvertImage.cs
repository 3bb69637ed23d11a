/*
 * Converts a WPF BitmapSource into a System.Drawing Bitmap by copying its pixels straight into a
 * locked 32-bit premultiplied ARGB buffer; the caller owns the returned bitmap.
 */
using System.Windows.Media.Imaging;

namespace SetHeartyCalibration
{
	public static class TConvertImage
	{
		/// <summary>
		/// BitmapSource→Bitmap
		/// </summary>
		/// <param name="bitmapSource"></param>
		/// <returns></returns>
		public static System.Drawing.Bitmap GetBitmap(BitmapSource bitmapSource)
		{
			System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			// Int32Rect.Empty copies the whole image; the buffer size is Height times Stride, so
			// 100 by 50 pixels at 400 bytes per row gives 20000 bytes. Bytes are copied as they
			// are, with no pixel format conversion.
			bitmapSource.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
			bitmap.UnlockBits(bitmapData);

			return bitmap;
		}
	}
}
