/*
 * Builds the per-user folder paths under the Documents folder, creates them in Init, and picks
 * file names for calibration images. Image names come from probing numbered files in the image
 * folder; a separate fixed name in the system temp folder serves GetSansyouImageFileName.
 */
using System.IO;

namespace SetHeartyCalibration
{
    internal class CData
    {
        static public void Init()
        {
            if (Directory.Exists(AldeZoFolder) == false)
            {
                Directory.CreateDirectory(AldeZoFolder);
            }
            if (Directory.Exists(ImageFolder) == false)
            {
                Directory.CreateDirectory(ImageFolder);
            }
        }


        static public string ImageFolder => AldeZoFolder + @"\CalibrationImages";

        static public string AldeZoFolder => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\AldeZo";

        static public string GetNewImageFileName()
        {
            // Probes CalibrationImage0000.png through CalibrationImage0999.png and returns the
            // first free one; i = 7 gives CalibrationImage0007.png, and when all 1000 exist the
            // result is an empty string.
            for (int i = 0; i < 1000; i++)
            {
                string tmp = ImageFolder + @"\CalibrationImage" + i.ToString().PadLeft(4, '0') + ".png";
                if (File.Exists(tmp) == false)
                {
                    return tmp;
                }
            }
            return "";
        }

        static public string GetSansyouImageFileName()
        {
            return Path.GetTempPath() + "HeartyCaribrationwork.png";
        }
}
}
