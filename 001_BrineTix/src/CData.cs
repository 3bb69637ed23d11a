/*
 * Holds the program's settings as static fields, which LoadOptionData fills from an options file
 * in the AldeZo folder under the user's Documents folder. GetCalibrationImageFileName then picks
 * one image from the list that load built, or the default image next to the executable when that
 * list is empty. UpdateLink compares the executable folder recorded in Calibration.Inf with the
 * running one, and only when they differ does it re-register the .CalData file association and
 * rewrite the record. EnumDisplayNameConverter is a separate XAML converter that turns a bound
 * value into a display name from a list declared in markup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using SetHeartyCalibration;
using VelleZo;

namespace BrineTix
{
    class CData
    {
        /// <summary>
        /// These initial values hold only until LoadOptionData runs, which overwrites each of them;
        /// note that UseGuideLine becomes false there when the file lacks its key, although it
        /// starts here as true.
        /// </summary>
        public static int RoutateCount = 1;
        public static int MoveInterval = 2;
        public static int CalibrationPointSize = 50;
        public static bool UseGuideLine = true;
        public static E_InnerPoint InnerPoint = E_InnerPoint.Point9;
        public static E_EdgePoint EdgePoint = E_EdgePoint.none;
        public static E_StarTiming StartTiming = E_StarTiming.after_10Second;
        /// <summary>
        /// BackgroundColor and StringColor have no value until LoadOptionData builds them from the
        /// color keys.
        /// </summary>
        public static SolidColorBrush BackgroundColor;
        public static Color StringColor;
        public static E_MoveKind MoveKind;
        /// <summary>
        /// These three counts are set only by LoadOptionData, which clamps each of them to a fixed
        /// range.
        /// </summary>
        public static int ClickNinsikiInterval;
        public static int CalibrationCancelClickCount;
        public static int PositioningEndClickCount;

        /// <summary>
        /// Full paths of calibration images that existed on disk at the last load; an empty list
        /// makes GetCalibrationImageFileName fall back to the default image.
        /// </summary>
        private static List<string> UsedCaribrationImageFiles = new List<string>();

        /// <summary>
        /// Wait taken from StartTiming: 5, 10, 30, 60 or 120 matching those second options, 0 for
        /// the click option and -1 for no wait.
        /// </summary>
        public static int NextTick = 0;
        public static int StartTick = 0;

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Returns the default image path when no listed image exists; otherwise it picks a list
        /// entry from the current tick count, so the choice varies between calls.
        /// </summary>
        public static string GetCalibrationImageFileName()
        {
            string fnm = "";
            if (UsedCaribrationImageFiles.Count == 0)
            {
                // The default image is looked up in the entry assembly's directory, not in
                // ImageFolder.
                Assembly asm　= Assembly.GetEntryAssembly();
                string path = asm.Location;
                string dir = Path.GetDirectoryName(path);
                fnm = dir + "\\DefaultCalibrationImage.png";
            }
            else
            {
                // Masking with int.MaxValue clears the sign bit, so a negative wrapped tick count
                // still gives a valid index; for example, a tick of 1000 with 3 files gives 1000 %
                // 3 = 1, the second file.
                int id = (Environment.TickCount & int.MaxValue) % UsedCaribrationImageFiles.Count;
                fnm = UsedCaribrationImageFiles[id];
            }
            return fnm;
        }

        /// <summary>
        /// Named images from the options file are resolved against this folder.
        /// </summary>
        public static string ImageFolder
        {
            get
            {
                return AldeZoFolder + "\\CalibrationImages";
            }
        }

        /// <summary>
        /// An empty name loads the default options file from the AldeZo folder. A key missing
        /// from the file gets the default given to its GetValue call.
        /// </summary>
        public static void LoadOptionData(string fnm)
        {
            string path = fnm;
            if (fnm == "")
            {
                path = AldeZoFolder + "\\通常起動用.calData";
            }
            COptionFile OptionFile = new COptionFile();
            OptionFile.LoadFile(path);
            // Cleared first so that a second load replaces the list instead of adding to it.
            UsedCaribrationImageFiles.Clear();
            string fnms = OptionFile.GetValue("UsedCalibrationImageFiles", "");
            // The value is a comma-separated list of names without extension; the loop runs until
            // GetNext returns null.
            StrToken st = new StrToken(fnms);
            string fn = st.GetNext(",");
            while (fn != null)
            {
                string fnmp = ImageFolder + "\\" + fn + ".png";
                // Names whose .png file is absent are dropped silently, which can leave the list
                // empty.
                if (File.Exists(fnmp))
                {
                    UsedCaribrationImageFiles.Add(fnmp);
                }
                fn = st.GetNext(",");
            }
            UseGuideLine = OptionFile.GetValue("UseGuideLine", false);
            // An InnerPoint value other than 5, 9, 13 or 25 matches no branch and leaves the
            // previous setting in place.
            string kind = OptionFile.GetValue("InnerPoint","9");
            if(kind == "5")
            {
                InnerPoint = E_InnerPoint.Point5;
            }
            else if (kind == "9")
            {
                InnerPoint = E_InnerPoint.Point9;
            }
            else if (kind == "13")
            {
                InnerPoint = E_InnerPoint.Point13;
            }
            else if (kind == "25")
            {
                InnerPoint = E_InnerPoint.Point25;
            }
            // As with InnerPoint, an unrecognized EdgePoint string keeps whatever value EdgePoint
            // already had.
            kind = OptionFile.GetValue("EdgePoint", "no");
            if (kind == "no")
            {
                EdgePoint = E_EdgePoint.none;
            }
            else if (kind == "b3")
            {
                EdgePoint = E_EdgePoint.both3;
            }
            else if (kind == "b5")
            {
                EdgePoint = E_EdgePoint.both5;
            }
            else if (kind == "b7")
            {
                EdgePoint = E_EdgePoint.both7;
            }
            else if (kind == "coner")
            {
                EdgePoint = E_EdgePoint.corner;
            }
            else if (kind == "lr3")
            {
                EdgePoint = E_EdgePoint.LR3;
            }
            else if (kind == "lr5")
            {
                EdgePoint = E_EdgePoint.LR5;
            }
            else if (kind == "lr7")
            {
                EdgePoint = E_EdgePoint.LR7;
            }
            else if (kind == "tb3")
            {
                EdgePoint = E_EdgePoint.TB3;
            }
            else if (kind == "tb5")
            {
                EdgePoint = E_EdgePoint.TB5;
            }
            else if (kind == "tb7")
            {
                EdgePoint = E_EdgePoint.TB7;
            }
            // Unlike the two chains above, this one has a final else, so any unrecognized string
            // selects not_wait with NextTick of -1.
            kind = OptionFile.GetValue("StartTiming", "10s");
            if (kind == "5s")
            {
                StartTiming = E_StarTiming.after_5Second;
                NextTick = 5;
            }
            else if (kind == "10s")
            {
                StartTiming = E_StarTiming.after_10Second;
                NextTick = 10;
            }
            else if (kind == "30s")
            {
                StartTiming = E_StarTiming.after_30Second;
                NextTick = 30;
            }
            else if (kind == "1m")
            {
                StartTiming = E_StarTiming.after_1Minute;
                NextTick = 60;
            }
            else if (kind == "2m")
            {
                StartTiming = E_StarTiming.after_2Minute;
                NextTick = 120;
            }
            else if (kind == "click")
            {
                StartTiming = E_StarTiming.after_click;
                NextTick = 0;
            }
            else
            {
                StartTiming = E_StarTiming.not_wait;
                NextTick = -1;
            }
            // Clamped to 5 through 20 and then rounded down to a multiple of 5; a stored 13
            // becomes 13 - 3 = 10, so only 5, 10, 15 or 20 remain.
            ClickNinsikiInterval = OptionFile.GetValue("ClickNinsikiInterval", 10);
            if (ClickNinsikiInterval < 5) ClickNinsikiInterval = 5;
            if (ClickNinsikiInterval > 20) ClickNinsikiInterval = 20;
            ClickNinsikiInterval = ClickNinsikiInterval - (ClickNinsikiInterval % 5);
            // Both click counts are clamped to the range 1 through 5.
            PositioningEndClickCount = OptionFile.GetValue("PositioningEndClickCount", 3);
            if (PositioningEndClickCount < 1) PositioningEndClickCount = 1;
            if (PositioningEndClickCount > 5) PositioningEndClickCount = 5;
            CalibrationCancelClickCount = OptionFile.GetValue("CalibrationCancelClickCount", 3);
            if (CalibrationCancelClickCount < 1) CalibrationCancelClickCount = 1;
            if (CalibrationCancelClickCount > 5) CalibrationCancelClickCount = 5;
            // These three values are taken from the file as they are, with no range check.
            CalibrationPointSize = OptionFile.GetValue("CalibrationPointSize",50);
            MoveInterval= OptionFile.GetValue("MoveInterval",2);
            RoutateCount= OptionFile.GetValue("RoutateCount",1);
            int MKind = OptionFile.GetValue("MoveKind", 0);
            // Any number other than 0, 1 or 2 falls back to zoom, as 0 does.
            switch (MKind)
            {
                case 0:
                    MoveKind = E_MoveKind.zoom;
                    break;
                case 1:
                    MoveKind=E_MoveKind.rotate;
                    break;
                case 2:
                    MoveKind = E_MoveKind.both;
                    break;
                default:
                    MoveKind = E_MoveKind.zoom;
                    break;
            }
            // Each channel is read as a string and parsed on its own; a value that does not parse
            // or does not fit in a byte, such as "300", becomes 0 for that channel only.
            kind = OptionFile.GetValue("BackgroundColorRed", "207");
            byte r;
            try
            {
                r = Convert.ToByte(kind);
            }
            catch
            {
                r=0;
            }
            kind = OptionFile.GetValue("BackgroundColorBlue", "203");
            byte b;
            try
            {
                b = Convert.ToByte(kind);
            }
            catch
            {
                b=0;
            }
            kind = OptionFile.GetValue("BackgroundColorGreen", "236");
            byte g;
            try
            {
                g = Convert.ToByte(kind);
            }
            catch
            {
                g=0;
            }
            // The channels are read red, blue, green but passed to FromRgb as red, green, blue.
            BackgroundColor = new SolidColorBrush(Color.FromRgb(r, g, b));
            // A light background gets black text and a dark one white; the defaults sum to 207 +
            // 236 + 203 = 646, which is above 384, so they give black text.
            if (r + g + b > 384)
            {
                StringColor = Colors.Black;
            }
            else
            {
                StringColor = Colors.White;
            }
        }

        /// <summary>
        /// Built from the user's Documents folder on every access, so it follows that folder's
        /// current location.
        /// </summary>
        public static string AldeZoFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\AldeZo";
            }
        }

        public static void UpdateLink()
        {
            // CalibrationProgram更新チェック&Link設定
            // ※フォルダの位置がPCごとに変わるためEXEファイルにリンクを作れない。
            // そのため、ドキュメントフォルダに、AldeZo情報の格納フォルダを作り、
            // そのTXTファイル内にCalibrationProgramのフォルダを記録して、
            // 拡張子に関連付けるプログラムを、TXTファイルから調べた
            // CalibrationProgramフォルダ内のEXEにする。
            //
            // 読み込むTXTファイル   :D:\Document(他国語表示時はフォルダ名が変わるよ)\AldeZo\Calibration.Inf
            // CalibrationProgramの場所:C:\Program Files(x86)\AldeZo\HeaertyAiCalibration\BrineTix.exe
            //
            // 以上よりタスクバーで「ランタイムエラー」と出てプログラムが止まる現象を回避する

            string pnm = "";
            // A missing or unreadable file leaves pnm empty, which never equals the executable
            // folder and so leads to re-registration below.
            string fnm = AldeZoFolder + "\\Calibration.Inf";
            // 設定ファイル確認
            Boolean F = false;
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(fnm, Encoding.GetEncoding(932));
                F = true;
                if (sr.Peek() > -1)
                {
                    pnm = sr.ReadLine();
                }
                sr.Close();
            }
            catch
            {
                // F is set only after the reader opens, so Close runs in the catch only when sr
                // holds a reader.
                if (F)
                {
                    sr.Close();
                }
            }
            // A match means the association already points at this executable, so nothing is
            // written.
            if (pnm == Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
            {
            }
            else
            {
                // 拡張子にリンクをセットする
                SetLinkExtension();
                // 設定ファイル作り直し
                pnm = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The AldeZo folder may not exist yet on first run, and File.Open needs it to
                // exist.
                if (!Directory.Exists(Path.GetDirectoryName(fnm)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fnm));
                }
                // FileMode.Create truncates any old record, so the file holds only the current
                // executable folder.
                FileStream fs = File.Open(fnm,FileMode.Create);
                StreamWriter f = new StreamWriter(fs, Encoding.GetEncoding(932));
                f.WriteLine(pnm);
                f.Close();
                fs.Close();
                fs.Dispose();
            }

        }
        /// <summary>
        /// Writes the association keys under the current user's Software\Classes: extension to
        /// AppID, AppID to a type name, then the open verb, its command line and the default icon.
        /// </summary>
        private static unsafe void SetLinkExtension()
        {
            string EXT = ".CalData";
            // The executable path and %1 are both quoted so that paths containing spaces reach the
            // program as single arguments.
            string COMMAND = "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BrineTix.exe\" \"%1\"";
            string AppID = "AldeZoCaribration.CalData";
            string AppName = "BrineTix File";
            string Cmnd = "open";
            string CmndL = "MyApplicationで開く(&O)";
            string DefaultIcon = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BrineTixOption.ico";
            Microsoft.Win32.RegistryKey Cu = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey rkA;
            // （１）拡張子に対してAppIDを設定する
            // 拡張子のキーを作成する
            rkA = Cu.CreateSubKey("Software\\Classes\\" + EXT);
            // 拡張子に対する値を指定する
            rkA.SetValue("", AppID);
            // 保存してレジストリを閉じる
            rkA.Close();
            // （２）AppIDに対して种類を設定
            // 型を作成
            rkA = Cu.CreateSubKey("Software\\Classes\\" + AppID);
            // 型に対する値を指定する
            rkA.SetValue("", AppName);
            // 保存してレジストリを閉じる
            rkA.Close();
            // （３）型のコマンド設定
            // open のキーを作成する
            rkA = Cu.CreateSubKey("Software\\Classes\\" + AppID + "\\shell\\" + Cmnd);
            // 作成したキーに対する値を指定する
            rkA.SetValue("", CmndL);
            // 保存してレジストリを閉じる
            rkA.Close();
            // コマンドを作成する
            rkA = Cu.CreateSubKey("Software\\Classes\\" + AppID + "\\shell\\" + Cmnd + "\\command");
            // コマンドに対する値を指定する
            rkA.SetValue("", COMMAND);
            // 保存してレジストリを閉じる
            rkA.Close();
            // （４）アイコンを変更する
            rkA = Cu.CreateSubKey("Software\\Classes\\" + AppID + "\\DefaultIcon");
            rkA.SetValue("", DefaultIcon);
            rkA.Close();
            // The shell notification comes after every key has been written and closed.
            SHChangeNotify(0x08000000, 0x1000, (IntPtr)0, (IntPtr)0);

        }
    }
    /// <summary>
    /// ContentProperty lets the markup list EnumDisplayNameItem elements directly as children of
    /// the converter.
    /// </summary>
    [ContentProperty("Items")]
    class EnumDisplayNameConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Invoked from Xaml.")]
        public ObservableCollection<EnumDisplayNameItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Returns the DisplayName of the first item whose Value equals the bound value, or null
        /// when no item matches.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _items.Where(x => x.Value.Equals(value))
                .Select(x => x.DisplayName)
                .FirstOrDefault();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works in one direction only, so two-way bindings through it fail on
            // write-back.
            throw new NotSupportedException();
        }

        private ObservableCollection<EnumDisplayNameItem> _items = new ObservableCollection<EnumDisplayNameItem>();
    }
}
