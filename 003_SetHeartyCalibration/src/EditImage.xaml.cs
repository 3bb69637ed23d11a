/*
 * A WPF window in which the user loads an image by dropping a file or pasting from the clipboard,
 * drags it around a canvas, picks a color with a right click, and saves the result. The
 * constructor creates one EditImageData and makes it the DataContext; every handler casts
 * DataContext back to reach it and passes MyCanvas in. A file drop does not refresh the image
 * directly: it posts a private window message to its own handle, and WndProc, hooked in
 * Window_Loaded, calls UpdateSansyouImage when that message arrives. Window_Loaded must run before
 * any drop or close, because it creates clipboardWatcher and installs the hook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Interop;

namespace SetHeartyCalibration
{
	/// <summary>
	/// EditImage.xaml の相互作用ロジック
	/// </summary>
	public partial class EditImage : Window
	{
		//クリップボードの変化を見張る
		ClipboardWatcher clipboardWatcher;
		/// <summary>
		/// The same object is the DataContext, which is what the handlers actually read, so
		/// replacing one without the other would make them diverge.
		/// </summary>
		public EditImageData ImageData;

		////ドラッグ用フラグ（ドラッグ中ならtrue）
		private bool isDrag = false;

		////　マウスでクリックされた位置（PointはWindowsのクラス）
		private Point dragOffset;

		//ドラッグ開始位置
		private Point startpoint;

		//ドラッグ終了位置
		private Point releasepoint;

		/// <summary>
		/// Used only to queue a message to this window's own handle, so the work runs after the
		/// current drop event has returned.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static public extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// This window sets it only in BT_OK_Click, from SaveImage's result; after Cancel it keeps
		/// its initial empty value.
		/// </summary>
		public string RetFileName = "";

		/// <summary>
		/// imgSize is stored only after DataContext is set, so bindings see the EditImageData that
		/// carries it.
		/// </summary>
		public EditImage(int imgSize)
		{
			this.InitializeComponent();
			this.ImageData = new EditImageData();
			this.DataContext = this.ImageData;
			ImageData.CalibrationPointSize = imgSize;
		}

		/// <summary>
		/// Raised by the watcher on clipboard changes; it only sets a flag and does not load
		/// anything.
		/// </summary>
		private void clipboardWatcher_DrawClipboard(object sender, EventArgs e)
		{
			EditImageData data = (EditImageData)this.DataContext;
			data.SetClipboardFlag();
		}

		//ファイルドラッグ後に呼び出すメッセージ用
		const int WM_NOTIFY_IMG_UPDATE = 1731;	//画像設定メッセージ
		/// <summary>
		/// The only wParam value WndProc acts on for WM_NOTIFY_IMG_UPDATE.
		/// </summary>
		const int WPARM_SET_IMG = 1;

		private void Window_Drop(object sender, DragEventArgs e)
		{
			//ドラッグされている要素がファイルの場合のみ、効果を有効化する。
			string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
			// GetData returns null when the dragged data is not a file list; the window is then
			// left unchanged.
			if (paths != null)
			{
				//最初のパスで指定したファイルがファイル名であると考えることにした
				foreach (string path in paths)
				{
					EditImageData data = (EditImageData)this.DataContext;
					data.FileName = path;
					// Only the first path is used; dropping a.png and b.png together sets FileName
					// to a.png.
					break;
				}
				// The image goes back to the canvas origin and pImagePosition is reset to match,
				// so the stored offset and the visible one agree.
				Canvas.SetLeft(this.MyImage, 0);	//画像を見えるように
				Canvas.SetTop(this.MyImage, 0);
				EditImageData data1 = (EditImageData)this.DataContext;
				data1.pImagePosition = new System.Drawing.Point(0, 0);
				data1.SetUsenotToumei(this.MyCanvas);
				IntPtr windowPtr = new WindowInteropHelper( this ).Handle;  // Window は WPF 側が認識するウィンドウハンドルであることに注意
				// Posting instead of calling UpdateSansyouImage here makes the refresh run from
				// WndProc once the message loop picks it up.
				PostMessage(windowPtr,
							WM_NOTIFY_IMG_UPDATE,
							(IntPtr)WPARM_SET_IMG,
							(IntPtr)0);
			}
		}

		/// <summary>
		/// Hooked onto this window's HwndSource; it returns Zero and never sets handled, so every
		/// message still gets default processing.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case WM_NOTIFY_IMG_UPDATE:	//画像設定メッセージ
					// Messages with any other wParam are ignored.
					if ((int)wParam == WPARM_SET_IMG)
					{
						EditImageData data = (EditImageData)this.DataContext;
						data.UpdateSansyouImage(this.MyCanvas);
					}
					break;
				default:
					break;
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// ドラッグ中のマウスカーソルの表示
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_PreviewDragOver(object sender, DragEventArgs e)
		{
			// The drop is allowed only for exactly one existing file whose extension, uppercased,
			// is .BMP, .PNG, .JPG or .JPEG; anything else keeps the None effect set below.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);

				//ドラッグ禁止カーソルを既定値に設定する。
				e.Effects = DragDropEffects.None;

				//ドロップされたファイルをチェック
				if (1 == paths.Length)		//１つだけ
				{
					// Runs at most once, since Length is 1; a missing file breaks out with Effects
					// still None.
					foreach (string path in paths)
					{

						//ファイルが存在しない場合はスキップ
						if (!System.IO.File.Exists(path)) break;

						//ファイルの拡張子を求めます。
						string extension = System.IO.Path.GetExtension(path).ToUpperInvariant();

						//画像ファイルの場合、効果を受け入れる。
						if (extension == ".BMP")
						{
							e.Effects = DragDropEffects.Copy;
						}
						if (extension == ".PNG")
						{
							e.Effects = DragDropEffects.Copy;
						}
						if (extension == ".JPG")
						{
							e.Effects = DragDropEffects.Copy;
						}
						if (extension == ".JPEG")
						{
							e.Effects = DragDropEffects.Copy;
						}
					}
				}
			}

			// Marking the event handled keeps later handlers from replacing the Effects chosen
			// here.
			e.Handled = true;
		}

		////　ドラッグ＆ドロップに関する定義
		private void Image_MouseDown(Object sender, MouseButtonEventArgs e)
		{
			var obj = sender as UIElement;
			if (obj == null)
			{
				return;
			}
			if (e.LeftButton == MouseButtonState.Pressed)      ////　マウスがクリックされた時
			{
				// dragOffset is the grab point relative to the image and startpoint the point
				// relative to the canvas; capturing the mouse keeps move and up events coming when
				// the pointer leaves the image.
				this.isDrag = true;                    ////　ドラッグ開始
				this.dragOffset = e.GetPosition(obj);    ////　変数dragOffsetにクリックされた座標を取得

				var clickobj = sender as UIElement;  ////　クリックしているモノが何か
				startpoint = e.GetPosition(MyCanvas);
				clickobj.CaptureMouse();                ////　マウスをキャプチャ

			}
			else if (e.RightButton == MouseButtonState.Pressed)
			{
				// A right click passes the canvas position of the pointer to SetToumeiColor, then
				// refreshes.
				Point ret = Mouse.GetPosition(this.MyCanvas);
				EditImageData data = (EditImageData)this.DataContext;
				data.SetToumeiColor(this.MyCanvas, ret);	//透明色
				data.UpdateSansyouImage(this.MyCanvas);
			}
		}

		/// <summary>
		/// ドラック中
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Image_MouseMove(Object sender, MouseEventArgs e)
		{
			if (this.isDrag)  ////　クリック＆ドラッグ
			{
				Point ret = Mouse.GetPosition(this.MyCanvas);
				// Moves with the pointer outside 5 to 95 canvas units on either axis are dropped,
				// so the image stays where it was; at X = 97 nothing moves.
				if (ret.X < 5.0F || ret.X > 95.0F || ret.Y < 5.0F || ret.Y > 95.0F)
				{
					return;
				}
				var dragobj = sender as UIElement;    ////　クリックしているモノが何か
				// Subtracting the grab offset keeps the grabbed spot under the pointer: pointer
				// (50, 40) with offset (10, 10) puts the image at (40, 30).
				double leftpos = ret.X - this.dragOffset.X;
				Canvas.SetLeft(dragobj, leftpos);                  ////　ドラッグしているモノの横軸上の動き
				double toppos = ret.Y - this.dragOffset.Y;
				Canvas.SetTop(dragobj, toppos);					   ////　ドラッグしているモノの縦軸上の動き
				EditImageData data = (EditImageData)this.DataContext;
				// The position is truncated to whole units, so 40.7 is stored as 40.
				data.pImagePosition = new System.Drawing.Point((int)leftpos, (int)toppos);
			}
		}

		/// <summary>
		/// ドラッグ終了
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Image_MouseUp(Object sender, MouseButtonEventArgs e)
		{
			if (this.isDrag)  ////　ドラッグ＆ドロップしていたら
			{
				var obj = sender as UIElement;
				// Capture is released and the image refreshed only once, when the drag ends, not
				// on every move.
				obj.ReleaseMouseCapture();            ////　キャプチャしたマウスを解放
				this.releasepoint = e.GetPosition(MyCanvas);
				this.isDrag = false;                    ////　ドラッグ＆ドロップ状態を解除
				EditImageData data = (EditImageData)this.DataContext;
				data.UpdateSansyouImage(this.MyCanvas);
			}
		}

		private void BT_OK_Click(object sender, RoutedEventArgs e)
		{
			EditImageData data = (EditImageData)this.DataContext;
			// Whatever SaveImage returns is kept in RetFileName for the caller to read after
			// Close.
			this.RetFileName = data.SaveImage(MyCanvas,false, new Point(-1,-1));
			this.Close();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Disposes the watcher created in Window_Loaded.
			clipboardWatcher.Dispose();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The window handle only exists once the window has been created, so the watcher and
			// the hook are set up here rather than in the constructor.
			clipboardWatcher = new ClipboardWatcher(new WindowInteropHelper(this).Handle);
			clipboardWatcher.DrawClipboard += new EventHandler(clipboardWatcher_DrawClipboard);
			HwndSource src = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			src.AddHook(this.WndProc);			//ファイルドラッグ後に呼び出すメッセージ
		}

		private void BT_Paste_Click(object sender, RoutedEventArgs e)
		{
			EditImageData data = (EditImageData)this.DataContext;
			// Same steps as a drop, except that the refresh is called directly instead of through
			// a posted message.
			data.SetFromClipboard();
			data.SetUsenotToumei(this.MyCanvas);
			data.UpdateSansyouImage(this.MyCanvas);
		}

		private void BT_Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Slider_MouseUp(object sender, MouseButtonEventArgs e)
		{
			EditImageData data = (EditImageData)this.DataContext;
			data.UpdateSansyouImage(this.MyCanvas);
		}

		private void BT_ClearTouka_Click(object sender, RoutedEventArgs e)
		{
			EditImageData data = (EditImageData)this.DataContext;
			data.SetUsenotToumei(this.MyCanvas);
		}

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// ValueChanged can fire while InitializeComponent is still running, before the
			// constructor assigns DataContext; the null check skips those calls.
			if (this.DataContext != null)
			{
				EditImageData data = (EditImageData)this.DataContext;
				data.UpdateSansyouImage(this.MyCanvas);
			}
		}

	}
}
