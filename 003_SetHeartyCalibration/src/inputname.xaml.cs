/*
 * Asks for a calibration name in a dialog, offering the base names of .calData files found
 * directly on the desktop. OK rejects an empty name and asks before accepting one whose file
 * already exists there; the caller reads RetString and IsCancel once the window has closed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SetHeartyCalibration
{
public partial class InputName: Window
    {
        /// <summary>
        /// Chosen name without folder or extension; set only when OK succeeds.
        /// </summary>
        public string RetString;

        public bool IsCancel { get; set; }


        public InputName()
        {
            InitializeComponent();
        }
        //--------------------------------------------------------------

        private void BT_Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            this.Close();
        }

        //--------------------------------------------------------------

        private void BT_OK_Click(object sender, RoutedEventArgs e)
        {
            if (CalibName.Text == "")
            {
                MessageBox.Show("キャリブレーション名が空です。");
                return;
            }

            //既にるかチェック
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // For the name "test" the checked file is the desktop path plus "\test.calData";
            // nothing is written here, the check only leads to a question.
            path = path + "\\" + CalibName.Text + ".calData";
            if (System.IO.File.Exists(path))
            {
                // 既に同じものがあるので、上書きしていいかを確認する
                if(MessageBox.Show("既にそのファイルがあります。上書きしても良いですか？", "",
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    // Answering No keeps the dialog open so another name can be entered.
                    return; 
                }
            }

            RetString = CalibName.Text;
            IsCancel = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 現在にキャリブレーションファイルをコンボボックスに設定
            string DesktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Only the desktop's top level is searched, so files in subfolders are not offered.
            string[] filelist = Directory.GetFiles(
                    DesktopPath, "*.calData", SearchOption.TopDirectoryOnly);
            foreach (var item in filelist)
            {
                string FolderName = Path.GetFileNameWithoutExtension(item);
                CalibName.Items.Add(FolderName);
            }

        }
    }
}
