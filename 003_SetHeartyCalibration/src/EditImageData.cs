/*
 * Holds a calibration image for WPF binding: it loads a picture from a file or the clipboard, pads
 * it into a square and exposes it as a BitmapSource. SaveImage renders a canvas to PNG and can key
 * out a picked colour as transparent, writing the result to the reference file that
 * CalibrationImageSub then reloads. The colour (1,1,1) in ToumeiColor marks that no transparency
 * is set, and ClearToukaEnabled and SaveImage both test for it. Methods that rewrite the reference
 * file raise notifications for CalibrationImageSub so bindings read it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SetHeartyCalibration
{
public class EditImageData : INotifyPropertyChanged
    {

        /// <summary>
        /// Path last assigned through FileName; the setter loads the picture at once.
        /// </summary>
        private string mFileName;
        private int mCalibrationPointSize = 0;
        /// <summary>
        /// Longer side of the most recently loaded picture, rewritten by both the FileName setter
        /// and CalibrationImageSub.
        /// </summary>
        private int OrgSize;
        private bool mImageInClipboard;








        // 画像本体
        private BitmapSource ImageSource;
        private double mImageZoom = 100;
        private System.Drawing.Point mImagePosition = new System.Drawing.Point(0, 0);
        private double mImageWidth = 100;
        private double mImageHeight = 100;
        /// <summary>
        /// Transparent colour; (1,1,1) is the "none" marker, because the product B*R*G equals 1
        /// only when all three channels are 1.
        /// </summary>
        private System.Drawing.Color ToumeiColor = System.Drawing.Color.FromArgb(1, 1, 1);

        /// <summary>
        /// Colour tolerance for SaveImage: a pixel matches when its squared RGB distance is below
        /// the cube of this value, so the default 5 gives a threshold of 125.
        /// </summary>
        private int mToumeiKyoyouHanni = 5;


        public EditImageData()
        {
            // Reads the clipboard state up front so ImageInClipboard is correct from construction
            // on.
            SetClipboardFlag();
        }

        public double ImageZoom
        {
            get { return mImageZoom; }
            set
            {
                // Width and height both follow the zoom value, so setting 150 makes both 150 and
                // the image stays square.
                mImageZoom = value;
                mImageWidth = mImageZoom;
                mImageHeight = mImageZoom;
                OnPropertyChanged("");
            }
        }

        public int CalibrationPointSize
        {
            get { return mCalibrationPointSize; }
            set
            {
                // No change notification is raised here, so bindings do not pick up updates to
                // this value.
                mCalibrationPointSize = value;
            }
        }

        public System.Drawing.Point pImagePosition { set { mImagePosition = value; } }
        public double ImageWidth
        {
            get { return mImageWidth; }
            set
            {
                mImageWidth = value;
                OnPropertyChanged("");
            }
        }
        public double ImageHeight
        {
            get { return mImageHeight; }
            set { mImageHeight = value;
                OnPropertyChanged("");
            }
        }

        public string FileName
        {
            get
            {
                return mFileName;
            }

            set
            {
                mFileName = value;
                Bitmap bm = new Bitmap(mFileName);
                // The square side is the longer edge: a 300x200 picture gives OrgSize 300 and a
                // 300x300 bitmap.
                if(bm.Height > bm.Width)
                {
                    OrgSize = bm.Height;
                }
                else
                {
                    OrgSize = bm.Width;
                }
                Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
                Bitmap bm2 = new Bitmap(OrgSize,OrgSize);
                Graphics gr = Graphics.FromImage(bm2);
                // Source and destination rectangles are the same, so the picture is drawn unscaled
                // at the top-left; in the 300x200 case the bottom 100 rows keep the new bitmap's
                // initial contents.
                gr.DrawImage(bm, rect, rect, GraphicsUnit.Pixel);
                gr.Dispose();
                bm.Dispose();
                // Size and zoom go back to 100 for each new image, and each of these setters
                // raises a notification.
                ImageHeight = 100;
                ImageWidth = 100;
                ImageZoom = 100;
                IntPtr bmHandle;
                // The GDI handle from GetHbitmap is given to COptionData.DeleteObject in finally,
                // so it is handed over even if the conversion throws.
                bmHandle = bm2.GetHbitmap();
                try
                {
                    ImageSource
                    = Imaging.CreateBitmapSourceFromHBitmap(
                        bmHandle,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    bm2.Dispose();
                    COptionData.DeleteObject(bmHandle);
                }

                OnPropertyChanged("");
            }
        }

        public void SetFromClipboard()
        {
            // Re-encodes the clipboard image as BMP into a temporary file and loads it through the
            // FileName setter, so both sources go through the same squaring steps.
            var source = Clipboard.GetImage();
            var bee = new BmpBitmapEncoder();
            bee.Frames.Add(BitmapFrame.Create(source));
            string tmpFileName = CData.AldeZoFolder + "\\work.png";
            using (var fs = new FileStream(tmpFileName, FileMode.Create))
            {
                bee.Save(fs);
                // The stream is closed before FileName reads the file, so the encoded data is
                // complete on disk.
                fs.Close();
                FileName = tmpFileName;
                // The delete can succeed because the FileName setter has already disposed the
                // Bitmap that had this file open.
                System.IO.File.Delete(tmpFileName);
            }
        }

        public void SetClipboardFlag()
        {
            ImageInClipboard = Clipboard.ContainsData(DataFormats.Bitmap);
        }

        public bool ImageInClipboard
        {
            get { return mImageInClipboard; }
            set
            {
                mImageInClipboard = value;
                OnPropertyChanged("ImageInClipboard");
            }
        }


        public bool isOKEnabled
        {
            get
            {
                // OK is allowed once any image has been loaded, from a file or the clipboard.
                if (ImageSource != null)
                {
                    return true;
                }
                else { return false; }
            }
        }

        public void SetToumeiColor(Canvas MyCanvas,System.Windows.Point pt)
        {
            // Re-renders the canvas into the reference file, taking the transparent colour from
            // the pixel at pt, then notifies the preview and ClearToukaEnabled.
            SaveImage(MyCanvas, true, pt);
            OnPropertyChanged("CalibrationImageSub");
            OnPropertyChanged("ClearToukaEnabled");
        }


        public void UpdateSansyouImage(Canvas MyCanvas)
        {
            // (-1,-1) keeps the current transparent colour, so this only refreshes the reference
            // file from the canvas.
            SaveImage(MyCanvas, true, new System.Windows.Point(-1, -1));
            OnPropertyChanged("CalibrationImageSub");
            OnPropertyChanged("ClearToukaEnabled");
        }

        public bool ClearToukaEnabled
        {
            get
            {
                // True only when a transparent colour other than the (1,1,1) marker is set.
                if((ToumeiColor.B*ToumeiColor.R*ToumeiColor.G)!=1)
                {
                    return true;
                }
                else { return false; }
            }
        }

        public int ToumeiKyoyouHanni
        {
            get { return mToumeiKyoyouHanni; }
            set { mToumeiKyoyouHanni = value; }
        }
        public void SetUsenotToumei(Canvas MyCanvas)
        {
            // Resetting to the marker turns keying off before the canvas is rendered again, so the
            // reference file is written without transparency.
            ToumeiColor = System.Drawing.Color.FromArgb(1, 1, 1);
            SaveImage(MyCanvas,true, new System.Windows.Point(-1, -1));
            OnPropertyChanged("CalibrationImageSub");
            OnPropertyChanged("ClearToukaEnabled");
        }

        /// <summary>
        /// Renders the canvas into a file. When sansyou is true it goes to the reference image,
        /// otherwise to a new image name. A point of (-1,-1) keeps the current transparent colour.
        /// Returns the path written, or an empty string when no new image name is free.
        /// </summary>
        public string SaveImage(Canvas MyCanvas,bool sansyou, System.Windows.Point pt)
        {
            // キャンバスのサイズを設定
            System.Windows.Size canvasSize = new System.Windows.Size(MyCanvas.Width, MyCanvas.Height);

            // Canvasの描画
            MyCanvas.Measure(canvasSize);
            // Measure and Arrange lay the canvas out at its own Width and Height, so the render
            // uses that size even if layout has not run yet.
            MyCanvas.Arrange(new Rect(canvasSize));

            // RenderTargetBitmapを作成し、Canvasを描画
            var rtb = new RenderTargetBitmap(
                (int)MyCanvas.Width,
                (int)MyCanvas.Height,
                96, // DpiX
                96, // DpiY
                PixelFormats.Pbgra32
            );
            // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly Width x
            // Height pixels.
            rtb.Render(MyCanvas);

            // rtbにCanvasが格納された
            string tmpFileName = CData.ImageFolder + "\\work.png";
            string fileName;

            if (sansyou==false)
            {
                // New-image mode asks CData for a fresh name; reference mode reuses the single
                // reference path.
                fileName = CData.GetNewImageFileName();
            }
            else
            {
                fileName= CData.GetSansyouImageFileName();
            }

            // ファイル保存
            if (fileName != "")
            {
                // The render is first written as PNG to a temporary file in CData.ImageFolder so
                // it can be reopened as a GDI+ Bitmap for pixel access.
                using (var fs = new FileStream(tmpFileName, FileMode.Create))
                {
                    // PngBitmapEncoderオブジェクトを作って、そこにRenderBitmapを追加して、ファイルに保存
                    var encoder = new PngBitmapEncoder()
                    {
                        Frames = { BitmapFrame.Create(rtb) }
                    };
                    encoder.Save(fs);

                    // using ブロックを抜けるときに自動でクローズしてくれる。
                }
            }
            else
            {
                // 空いているファイル名がなければ、何も保存しない
                return fileName;
            }

            // 背景透過処理に続いて、この場合だけ、もう一度PNG画像を書き込み直す。
            // そのため、カット処理をするのはpngファイルが保存された後である必要がある。


            Bitmap bm = new Bitmap(tmpFileName);

            // 色の指定があった場合は透過色を設定する
            if (pt.X != -1)
            {
                 // pt is read in bitmap pixels, which equal canvas units at 96 DPI; a point
                 // outside the bitmap makes GetPixel throw.
                 ToumeiColor=bm.GetPixel((int)pt.X, (int)pt.Y);
            }
          

            // 透過処理
            if((ToumeiColor.B * ToumeiColor.R * ToumeiColor.G)!=1)
            {
                int cR = ToumeiColor.R;
                int cG = ToumeiColor.G;
                int cB = ToumeiColor.B;


                for (int y = 0; y < bm.Height; ++y)
                {
                    for (int x = 0; x < bm.Width; ++x)
                    {
                        int r, g, b;
                        System.Drawing.Color col=bm.GetPixel(x, y);
                        r = col.R;
                        g = col.G;
                        b = col.B;

                        // With tolerance 5 and key colour (200,100,50), a pixel (203,102,49) has
                        // squared distance 9+4+1=14, below 125, so it is set to the exact key
                        // colour.
                        if( (r - cR)*(r - cR)+ (g - cG)*(g - cG) + (b - cB)*(b - cB) <
                            mToumeiKyoyouHanni* mToumeiKyoyouHanni* mToumeiKyoyouHanni)
                        {
                            bm.SetPixel(x, y, ToumeiColor);
                        }
                    }
                }
                // Near matches were snapped to the exact key colour above, so MakeTransparent,
                // which matches one colour exactly, clears them too.
                bm.MakeTransparent(ToumeiColor);
            }
            bm.Save(fileName);
            // Disposing before the delete releases the lock GDI+ keeps on the temporary PNG while
            // a Bitmap loaded from it is alive.
            bm.Dispose();

            // ファイル削除
            File.Delete(tmpFileName);
            return fileName;
            }
        public ImageSource CalibrationImage
        {
            get
            {
                if (ImageSource != null)
                {
                    return ImageSource;
                }
                else
                {
                    return null;
                }
            }
        }

        public ImageSource CalibrationImageSub
        {
            get
            {
                // Without a loaded image no preview is produced, even if a reference file exists.
                if (ImageSource != null)
                {
                    ImageSource NewImageSource;
                    NewImageSource = null;

                    //ファイルパス
                    string fileName= CData.GetSansyouImageFileName();
                    // Rebuilt from the reference file on every read, so a notification for this
                    // property is enough to show what SaveImage last wrote.
                    Bitmap bm = new Bitmap(fileName);
                    // 縦横どちらか大きい方に正方形を作る。
                    if (bm.Height > bm.Width)
                    {
                        // Pads to a square the same way as the FileName setter, and overwrites the
                        // shared OrgSize as well.
                        OrgSize = bm.Height;
                    }
                    else
                    {
                        OrgSize = bm.Width;
                    }
                    Rectangle rect = new Rectangle(0, 0, bm.Width, bm.Height);
                    System.Drawing.Bitmap bm2 = new System.Drawing.Bitmap(OrgSize, OrgSize);
                    System.Drawing.Graphics gr = Graphics.FromImage(bm2);
                    gr.DrawImage(bm, rect, rect, GraphicsUnit.Pixel);
                    gr.Dispose();
                    bm.Dispose();
                    IntPtr bmHandle;
                    // Same handle steps as the FileName setter: the GDI handle goes to
                    // COptionData.DeleteObject in finally even if the conversion fails.
                    bmHandle = bm2.GetHbitmap();
                    try
                    {
                        NewImageSource
                        = Imaging.CreateBitmapSourceFromHBitmap(
                            bmHandle,
                            IntPtr.Zero,
                            Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        bm2.Dispose();
                        COptionData.DeleteObject(bmHandle);
                    }
                    return NewImageSource;
                }
                else
                {
                    return null;
                }
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            // Checked for null because raising an event that has no subscribers would throw.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        }
}
