/*
 * Keeps one instance running through a named system mutex taken at startup and released on exit.
 */
using System.Threading;
using System.Windows;

namespace SetHeartyCalibration
{
    public partial class App : Application
    {
        // Mutexオブジェクトのインスタンスを生成
        Mutex mutex = new Mutex(false, "ApplicationName");

        // 起動時処理
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Timeout 0 makes this a non-blocking try; false means another process holds the
            // mutex.
            if (!mutex.WaitOne(0, false))
            {
                MessageBox.Show("キャリブレーション設定ツールは既に起動しています。", "二重起動防止",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                mutex.Close();
                // A null field makes Application_Exit skip ReleaseMutex, which would throw for a
                // mutex this instance does not own.
                mutex = null;
                Shutdown();
            }
            CData.Init();
        }
        // 終了時処理
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Mutexを解放
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
