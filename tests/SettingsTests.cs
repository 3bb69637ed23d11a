using System;
using System.IO;
using System.Text;
using SetHeartyCalibration;
using VelleZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void OptionFileSavesSortedShiftJisLinesAndLoadsThemBack()
        {
            string fn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "設定後.calData");
            COptionFile file = new COptionFile();
            file.SetValue("UseGuideLine", true);
            file.SetValue("EdgePoint", "coner");
            file.SetValue("MoveInterval", 3);
            file.SetValue("Author", "山田");
            file.SetValue("Batch", false);
            file.Save(fn);

            Assert.Equal(new[] { "Author\t山田", "Batch\t0", "EdgePoint\tconer", "MoveInterval\t3", "UseGuideLine\t-1" },
                File.ReadAllLines(fn, Encoding.GetEncoding(932)));

            COptionFile loaded = new COptionFile();
            loaded.LoadFile(fn);
            Assert.True(loaded.GetValue("UseGuideLine", false));
            Assert.False(loaded.GetValue("Batch", true));
            Assert.Equal(3, loaded.GetValue("MoveInterval", 2));
            Assert.Equal("山田", loaded.GetValue("Author", ""));
        }

        [Fact]
        public void OptionFileSavesToAPlainFileNameInTheWorkingFolder()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                COptionFile file = new COptionFile();
                file.SetValue("MoveInterval", 3);
                file.Save("設定後.calData");
                Assert.Equal(new[] { "MoveInterval\t3" }, File.ReadAllLines("設定後.calData", Encoding.GetEncoding(932)));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void GetValueFallsBackToTheDefault()
        {
            COptionFile file = new COptionFile();
            file.SetValue("StartTiming", "10s");
            Assert.Equal("no", file.GetValue("EdgePoint", "no"));
            Assert.Equal(50, file.GetValue("CalibrationPointSize", 50));
            Assert.True(file.GetValue("UseGuideLine", true));
            // 数値でない値の bool は既定値
            Assert.True(file.GetValue("StartTiming", true));
            Assert.False(file.GetValue("StartTiming", false));
        }

        [Fact]
        public void StrTokenCountsARunOfSeparatorsAsOne()
        {
            StrToken st = new StrToken(",a,;,b");
            Assert.Equal("", st.GetNext(",;"));
            Assert.Equal("a", st.GetNext(",;"));
            Assert.Equal("b", st.GetNext(",;"));
            Assert.Null(st.GetNext(",;"));
        }

        /// <summary>HOME must name a temporary folder, as the README's test command sets it.</summary>
        [Fact]
        public void NewImageFileNameIsTheFirstFreeOne()
        {
            System.Type cdata = typeof(COptionFile).Assembly.GetType("SetHeartyCalibration.CData");
            string folder = (string)cdata.GetProperty("ImageFolder").GetValue(null);
            Assert.StartsWith(Path.GetTempPath(), folder);
            Directory.CreateDirectory(folder);
            foreach (string f in Directory.GetFiles(folder)) File.Delete(f);
            File.WriteAllText(folder + @"\CalibrationImage0000.png", "");
            File.WriteAllText(folder + @"\CalibrationImage0001.png", "");
            File.WriteAllText(folder + @"\CalibrationImage0003.png", "");

            Assert.Equal(folder + @"\CalibrationImage0002.png", cdata.GetMethod("GetNewImageFileName").Invoke(null, null));
        }
    }
}
