using System;
using System.IO;
using System.Threading;

namespace PlayWav
{
    /// <summary>
    /// 例：コマンドラインで指定した WAV ファイル（16 bit, 44.1 kHz, モノラル）を順に再生する。
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            myPlaySoundDll.myWavPlayer player = new myPlaySoundDll.myWavPlayer();
            foreach (string fnm in args)
            {
                player.play(fnm);
                // 1 秒は 44100 サンプル × 2 バイト。鳴り終わるまで待つ
                long bytes = File.Exists(fnm) ? new FileInfo(fnm).Length : 0;
                Thread.Sleep((int)(bytes * 1000 / 88200) + 200);
            }
            player.stop();
            player.finishPlayer();
        }
    }
}
