/*
 * Holds the calibration settings as a bindable object for a WPF view. The constructor loads the
 * normal-start settings file through SetOptionFile, which reads every setting into private fields,
 * and Save writes them back, turning enums into short text tokens or integers. The get/set
 * properties expose those fields as list indices or radio-style booleans and raise PropertyChanged
 * so bindings refresh, often with an empty name that refreshes them all. Chosen calibration images
 * are kept as a list of used file paths, and the use and wait collections are rebuilt from the
 * .png files in CData.ImageFolder whenever that list changes. CalibrationPointImage loads the
 * image picked by the ChangeImage counter and returns it as a square WPF ImageSource.
 */
using System;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Color = System.Windows.Media.Color;

namespace SetHeartyCalibration
{
    // Change notification goes through the PropertyChanged event and OnPropertyChanged near the
    // end of the class. An instance is fully loaded once the constructor returns, because the
    // constructor calls SetOptionFile.
    public
#pragma warning disable CS0660 // 型は演算子 == または演算子 != を定義しますが、Object.Equals(object o) をオーバーライドしません
#pragma warning disable CS0661 // 型は演算子 == または演算子 != を定義しますが、Object.GetHashCode() をオーバーライドしません
        class COptionData : INotifyPropertyChanged
#pragma warning restore CS0661 // 型は演算子 == または演算子 != を定義しますが、Object.GetHashCode() をオーバーライドしません
#pragma warning restore CS0660 // 型は演算子 == または演算子 != を定義しますが、Object.Equals(object o) をオーバーライドしません
    {
        /*!
        \if lang_eq_ja
        \brief 列挙型：端点に表示するかどうか設定するための列挙値

        点を表示しないは none、端点の４隅につける場合は corner
        によこにそって３つ分、５つ分、７つ分表示する場合は、 both3、both5、both7
        縦にそって３つ分、５つ分、７つ分表示する場合は、TB3、TB5、TB7を定義する

        \endif
        */
        public enum E_EdgePoint
        {
            /// <summary>
            /// Save writes this member as the token "no", and SetOptionFile maps "no" back to it.
            /// The other members use the tokens b3/b5/b7, coner, lr3/lr5/lr7 and tb3/tb5/tb7. An
            /// unrecognised token on load leaves EdgePoint at its current value.
            /// </summary>
            none = 0,   //!< 点を表示しない場合
            corner = 1, //!< 端点の４隅に点を設定する場合
            both3 = 2,     //!< 端点の横に沿って３つ点を設定する場合
            both5 = 3,     //!< 端点の横に沿って５つ点を設定する場合
            both7 = 4,     //!< 端点の横に沿って７つ点を設定する場合
            LR3 = 5,     //!< 端点の左右に沿って３つ点を設定する場合
            LR5 = 6,     //!< 端点の左右に沿って５つ点を設定する場合
            LR7 = 7,     //!< 端点の左右に沿って７つ点を設定する場合
            TB3 = 8,     //!< 端点の上下に沿って３つ点を設定する場合
            TB5 = 9,     //!< 端点の上下に沿って５つ点を設定する場合
            TB7 = 10,     //!< 端点の上下に沿って７つ点を設定する場合
        }
        /*!
        \if lang_eq_ja
        \brief 列挙型：内部の点の数を設定するための

        5、9、13、25の点で設定する場合を定義する

        \endif
        */
        public enum E_InnerPoint
        {
            /// <summary>
            /// These members are stored in the settings file as the text of the point count ("5",
            /// "9", "13", "25"), not as these ordinals. Unknown text leaves InnerPoint unchanged,
            /// which is Point9 on a fresh object.
            /// </summary>
            Point5 = 0,
            Point9 = 1,
            Point13 = 2,
            Point25 = 3,
        }
        /// <summary>
        /// Save writes these as "no", "5s", "10s", "30s", "1m", "2m" or "click". On load, any text
        /// not among the last six maps to not_wait, which is how "no" survives a save and reload.
        /// </summary>
        public enum E_StarTiming
        {
            not_wait = 0,
            after_5Second = 1,
            after_10Second = 2,
            after_30Second = 3,
            after_1Minute = 4,
            after_2Minute = 5,
            after_click = 6,
        }

        /// <summary>
        /// Empty while the normal-start file is loaded; otherwise the full path of the loaded or
        /// last saved settings file. SetOptionFile and Save keep this rule by comparing paths
        /// against TuujouFileName, ignoring case.
        /// </summary>
        private string mOptionFileName = "";
        /// <summary>
        /// The getter returns display text: a fixed Japanese label when no named file is loaded,
        /// otherwise the file's base name, so C:\x\Room1.calData gives Room1. The setter stores the
        /// value as given and raises no change notification.
        /// </summary>
        public string OptionFileName
        {
            set
            {
                mOptionFileName = value;
            }
            get
            {
                if (mOptionFileName == "") return "通常の起動用です。";
                return Path.GetFileNameWithoutExtension(mOptionFileName);
            }
        }
        /// <summary>
        /// Holds the raw interval 5, 10, 15 or 20. HoseiClickNinsikiInterval enforces this on load,
        /// and the ClickNinsikiInterval setter only writes these values.
        /// </summary>
        private int mClickNinsikiInterval;
        /// <summary>
        /// Set through NowMovingSize and read only by MovingImagePoint.
        /// </summary>
        private double mNowMovingSize;
        /// <summary>
        /// Advanced by ChangeImage and never reset here. It is taken modulo the use list count when
        /// GetCalibrationImageFileName chooses a file.
        /// </summary>
        private int mCurrentImageNumber;
        /// <summary>
        /// Stored 1-based in the range 1 to 5, enforced on load by HoseiClickNinsikiCount and by
        /// the setter. The public property exposes it 0-based.
        /// </summary>
        private int mPositioningEndClickCount;
        /// <summary>
        /// Same 1-to-5 storage and 0-based exposure as mPositioningEndClickCount.
        /// </summary>
        private int mCalibrationCancelClickCount;
        /// <summary>
        /// Loaded with the fallback 50. MoveStartSize returns it in rotate mode, and it is saved
        /// without any range check.
        /// </summary>
        private int mCalibrationPointSize;
        /// <summary>
        /// Rebuilt by SetUseCalibrationImageFiles. Its order follows the folder listing, not the
        /// order of the used list, and Save writes this collection, not the path list.
        /// </summary>
        private ObservableCollection<CustomItem> mUseImageList;
        /// <summary>
        /// Holds every .png in the image folder that is not in the used list; rebuilt by
        /// SetWaitCalibrationImageFiles.
        /// </summary>
        private ObservableCollection<CustomItem> mWaitImageList;
        /// <summary>
        /// Full paths of the chosen images, from which both collections are derived. Any change
        /// here must be followed by the two rebuild methods, or the bound lists go stale.
        /// </summary>
        private List<string> UsedCaribrationImageFiles = new List<string>();
        private int mListBoxSelectedIndex = -1;
        /// <summary>
        /// Seconds for one move. MoveIntervalIndex exposes it minus 2, so index 0 means 2 seconds.
        /// </summary>
        private int mMoveInterval = 2;
        /// <summary>
        /// Number of full turns. EndAngle multiplies it by 360, and RoutateCountIndex exposes it
        /// minus 1.
        /// </summary>
        private int mRoutateCount = 1;
        /// <summary>
        /// Saved as the integers 0, 1 and 2 under the MoveKind key. Other stored integers load as
        /// zoom, and MoveKindIndex casts its index straight to this type.
        /// </summary>
        public enum E_MoveKind
        {
            zoom = 0,
            rotate = 1,
            both = 2,
        }        
        private E_MoveKind mMoveKind;
        private bool mUseGuideLine = true;
        /// <summary>
        /// Overwritten on every load, because SetOptionFile assigns mStartTiming on every branch,
        /// including the final else.
        /// </summary>
        private E_StarTiming mStartTiming = E_StarTiming.after_10Second;
        /// <summary>
        /// Only a fallback: SetOptionFile keeps this value when the stored token matches none of
        /// its cases.
        /// </summary>
        private E_EdgePoint EdgePoint = E_EdgePoint.none;
        /// <summary>
        /// Only a fallback, kept when the stored InnerPoint text is none of "5", "9", "13" or "25".
        /// </summary>
        private E_InnerPoint InnerPoint = E_InnerPoint.Point9;
        /// <summary>
        /// Replaced in SetOptionFile, which the constructor calls, so bindings read the loaded
        /// color rather than this one.
        /// </summary>
        private SolidColorBrush mBackgroundColor =
            new SolidColorBrush(Color.FromRgb(245, 70, 90));
        /// <summary>
        /// Returned unchanged by both ToLineX2 and ToLineY2; nothing in this class assigns it
        /// again.
        /// </summary>
        int p = 8;

        /// <summary>
        /// Releases the GDI bitmap handle that Bitmap.GetHbitmap creates in CalibrationPointImage.
        /// Without this call the handle would stay allocated after the WPF copy is made.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        /*!
        \if lang_eq_ja
        \brief コンストラクタです

        操作に必要なデータを初期化します。
        \endif
        */
        public COptionData()
        {
            // Both collections must exist before SetOptionFile runs, because it clears and refills
            // them.
            mUseImageList = new ObservableCollection<CustomItem>();
            mWaitImageList = new ObservableCollection<CustomItem>();
            // Loading the normal-start path makes SetOptionFile leave mOptionFileName empty.
            SetOptionFile(TuujouFileName);
        }
        /// <summary>
        /// Full path of the normal-start settings file inside CData.AldeZoFolder. Callers compare
        /// it ignoring case to tell it apart from named files.
        /// </summary>
        private string TuujouFileName
        {
            get
            {
                return CData.AldeZoFolder + "\\通常起動用.calData";
            }
        }
        /// <summary>
        /// Replaces every loaded setting from opfnm, then rebuilds both image lists and raises an
        /// empty-name change so all bindings reread. opfnm must not be null, since ToUpperInvariant
        /// is called on it before anything else.
        /// </summary>
        public void SetOptionFile(string opfnm)
        {
            // The match ignores case, so the normal-start path written in other case still counts
            // as the normal-start file and shows the label.
            if (opfnm.ToUpperInvariant() == TuujouFileName.ToUpperInvariant())
            {
                mOptionFileName = "";
            }
            else
            {
                mOptionFileName = opfnm;
            }
            
            // A new COptionFile is created for each load, so no values are carried over from an
            // earlier file.
            COptionFile ComOpFile = new COptionFile();

            ComOpFile.LoadFile(opfnm);
            // Each color channel is read as text and converted to a byte. A value that is not an
            // integer from 0 to 255, such as "300" or "abc", makes Convert.ToByte throw, and the
            // catch sets the channel to 0 rather than to the fallback text.
            string tsr = ComOpFile.GetValue("BackgroundColorRed", "207");
            byte r;
            try
            {
                r = Convert.ToByte(tsr);
            }
            catch
            {
                r = 0;
            }
            tsr = ComOpFile.GetValue("BackgroundColorBlue", "203");
            byte b;
            try
            {
                b = Convert.ToByte(tsr);
            }
            catch
            {
                b = 0;
            }
            tsr = ComOpFile.GetValue("BackgroundColorGreen", "236");
            byte g;
            try
            {
                g = Convert.ToByte(tsr);
            }
            catch
            {
                g = 0;
            }
            // Color.FromRgb takes red, green, blue, so the channels read above in red, blue, green
            // order are put back in order here. With the fallbacks the brush is RGB(207, 236,
            // 203).
            mBackgroundColor =
                new SolidColorBrush(Color.FromRgb(r, g, b));
            //point
            tsr = ComOpFile.GetValue("InnerPoint", "9");
            // The compare is exact and case-sensitive. Text that matches no case leaves InnerPoint
            // as it was.
            if (tsr == "5") InnerPoint = E_InnerPoint.Point5;
            else if (tsr == "9") InnerPoint = E_InnerPoint.Point9;
            else if (tsr == "13") InnerPoint = E_InnerPoint.Point13;
            else if (tsr == "25") InnerPoint = E_InnerPoint.Point25;

            //Side
            tsr = ComOpFile.GetValue("EdgePoint", "no");
            // These tokens must match the ones Save writes, such as "coner" for corner; if they
            // differ, a saved file reloads as a different choice or keeps the previous one.
            if (tsr == "no") EdgePoint = E_EdgePoint.none;
            else if (tsr == "b3") EdgePoint = E_EdgePoint.both3;
            else if (tsr == "b5") EdgePoint = E_EdgePoint.both5;
            else if (tsr == "b7") EdgePoint = E_EdgePoint.both7;
            else if (tsr == "coner") EdgePoint = E_EdgePoint.corner;
            else if (tsr == "lr3") EdgePoint = E_EdgePoint.LR3;
            else if (tsr == "lr5") EdgePoint = E_EdgePoint.LR5;
            else if (tsr == "lr7") EdgePoint = E_EdgePoint.LR7;
            else if (tsr == "tb3") EdgePoint = E_EdgePoint.TB3;
            else if (tsr == "tb5") EdgePoint = E_EdgePoint.TB5;
            else if (tsr == "tb7") EdgePoint = E_EdgePoint.TB7;

            //StartTiming
            tsr = ComOpFile.GetValue("StartTiming", "10s");
            // Unlike the two blocks above, this chain ends in an else, so an unknown token resets
            // to not_wait instead of keeping the earlier value.
            if (tsr == "5s")
            {
                mStartTiming = E_StarTiming.after_5Second;
            }
            else if (tsr == "10s")
            {
                mStartTiming = E_StarTiming.after_10Second;
            }
            else if (tsr == "30s")
            {
                mStartTiming = E_StarTiming.after_30Second;
            }
            else if (tsr == "1m")
            {
                mStartTiming = E_StarTiming.after_1Minute;
            }
            else if (tsr == "2m")
            {
                mStartTiming = E_StarTiming.after_2Minute;
            }
            else if (tsr == "click")
            {
                mStartTiming = E_StarTiming.after_click;
            }
            else
            {
                mStartTiming = E_StarTiming.not_wait;
            }

            // Cleared first, so loading a second file replaces the used images of the first
            // instead of merging with them.
            UsedCaribrationImageFiles.Clear();
            // The stored value is a comma-separated list of base names, read token by token with
            // GetNext until it returns null. Each name becomes ImageFolder\name.png, so
            // "star,ring" gives two paths.
            VelleZo.StrToken str = new VelleZo.StrToken(ComOpFile.GetValue("UsedCalibrationImageFiles", ""));
            string ts = str.GetNext(",");
            while (ts != null)
            {
                string filenm = CData.ImageFolder+"\\"+ts+".png";
                // Only files that exist are kept, so an image removed from the folder since the
                // last save silently drops out of the used list.
                if (File.Exists(filenm)) UsedCaribrationImageFiles.Add(filenm);
                ts = str.GetNext(",");
            }
            mUseGuideLine = ComOpFile.GetValue("UseGuideLine", true);
            mCalibrationPointSize = ComOpFile.GetValue("CalibrationPointSize", 50);
            mClickNinsikiInterval = ComOpFile.GetValue("ClickNinsikiInterval", 10);
            // Any interval other than 5, 10, 15 or 20 becomes 10, keeping the value inside the
            // mapping used by ClickNinsikiInterval.
            mClickNinsikiInterval = HoseiClickNinsikiInterval(mClickNinsikiInterval);
            mPositioningEndClickCount = ComOpFile.GetValue("PositioningEndClickCount", 1);
            // Counts outside 1 to 5 become 3, so a stored 0 loads as 3, not as the fallback 1.
            mPositioningEndClickCount = HoseiClickNinsikiCount(mPositioningEndClickCount);
            mCalibrationCancelClickCount = ComOpFile.GetValue("CalibrationCancelClickCount", 3);
            mCalibrationCancelClickCount = HoseiClickNinsikiCount(mCalibrationCancelClickCount);
            // MoveInterval and RoutateCount are taken as stored, with no range check.
            mMoveInterval = ComOpFile.GetValue("MoveInterval", 2);
            mRoutateCount = ComOpFile.GetValue("RoutateCount", 1);
            // Integers other than 0, 1 and 2 load as zoom, the same result as 0.
            int im = ComOpFile.GetValue("MoveKind", 0);
            switch (im)
            {
                case 0:
                    mMoveKind = E_MoveKind.zoom;
                    break;
                case 1:
                    mMoveKind = E_MoveKind.rotate;
                    break;
                case 2:
                    mMoveKind = E_MoveKind.both;
                    break;
                default:
                    mMoveKind = E_MoveKind.zoom;
                    break;
            }

            // Both rebuilds read UsedCaribrationImageFiles, so that list must be complete before
            // either of them runs.
            SetUseCalibrationImageFiles();
            SetWaitCalibrationImageFiles();
            // An empty property name tells WPF bindings that every property may have changed.
            OnPropertyChanged("");
       }
        /// <summary>
        /// Adds, in folder order, each .png whose path appears in the used list, ignoring case. A
        /// used path with no file adds nothing. A path listed twice still adds one item, because
        /// the inner loop breaks at the first match.
        /// </summary>
        private void SetUseCalibrationImageFiles()
        {
            mUseImageList.Clear();
            string[] strs = CalibrationImages;
            foreach (string s in strs)
            {
                foreach (string s1 in UsedCaribrationImageFiles)
                {
                    if (s.ToUpperInvariant() == s1.ToUpperInvariant())
                    {
                        CustomItem o = new CustomItem();
                        o.FileName = s;
                        mUseImageList.Add(o);
                        break;
                    }
                }
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーション開始時のキャリブレーションポイントの大きさ

        キャリブレーションポイントの開始時の大きさの取得、設定を行う

        \return キャリブレーション開始時のキャリブレーションポイントの大きさを返す
        \endif
        */
        public double MoveStartSize
        {
            // Rotate mode starts at the full point size. Zoom and both start at 3, so those modes
            // begin with a very small point.
            get
            {
                if (mMoveKind == E_MoveKind.rotate) return mCalibrationPointSize;
                return 3;
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーションポイントの移動時の動作にかかる時間

        キャリブレーションポイントの移動時の動作にかかる時間を設定する

        \return キャリブレーションポイントの移動時の動作にかかる時間を返す
        \endif
        */
        public Duration MoveInterval
        {
            get
            {
                // Whole seconds only; an mMoveInterval of 2 gives a duration of 00:00:02.
                return new Duration(new TimeSpan(0, 0, mMoveInterval));
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーションポイントの全部移動する時間

        キャリブレーションポイントの全部移動する時間を設定する
        \endif
        */
        public Duration MoveInterval2
        {
            get
            {
                // Twice MoveInterval, so an mMoveInterval of 2 gives 4 seconds.
                return new Duration(new TimeSpan(0, 0, mMoveInterval * 2));

            }
        }
        /// <summary>
        /// Moves wait item n into the used list and rebuilds both lists. The file name is read
        /// before the rebuild because n indexes the wait list as it is now; an n outside the list
        /// throws from the collection indexer.
        /// </summary>
        public void SelectWaitImage(int n)
        {
            string filenm = WaitImageList[n].FileName;
            UsedCaribrationImageFiles.Add(filenm);
            SetUseCalibrationImageFiles();
            SetWaitCalibrationImageFiles();
        }
        /// <summary>
        /// Deletes the image file from disk, then rebuilds only the wait list. The used list needs
        /// no update, since a wait item is never in it.
        /// </summary>
        public void DeleteWaitImage(int n)
        {
            File.Delete(WaitImageList[n].FileName);
            SetWaitCalibrationImageFiles();
        }
        /// <summary>
        /// Moves use item n back to the wait list by removing its path from the used list and
        /// rebuilding both lists.
        /// </summary>
        public void SelectUseImage(int n)
        {
            string filenm = UseImageList[n].FileName;
            // Matched ignoring case, as the lists are built.
            UsedCaribrationImageFiles.RemoveAll(s1 => s1.ToUpperInvariant() == filenm.ToUpperInvariant());
            SetUseCalibrationImageFiles();
            SetWaitCalibrationImageFiles();
        }
        /// <summary>
        /// Being public, this can be called to rescan the folder after files change. Each .png
        /// whose path matches no used path, ignoring case, is added; the flag f records whether the
        /// inner loop found a match.
        /// </summary>
        public void SetWaitCalibrationImageFiles()
        {
            mWaitImageList.Clear();
            string[] strs = CalibrationImages;
            foreach (string s in strs)
            {
                bool f = false;
                foreach (string s1 in UsedCaribrationImageFiles)
                {
                    if (s.ToUpperInvariant() == s1.ToUpperInvariant())
                    {
                        f = true;
                        break;
                    }
                }
                if (f == false)
                {
                    CustomItem o = new CustomItem();
                    o.FileName = s;
                    mWaitImageList.Add(o);
                }
            }
        }
        /// <summary>
        /// Rescans the folder on every read, so each rebuild reflects the files on disk at that
        /// moment.
        /// </summary>
        string[] CalibrationImages
        {
            get
            {
                // Only .png files are listed: the images are saved as .png, and the used list is
                // rebuilt from base names as .png paths.
                return Directory.GetFiles(CData.ImageFolder, "*.png");
            }
        }
        /*!
       \if lang_eq_ja
       \brief 設定情報を保存する

       引数で保存先ファイル名を指定する（空の場合は現在の設定ファイル）
       キャリブレーションに用いる設定情報を保存する

       \endif
       */
        public void Save(string opfnm)
        {
            string fnm;
            if (opfnm == "")
            {
                fnm = mOptionFileName;
            }
            else
            {
                fnm = opfnm;
            }
            // A fresh COptionFile is filled here; the object used for loading is not kept.
            COptionFile ComOpFile = new COptionFile();

            int i;
            // Channels are written as integers, which SetOptionFile later reads back through
            // Convert.ToByte.
            i = mBackgroundColor.Color.R;
            ComOpFile.SetValue("BackgroundColorRed", i);
            i = mBackgroundColor.Color.G;
            ComOpFile.SetValue("BackgroundColorGreen", i);
            i = mBackgroundColor.Color.B;
            ComOpFile.SetValue("BackgroundColorBlue", i);

            // The "30s" starting value is reached only for an enum value outside the cases, which
            // no setter or load path produces.
            string ts = "30s";
            switch (mStartTiming){
                case E_StarTiming.not_wait:
                    ts = "no";
                    break;
                case E_StarTiming.after_5Second:
                    ts = "5s";
                    break;
                case E_StarTiming.after_10Second:
                    ts = "10s";
                    break;
                case E_StarTiming.after_30Second:
                    ts = "30s";
                    break;
                case E_StarTiming.after_1Minute:
                    ts = "1m";
                    break;
                case E_StarTiming.after_2Minute:
                    ts = "2m";
                    break;
                case E_StarTiming.after_click:
                    ts = "click";
                    break;
            }
            ComOpFile.SetValue("StartTiming", ts);
            // This mapping mirrors the token chain in SetOptionFile; change both together.
            ts = "no";
            switch (EdgePoint)
            {
                case E_EdgePoint.none:
                    ts = "no";
                    break;
                case E_EdgePoint.both3:
                    ts = "b3";
                    break;
                case E_EdgePoint.both5:
                    ts = "b5";
                    break;
                case E_EdgePoint.both7:
                    ts = "b7";
                    break;
                case E_EdgePoint.corner:
                    ts = "coner";
                    break;
                case E_EdgePoint.LR3:
                    ts = "lr3";
                    break;
                case E_EdgePoint.LR5:
                    ts = "lr5";
                    break;
                case E_EdgePoint.LR7:
                    ts = "lr7";
                    break;
                case E_EdgePoint.TB3:
                    ts = "tb3";
                    break;
                case E_EdgePoint.TB5:
                    ts = "tb5";
                    break;
                case E_EdgePoint.TB7:
                    ts = "tb7";
                    break;
            }
            ComOpFile.SetValue("EdgePoint", ts);
            ts = "9";
            switch (InnerPoint)
            {
                case E_InnerPoint.Point5:
                    ts = "5";
                    break;
                case E_InnerPoint.Point9:
                    ts = "9";
                    break;
                case E_InnerPoint.Point13:
                    ts = "13";
                    break;
                case E_InnerPoint.Point25:
                    ts = "25";
                    break;
            }
            ComOpFile.SetValue("InnerPoint", ts);
            ComOpFile.SetValue("UseGuideLine", mUseGuideLine);
            ComOpFile.SetValue("ClickNinsikiInterval", mClickNinsikiInterval);
            ComOpFile.SetValue("PositioningEndClickCount", mPositioningEndClickCount);
            ComOpFile.SetValue("CalibrationCancelClickCount", mCalibrationCancelClickCount);
            // Joins the base names of the use list with commas, so items C:\img\star.png and
            // C:\img\ring.png give "star,ring". The folder and extension are added back on load.
            string vs="";
            foreach (CustomItem o in mUseImageList)
            {
                if (vs != "")
                {
                    vs += ",";
                }
                vs += Path.GetFileNameWithoutExtension(o.FileName);
            }
            ComOpFile.SetValue("UsedCalibrationImageFiles", vs);
            // Writes through the CalibrationPointSize property, which returns the same field.
            ComOpFile.SetValue("CalibrationPointSize", CalibrationPointSize);
            ComOpFile.SetValue("MoveInterval", mMoveInterval);
            ComOpFile.SetValue("RoutateCount", mRoutateCount);
            int i1;
            // Mirrors the integer mapping read in SetOptionFile.
            switch (mMoveKind)
            {
                case E_MoveKind.zoom:
                    i1 = 0;
                    break;
                case E_MoveKind.rotate:
                    i1 = 1;
                    break;
                case E_MoveKind.both:
                    i1 = 2;
                    break;
                default:
                    i1 = 0;
                    break;
            }
            ComOpFile.SetValue("MoveKind", i1);
            ComOpFile.Save(fnm);
            // Saving to the normal-start path leaves mOptionFileName as it was. Any other path
            // becomes the current file, which also makes EnabledOrverWrite true.
            if (fnm.ToUpperInvariant() != TuujouFileName.ToUpperInvariant())
            {
                mOptionFileName = fnm;
                OnPropertyChanged("OptionFileName");
                OnPropertyChanged("EnabledOrverWrite");
            }
        }
        /// <summary>
        /// True for rotate and both, the two modes in which EndAngle uses mRoutateCount.
        /// </summary>
        public bool EnabledKaiten
        {
            get
            {
                if (mMoveKind == E_MoveKind.zoom) return false;
                else return true;
            }
        }
        /// <summary>
        /// False while the normal-start file is loaded.
        /// </summary>
        public bool EnabledOrverWrite
        {
            get
            {
                if (mOptionFileName == "") return false;
                else return true;
            }
        }
        /*!
        \if lang_eq_ja
        \brief クリック認識感覚を設定する

        クリック認識感覚の取得、設定を行う
        \endif
        */
        public int ClickNinsikiInterval
        {
            // Exposes the raw interval as a list index: 5 gives 0, 10 gives 1, 15 gives 2 and 20
            // gives 3, and any other value reads as 1. The setter maps back, so index 2 stores 15,
            // and an unknown index stores 10.
            get
            {
                int i=0;
                switch (mClickNinsikiInterval)
                {
                    case 5:
                        i = 0;
                        break;
                    case 10:
                        i = 1;
                        break;
                    case 15:
                        i = 2;
                        break;
                    case 20:
                        i = 3;
                        break;
                    default:
                        i = 1;
                        break;
                }
                return i;
            }
            set
            {
                int i;
                switch (value)
                {
                    case 0:
                        i = 5;
                        break;
                    case 1:
                        i = 10;
                        break;
                    case 2:
                        i = 15;
                        break;
                    case 3:
                        i = 20;
                        break;
                    default:
                        i = 10;
                        break;
                }
                mClickNinsikiInterval = i;
                OnPropertyChanged("ClickNinsikiInterval");
            }
        }
        /// <summary>
        /// Keeps 5, 10, 15 or 20 as is and turns any other value into 10.
        /// </summary>
        private int HoseiClickNinsikiInterval(int n)
        {
            switch (n)
            {
                case 5:
                    break;
                case 10:
                    break;
                case 15:
                    break;
                case 20:
                    break;
                default:
                    n = 10;
                    break;
            }
            return n;
        }
        /*!
        \if lang_eq_ja
        \brief 現在のポイントの大きさを設定する

        現在のポイントの大きさの設定を行う
        \endif
        */
        public double NowMovingSize
        {
            // Write-only. The setter notifies MovingImagePoint, the property derived from this
            // value, rather than its own name.
            set
            {
                mNowMovingSize = value;
                OnPropertyChanged("MovingImagePoint");
            }
        }
        /*!
        \if lang_eq_ja
        \brief 移動するポイントの画像の位置を取得

        移動するポイントの画像の位置を取得する
        \endif
        */
        public double MovingImagePoint
        {
            get
            {
                // Half of what is left of 110 after the current size. Size 50 gives 30, size 3
                // gives 53.5, and sizes above 110 give negative results.
                return (110-mNowMovingSize)/2;
            }
        }

        /*!
        \if lang_eq_ja
        \brief このメソッドを呼ぶと、順にキャリブレーション画像を更新します。

        キャリブレーション画像は、
        使用リストの数を超えたら、
        最初に戻ります。
        \endif
        */
        public void ChangeImage()
        {
            // Only the counter changes. Raising CalibrationPointImage makes bindings read that
            // property again, which loads the next file.
            mCurrentImageNumber++;
            OnPropertyChanged("CalibrationPointImage");
        }

        /*!
        \if lang_eq_ja
        \brief キャリブレーション位置決め完了クリック回数を取得・設定

        キャリブレーション位置決め完了クリック回数を取得・設定を行う
        \endif
        */
        public int PositioningEndClickCount
        {
            get
            {
                // Stored 1 to 5 and exposed 0 to 4, so a stored 3 reads as 2.
                return mPositioningEndClickCount-1;
            }
            set
            {
                // Index 2 stores 3. A result outside 1 to 5, such as from index 7, is replaced by
                // 3, which reads back as index 2.
                mPositioningEndClickCount = value + 1;
                if (mPositioningEndClickCount <= 0 || mPositioningEndClickCount > 5)
                {
                    mPositioningEndClickCount = 3;
                }
                OnPropertyChanged("PositioningEndClickCount");
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーション中断クリック回数を取得・設定

        キャリブレーション中断クリック回数を取得・設定を行う
        \endif
        */
        public int CalibrationCancelClickCount
        {
            get
            {
                // Same 0-based exposure as PositioningEndClickCount.
                return mCalibrationCancelClickCount-1;
            }
            set
            {
                // Same range rule as PositioningEndClickCount: a result outside 1 to 5 becomes 3.
                mCalibrationCancelClickCount = value + 1;
                if (mCalibrationCancelClickCount <= 0 || mCalibrationCancelClickCount > 5)
                {
                    mCalibrationCancelClickCount = 3;
                }
                OnPropertyChanged("CalibrationCancelClickCount");
            }
        }
        /// <summary>
        /// Range rule used on load. The two count setters repeat it inline.
        /// </summary>
        private int HoseiClickNinsikiCount(int n)
        {
            if (n <= 0 || n > 5)
            {
                n = 3;
            }
            return n;
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーションポイントの大きさを取得・設定

        キャリブレーションポイントの大きさを取得・設定を行う
        \endif
        */
        public int CalibrationPointSize
        {
            // No range check: any integer is stored and notified.
            get
            {
                return mCalibrationPointSize;
            }
            set
            {
                mCalibrationPointSize = value;
                OnPropertyChanged("CalibrationPointSize");
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーション画像ファイル名を取得

        キャリブレーション画像ファイル名を取得する
        \endif
        */
        public string GetCalibrationImageFileName()
        {
            // Picks the use-list item at mCurrentImageNumber modulo the count, so a counter of 7
            // with 3 items gives item 1. An empty list or a missing file falls back to
            // DefaultCalibrationImage.png in the entry assembly's folder.
            string filenm = "";
            if(mUseImageList.Count > 0)
            {
                int cn = mCurrentImageNumber % mUseImageList.Count;
                filenm = mUseImageList[cn].FileName;
                if (!File.Exists(filenm))
                {
                    filenm = "";
                }
            }
            if (filenm == "")
            {
                string projectfile
                    = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                filenm = projectfile + "\\DefaultCalibrationImage.png";
            }
            return filenm;
        }
        /*!
        \if lang_eq_ja
        \brief ListBoxの選択番号を設定

        ListBoxの選択番号の設定を行う
        \endif
        */
        public int ListBoxSelectedIndex
        {
            set
            {
                mListBoxSelectedIndex = value;
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーションポイントの移動時の動作にかかる時間の選択番号を取得・設定

        キャリブレーションポイントの移動時の動作にかかる時間の選択番号を取得・設定を行う
        \endif
        */
        public int MoveIntervalIndex
        {
            // Index 0 means 2 seconds. The setter raises an empty-name change because MoveInterval
            // and MoveInterval2 both derive from this field.
            get
            {
                return mMoveInterval-2;
            }
            set
            {
                mMoveInterval = value + 2;
                OnPropertyChanged("");
            }
        }
        /*!
        \if lang_eq_ja
        \brief 数値を設定して、拡大縮小、回転、両方のいづれかを設定する

        数値を設定して、拡大縮小、回転、両方のいづれかを設定しを行う

        数値が0の場合はE_MoveKind.zoom
        数値が1の場合はE_MoveKind.rotate
        数値が2の場合はE_MoveKind.both

        \endif
        */
        public int MoveKindIndex
        {
            // The getter maps zoom, rotate and both to 0, 1 and 2. The setter casts the index
            // straight to E_MoveKind, which works because the enum values are those same numbers.
            // It raises an empty-name change because EnabledKaiten, MoveStartSize and EndAngle all
            // depend on the mode.
            get
            {
                int i=0;
                switch (mMoveKind)
                {
                    case E_MoveKind.zoom:
                        i = 0;
                        break;
                    case E_MoveKind.rotate:
                        i = 1;
                        break;
                    case E_MoveKind.both:
                        i = 2;
                        break;
                    default:
                        i = 1;
                        break;
                }
                return i;
            }
            set
            {
                mMoveKind = (E_MoveKind)value;
                OnPropertyChanged("");
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーションポイントの回転数の選択番号を取得・設定

        キャリブレーションポイントの回転数の選択番号を取得・設定を行う
        \endif
        */
        public int RoutateCountIndex
        {
            // Index 0 means one turn. The empty-name change also refreshes EndAngle.
            get
            {
                return mRoutateCount-1;
            }
            set
            {
                mRoutateCount = value + 1;
                OnPropertyChanged("");
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーション画像

        キャリブレーション画像を取得する
        \endif
        */
        public ImageSource CalibrationPointImage
        {
            // Copies the chosen image into the top-left of a new square bitmap whose side is the
            // larger dimension, so a 200x120 image gives a 200x200 bitmap with 80 empty rows below
            // it. The GDI handle from GetHbitmap is turned into a WPF BitmapSource and released in
            // finally, even if the conversion throws.
            get
            {
                ImageSource cpi = null;
                // The file is read again on every get, so each refresh of this binding reloads it
                // from disk.
                Bitmap b = new Bitmap(GetCalibrationImageFileName());
                int m;
                if (b.Height > b.Width)
                {
                    m = b.Height;
                }
                else
                {
                    m = b.Width;
                }
                Rectangle rect = new Rectangle(0, 0, b.Width, b.Height);
                Bitmap bmp = new System.Drawing.Bitmap(m, m);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // The same source and destination rectangle copies the pixels at their
                    // original size, with no scaling.
                    g.DrawImage(b, rect, rect, GraphicsUnit.Pixel);
                }
                // Disposed before the conversion so the source file is no longer held open.
                b.Dispose();
                IntPtr hBitmap = bmp.GetHbitmap();
                try
                {
                    cpi
                     = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                      hBitmap,
                      IntPtr.Zero,
                      Int32Rect.Empty,
                      BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    bmp.Dispose();
                    DeleteObject(hBitmap);
                }
                return cpi;
            }
        }
        /*!
        \if lang_eq_ja
        \brief ガイドラインを表示するかどうかを取得・設定

        ガイドラインを表示するかどうかを取得・設定する
        \endif
        */
        public bool UseGuideLine
        {
            get
            {
                return mUseGuideLine;
            }
            set
            {
                mUseGuideLine = value;
                OnPropertyChanged("UseGuideLine");
            }
        }
        /*!
        \if lang_eq_ja
        \brief 移動終了する角度を取得する

        移動終了する角度を取得する

        E_MoveKind.zoom(拡大縮小)の場合は、角度は０度です
        それ以外の場合は、mRoutateCount(設定された回転数)×360度です。

        \endif
        */
        public int EndAngle
        {
            get
            {
                if (mMoveKind == E_MoveKind.zoom) return 0;
                return mRoutateCount * 360;
            }
        }
        /*!
        \if lang_eq_ja
        \brief キャリブレーションを始めるタイミングを取得

        キャリブレーションを始めるタイミングを取得
        \endif
        */
        public bool StartTimingNoWait
        {
            // This and the properties that follow act as radio buttons and ignore a write of
            // false. Only the option being checked changes mStartTiming, and the empty-name change
            // lets the previously checked option read false.
            get
            {
                if (mStartTiming == E_StarTiming.not_wait) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.not_wait;
                    OnPropertyChanged("");
                }
            }
        }
        public bool StartTiming10Second
        {
            get
            {
                if (mStartTiming == E_StarTiming.after_10Second) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.after_10Second;
                    OnPropertyChanged("");
                }
            }
        }
        public bool StartTiming5Second
        {
            get
            {
                if (mStartTiming == E_StarTiming.after_5Second) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.after_5Second;
                    OnPropertyChanged("");
                }
            }
        }
        public bool StartTiming30Second
        {
            get
            {
                if (mStartTiming == E_StarTiming.after_30Second) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.after_30Second;
                    OnPropertyChanged("");
                }
            }
        }
        public bool StartTiming1Minute
        {
            get
            {
                if (mStartTiming == E_StarTiming.after_1Minute) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.after_1Minute;
                    OnPropertyChanged("");
                }
            }
        }
        public bool StartTiming2Minute
        {
            get
            {
                if (mStartTiming == E_StarTiming.after_2Minute) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.after_2Minute;
                    OnPropertyChanged("");
                }
            }
        }
        public bool StartTimingClick
        {
            get
            {
                if (mStartTiming == E_StarTiming.after_click) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    mStartTiming = E_StarTiming.after_click;
                    OnPropertyChanged("");
                }
            }
        }
        /*!
        \if lang_eq_ja

        \brief どのようなタイプで各端点に点を表示するか取得・設定

        corner：端点の４隅に点を設定する場合
        both3～both7：端点の横に沿って３つ～７つ点を設定する場合
        LR3～LR7：端点の左右に沿って３つ～７つ点を設定する場合
        TB3～TB7：端点の上下に沿って３つ～７つ点を設定する場合

        \endif
        */
        public bool EdgeNone
        {
            // The same radio pattern as the start-timing properties, applied to EdgePoint.
            get
            {
                if (EdgePoint == E_EdgePoint.none) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.none;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeConer
        {
            get
            {
                if (EdgePoint == E_EdgePoint.corner) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.corner;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeBoth3
        {
            get
            {
                if (EdgePoint == E_EdgePoint.both3) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.both3;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeBoth5
        {
            get
            {
                if (EdgePoint == E_EdgePoint.both5) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.both5;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeBoth7
        {
            get
            {
                if (EdgePoint == E_EdgePoint.both7) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.both7;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeLR3
        {
            get
            {
                if (EdgePoint == E_EdgePoint.LR3) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.LR3;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeLR5
        {
            get
            {
                if (EdgePoint == E_EdgePoint.LR5) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.LR5;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeLR7
        {
            get
            {
                if (EdgePoint == E_EdgePoint.LR7) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.LR7;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeTB3
        {
            get
            {
                if (EdgePoint == E_EdgePoint.TB3) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.TB3;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeTB5
        {
            get
            {
                if (EdgePoint == E_EdgePoint.TB5) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.TB5;
                    OnPropertyChanged("");
                }
            }
        }
        public bool EdgeTB7
        {
            get
            {
                if (EdgePoint == E_EdgePoint.TB7) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    EdgePoint = E_EdgePoint.TB7;
                    OnPropertyChanged("");
                }
            }
        }
        /*!
        \if lang_eq_ja
        \brief 内部に表示する点の数をを取得・設定

        Point5:5つ表示する場合
        Point9:9つ表示する場合
        Point13:13つ表示する場合
        Point25:25つ表示する場合

        \endif
        */
        public bool Point5
        {
            // The same radio pattern, applied to InnerPoint.
            get
            {
                if (InnerPoint == E_InnerPoint.Point5) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    InnerPoint = E_InnerPoint.Point5;
                    OnPropertyChanged("");
                }
            }
        }
        public bool Point9
        {
            get
            {
                if (InnerPoint == E_InnerPoint.Point9) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    InnerPoint = E_InnerPoint.Point9;
                    OnPropertyChanged("");
                }
            }
        }
        public bool Point13
        {
            get
            {
                if (InnerPoint == E_InnerPoint.Point13) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    InnerPoint = E_InnerPoint.Point13;
                    OnPropertyChanged("");
                }
            }
        }
        public bool Point25
        {
            get
            {
                if (InnerPoint == E_InnerPoint.Point25) return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    InnerPoint = E_InnerPoint.Point25;
                    OnPropertyChanged("");
                }
            }
        }


        /*!
        \if lang_eq_ja
        \brief 背景色を取得・設定

        背景色を取得・設定を行う
        \endif
        */
        public SolidColorBrush BackgroundColor
        {
            // Save reads R, G and B from this brush's Color.
            get
            {
                return mBackgroundColor;
            }
            set
            {
                mBackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 制限点数に達した場合に、ラインを表示させるために必要な初期値
        /// </summary>
        public int ToLineX2
        {
            // ToLineX2 and ToLineY2 both return the field p.
            get
            {
                return p;
            }
        }
        /// <summary>
        /// 制限点数に達した場合に、ラインを表示させるために必要な初期値
        /// </summary>
        public int ToLineY2
        {
            get
            {
                return p;
            }
        }
        /// <summary>
        /// The same collection instance is returned on every read and is refilled in place, so a
        /// bound list receives Clear and Add notifications instead of a new object.
        /// </summary>
        public ObservableCollection<CustomItem> UseImageList
        {
            get
            {
                return mUseImageList;
            }
        }
        public ObservableCollection<CustomItem> WaitImageList
        {
            get
            {
                return mWaitImageList;
            }
        }
    }
}
