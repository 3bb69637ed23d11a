using System;

namespace BrineTix
{
    static class Program
    {
        /// <summary>
        /// 起動時に拡張子の関連付けを更新し、引数の設定ファイル（無ければ通常起動用）を読み込む。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            CData.UpdateLink();
            CData.LoadOptionData(args.Length > 0 ? args[0] : "");
        }
    }
}
