/*
 * Drives the calibration settings window, which keeps its state in one COptionData object that
 * serves as both OptionData and the binding DataContext. File drops load a settings file through
 * SetOptionFile. The buttons save that object to the desktop, to fixed names in the AldeZo folder,
 * or save and then launch BrineTix.exe. Image dialogs and list double-clicks edit its image lists.
 * Loading the window starts a storyboard, and its completion handler restarts it, so the dot
 * animation repeats, each cycle beginning with ChangeImage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Diagnostics;

namespace SetHeartyCalibration
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public COptionData OptionData;

        public MainWindow()
        {
            InitializeComponent();

            this.OptionData = new COptionData();
            // OptionData and DataContext point at the same object, so handlers that cast
            // DataContext and those using OptionData act on the same state.
            this.DataContext = this.OptionData;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // The as cast yields null for data that holds no file list, and the break means only
            // the first dropped file is loaded; dropping three files loads just the first.
            string[] dropFileList = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (dropFileList != null)
            {
                foreach (string dropFile in dropFileList)
                {
                    ((COptionData)DataContext).SetOptionFile(dropFile);
                    break;
                }
            }
        }
        private void StartAnimation()
        {
            // ChangeImage runs before the storyboard starts, so each animation cycle shows the
            // next image; DoubleAnimation_Completed calls back here to begin the next cycle.
            this.OptionData.ChangeImage();
            Storyboard sb = (Storyboard)this.FindResource("ShrinkingCalibrationDotAnimation");
            this.BeginStoryboard(sb);
        }

        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Defaults to no effect so every rejected case, data that is no file too, falls
            // through to None.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                var dropFileList = (string[])e.Data.GetData(DataFormats.FileDrop);

                // The Copy effect is shown only for exactly one existing file whose extension,
                // uppercased with ToUpperInvariant, is .CALDATA, so .calData and .CalData both
                // qualify.
                if (dropFileList.Length == 1)
                {
                    var filePath = dropFileList[0];
                    if (File.Exists(filePath) && Path.GetExtension(filePath).ToUpperInvariant() == ".CALDATA")
                    {
                        e.Effects = DragDropEffects.Copy;
                    }
                }
            }

            // Marks the event handled whether the drop is accepted or refused.
            e.Handled = true;
        }

        private void BT_Jikkou_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BT_SaveToDeskTop_Click(object sender, RoutedEventArgs e)
        {
            InputName cInputName = new InputName();
            cInputName.ShowDialog();

            // IsCancel false means a name was entered; RetString "test" is saved as
            // Desktop\test.calData.
            if (cInputName.IsCancel == false)
            {
                string DesktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);

                this.OptionData.Save(DesktopPath + "\\" + cInputName.RetString + ".calData");
            }
        }

        private void BT_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BT_OK_Click(object sender, RoutedEventArgs e)
        {
            // The file is written before the process starts, so BrineTix.exe receives a path that
            // already holds the current settings.
            this.OptionData.Save(CData.AldeZoFolder + "\\設定後.calData");

            // Relative program name, resolved from the current working directory or the search
            // path.
            // The path is quoted, so a Documents folder with spaces stays one argument.
            Process.Start(@"BrineTix.exe", "\"" + CData.AldeZoFolder + "\\設定後.calData\"");

            this.Close();
        }


        private void BT_SaveUsualy_Click(object sender, RoutedEventArgs e)
        {
            this.OptionData.Save(CData.AldeZoFolder + "\\通常起動用.calData");

            MessageBox.Show("通常起動用に保存しました。              ");
        }


        private void BT_SetOsusume_Click(object sender, RoutedEventArgs e)
        {
            // Sets the recommended preset by checking four controls; any bound settings change
            // through their bindings.
            Point9.IsChecked = true;

            EdgeNone.IsChecked = true;

            After10Second.IsChecked = true;
            UseGuideLine.IsChecked = true;
        }

        private void BT_Image_Click(object sender, RoutedEventArgs e)
        {
            COptionData option = (COptionData)DataContext;

            EditImage cEditImage = new EditImage(option.CalibrationPointSize);
            cEditImage.Owner = Window.GetWindow(this);
            cEditImage.ShowDialog();

            // A non-empty RetFileName means the dialog produced an image, so the wait-image list
            // is rebuilt to include it.
            if (cEditImage.RetFileName != "")
            {
                option.SetWaitCalibrationImageFiles();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((COptionData)this.DataContext).Save("");
        }

        private void LB_WaitImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            object item = this.LB_WaitImage.SelectedItem;
            if (item == null)
            {
                return;
            }
            // Hit-testing the selected item's container means the double-click acts only when the
            // pointer is over that item, not over empty list space while an older selection
            // remains.
            UIElement c = (UIElement)this.LB_WaitImage.ItemContainerGenerator.ContainerFromItem(item);
            if (c.InputHitTest(e.GetPosition(c)) == null)
            {
                return;
            }
            ((COptionData)this.DataContext).SelectWaitImage(this.LB_WaitImage.SelectedIndex);
        }

        private void LB_UseImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            object item = this.LB_UseImage.SelectedItem;
            if (item == null)
            {
                return;
            }
            // Same hit-test as the wait list, so only a double-click on the selected entry moves
            // it.
            UIElement c = (UIElement)this.LB_UseImage.ItemContainerGenerator.ContainerFromItem(item);
            if (c.InputHitTest(e.GetPosition(c)) == null)
            {
                return;
            }
            ((COptionData)this.DataContext).SelectUseImage(this.LB_UseImage.SelectedIndex);
        }

        private void MN_DeleteImage_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection; otherwise the user must confirm before the
            // selected index is deleted.
            if (LB_WaitImage.SelectedItem == null)
            {
                return;
            }

            if (System.Windows.MessageBox.Show("この画像を削除しても良いですか？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {

                ((COptionData)DataContext).DeleteWaitImage(LB_WaitImage.SelectedIndex);
            }
        }


        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            StartAnimation();
        }
        private void MainWindowInstance_Loaded(object sender, RoutedEventArgs e)
        {
            StartAnimation();
            // Moves the window to the top edge of the screen once it has loaded.
            this.Top = 0;
        }

        private void BT_BackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The Windows Forms color is copied channel by channel, alpha included, into a WPF
                // color for the brush.
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                ((COptionData)this.DataContext).BackgroundColor = new SolidColorBrush(color);
            }
        }
    }
}
