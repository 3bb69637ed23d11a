/*
 * Keeps settings as strings in a key-to-value dictionary, and reads and writes them as a
 * tab-separated text file in code page 932. LoadFile merges a file's lines into the current
 * entries and remembers its path, so a later Save() with no argument writes back to that same
 * file. Typed SetValue and GetValue overloads convert to and from the stored strings. Booleans are
 * stored as "-1" or "0" and read back as true for any nonzero integer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SetHeartyCalibration
{
    public class COptionFile
    {
        protected Dictionary<string ,string > Data=new Dictionary<string,string>();//データ
        /// <summary>
        /// Set only by LoadFile; Save falls back to it when called without a path.
        /// </summary>
        protected string FileName;//ファイル名

/// <summary>
/// 全キーを取得
/// </summary>
        public string[] GetAllKeys() {
            // An empty store returns null, not an empty array, so callers must check before
            // iterating.
            if (Data.Count == 0)
            {
                return null;
            }
            int i = 0;
            string[] skeys = new string[Data.Count];
            // Keys come out in the dictionary's enumeration order, unsorted; Save sorts its own
            // copy.
            foreach (string skey in Data.Keys)
            {
                skeys[i] = skey;
                i++;
            }
            return skeys;
        }
  

        /// <summary>
        /// データの削除
        /// </summary>
        /// <param name="k"></param>
        public void DeleteData(string k)
        {
            if (Data.ContainsKey(k))
            {
                Data.Remove(k);
            }
        }

        /// <summary>
        /// lbaファイルのロード
        /// </summary>
        /// <param name="fn"></param>
        public void  LoadFile(string fn)
        {
            // Stored before the file is opened, so Save() can reuse the path even if the file is
            // missing or unreadable.
            FileName = fn;
            bool sw_open = false;
            System.IO.StreamReader sr = null;
            try
            {
                sr = new System.IO.StreamReader(fn, System.Text.Encoding.GetEncoding(932));
                sw_open = true;
                while (sr.Peek() > -1)//ファイルの全行を調べる
                {
                    string tempstr = sr.ReadLine();
                    if (tempstr == "")
                    {
                        continue;
                    }
                    VelleZo.StrToken tsr = new VelleZo.StrToken(tempstr);
                    string wk = tsr.GetNext("\t");
                    // Lines lacking a first or second tab-separated field are skipped, and any
                    // further fields on a line are not read.
                    if (wk == null)
                    {
                        continue;
                    }
                    string wk2 = tsr.GetNext("\t");
                    if (wk2 == null)
                    {
                        continue;
                    }

                    // Data is never cleared, so loading merges into existing entries, and a key
                    // seen again keeps the latest value.
                    Data[wk] = wk2;
                }

                sr.Close();
            }
            catch {
                if(sw_open){
                    sr.Close();
                }
            }

        }
        /// <summary>
        /// lbaファイルの保存
        /// </summary>
        /// <param name="fn"></param>
        public void Save(string fn="")
        {
            // An empty argument falls back to the path from the last LoadFile.
            if (fn == "")
            {
                fn = FileName;
            }

            // A directory at the target path is removed so the file can be created there;
            // Directory.Delete without recursion throws if that directory is not empty.
            if( System.IO.Directory.Exists(fn)){
                System.IO.Directory.Delete(fn);
            }

            // A plain file name has no folder part to create.
            if (System.IO.Path.GetDirectoryName(fn) != "" && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fn)))
            {

                   System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fn));
            }
            // FileMode.Create truncates an existing file, so the output holds exactly the current
            // entries.
            System.IO.FileStream fs  = System.IO.File.Open(fn, System.IO.FileMode.Create);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.GetEncoding(932));
            List<string> keys = new List<string>();

            foreach (string skey in Data.Keys) {
                keys.Add(skey);
            }

            // Sorting with the default string comparer gives the file a fixed order, whatever the
            // insertion order was.
            keys.Sort();
            foreach (string skey in keys)
            {
                // Each line is key, tab, value, the same shape LoadFile parses.
                sw.WriteLine(skey + "\t" + Data[skey]);

            }
            sw.Close();
            fs.Close();
            fs.Dispose();
        }
        /// <summary>
        /// キーで検索してデータを足す
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        public void SetValue(string key, object dt)
        {
            // Stores the ToString() text, which the typed GetValue overloads read back only if it
            // parses.
            Data[key] = dt.ToString();
        }
        /// <summary>
        /// キーでデータをセット
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        public void SetValue(string key, bool dt)
        {
            if (dt == true)
            {
                // True is written as "-1"; GetValue(key, bool) treats any nonzero integer as true,
                // so both values round-trip.
                Data[key] = "-1";
            }
            else
            {
                Data[key] = "0";
            }
        }
        /// <summary>
        /// キーで検索してデータを足す
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dt"></param>
        public void SetValue(string key, int dt)
        {
              Data[key] = dt.ToString();
        }
        /// <summary>
        /// strでの読み込み
        /// </summary>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public string GetValue(string key, string def)
        {
            if (Data.ContainsKey(key) == true)
            {
                // A present key with a null value yields "", not def; def is only for absent keys.
                if (Data[key] == null ) {
                    return ""; 
                }
 
                    return Data[key];
 
            }
            else
            {
                return def;
            }
        }
 /// <summary>
        /// intでの読み込み
        /// </summary>
 /// <param name="key"></param>
 /// <param name="def"></param>
 /// <returns></returns>
        public int GetValue(string key, int def)
        {
            if (Data.ContainsKey(key) == true)
            {
                // No parse guard here: "12" gives 12, but a non-numeric value such as "abc" throws
                // FormatException instead of returning def, unlike the bool overload.
                return Convert.ToInt32(Data[key]);
            }
            else
            {
                return def;
            }
        }
        /// <summary>
        /// 主にswの値を取得する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="def">何も設定されていない場合のデフォルト値</param>
        /// <returns></returns>
        public bool GetValue(string key, bool def)
        {
            bool ret = false;
            if (Data.ContainsKey(key) == true)
            {
                string s = Data[key];
                try
                {
                    // Example: "-1" or "5" gives true, "0" gives false, and "abc" throws and falls
                    // back to def.
                    if (Convert.ToInt32(s) != 0)//0以外の値をかんさんすればtrue
                    {
                        ret = true;
                    }
                }
                catch
                {
                    ret = def;
                }
            }
            else
            {
                ret = def;
            }
            return ret;

        }

    }
}
