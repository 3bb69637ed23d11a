/*
 * Lets the user add or remove a Windows Task Scheduler entry that starts an executable from this
 * program's folder at logon. When the form is shown, HaveTrriger looks for the task and
 * SetTriggerButton enables only the button that fits that state. Each action button asks for
 * confirmation, calls RegistTask or DeleteTask, refreshes the buttons, reports success and closes
 * the form. Every scheduler call goes through COM objects, and each method releases the ones it
 * obtained in finally blocks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SetToScheduler
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when a task with the exact name used by RegistTask exists in the
        /// subfolder that RegistTask's path creates; a missing folder counts as false.
        /// </summary>
        private bool HaveTrriger()
        {
            bool ret = false;
            TaskScheduler.ITaskService _taskService = null;
            try
            {
                _taskService = new TaskScheduler.TaskScheduler();
                // Type.Missing for all four arguments connects to the local machine as the current
                // user.
                _taskService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                TaskScheduler.ITaskFolder _folder = null;
                try
                {
                    try
                    {
                        // GetFolder throws when the folder does not exist, so the exception is
                        // swallowed and treated as not registered instead of reaching the caller.
                        _folder = _taskService.GetFolder(@"HeartyLadder");
                    }
                    catch
                    {
                        _folder = null;
                    }
                    if (_folder != null)
                    {
                        TaskScheduler.IRegisteredTaskCollection _taskCollect = null;
                        try
                        {
                            // フォルダ内のタスクを列挙
                            _taskCollect = _folder.GetTasks(0);
                            foreach (TaskScheduler.IRegisteredTask t in _taskCollect)
                            {
                                try
                                {
                                    // The comparison is exact and case-sensitive; break still runs
                                    // the finally below, so the matching task is released too.
                                    if (t.Name == @"HeartyEmMouse")
                                    {
                                        ret = true;
                                        break;
                                    }
                                }
                                finally
                                {
                                    if (t != null && Marshal.IsComObject(t))
                                        Marshal.ReleaseComObject(t);
                                }
                            }
                        }
                        finally
                        {
                            if (_taskCollect != null && Marshal.IsComObject(_taskCollect))
                                Marshal.ReleaseComObject(_taskCollect);
                        }
                    }
                }
                finally
                {
                    if (_folder != null && Marshal.IsComObject(_folder))
                        Marshal.ReleaseComObject(_folder);
                }
            }
            finally
            {
                if (_taskService != null && Marshal.IsComObject(_taskService))
                    Marshal.ReleaseComObject(_taskService);
            }
            return ret;
        }

        /// <summary>
        /// Keeps the two action buttons mutually exclusive and updates the label to match.
        /// Exceptions from connecting to the scheduler are not caught here.
        /// </summary>
        private void SetTriggerButton()
        {
            if ( HaveTrriger() == true )
            {
                LB_Message.Text = "HeartyEmMouseはログオンするときに起動されるように登録済みです。";
                BT_Add.Enabled = false;
                BT_Delete.Enabled = true;
            }
            else
            {
                LB_Message.Text = "HeartyEmMouseは自動で起動されるようになっていません。";
                BT_Delete.Enabled = false;
                BT_Add.Enabled = true;
            }
        }

        private void BT_Add_Click(object sender, EventArgs e)
        {
            // A No answer changes nothing. Exceptions from RegistTask are not caught, so on
            // failure the refresh, the success message and Close are all skipped.
            if (MessageBox.Show( "スケジューラにHeartyEmMouseを登録しますか？", "", MessageBoxButtons.YesNo ) == DialogResult.Yes)
            {
                RegistTask();
                SetTriggerButton();
                MessageBox.Show("スケジューラに登録しました");
                Close();
            }
        }

        /// <summary>
        /// The first lookup runs here, after InitializeComponent has created the label and buttons
        /// it updates.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            SetTriggerButton();
        }

        /// <summary>
        /// Builds a definition with one logon trigger and one exec action, running as the current
        /// user at the highest run level, and registers it, replacing any task already at the same
        /// path. BaseDirectory ends with a separator, so the file name is appended directly.
        /// </summary>
        static void RegistTask()
        {
            TaskScheduler.ITaskService _taskService = null;
            TaskScheduler.ITaskFolder _folder = null;

            try
            {
                // タスクを登録する際のパラメータを
                _taskService = new TaskScheduler.TaskScheduler();

                // タスクスケジューラに接続
                _taskService.Connect(null, null, null, null);

                // タスクを登録する親フォルダを取得
                _folder = _taskService.GetFolder(@"\");

                // ヤバイようなので、フォルダをつくってその下にタスクをいれるようにする
                string s_taskname = @"\HeartyLadder\HeartyEmMouse";

                // 新しいタスク定義を作成
                var definition = _taskService.NewTask(0);

                // タスクの情報を入力
                TaskScheduler.IRegistrationInfo _regist = definition.RegistrationInfo;
                // The casts are needed because Create returns the general action and trigger
                // interfaces; the enum value decides which kind is created.
                TaskScheduler.IExecAction _execAction = (TaskScheduler.IExecAction)definition.Actions.Create(TaskScheduler._TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                TaskScheduler.ILogonTrigger _logonTrigger = (TaskScheduler.ILogonTrigger)definition.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);

                // TASK_TRIGGER_LOGON
                TaskScheduler.ITaskSettings _settings = definition.Settings;
                TaskScheduler.IPrincipal _principal = definition.Principal;

                // 作者を記入
                _regist.Author = "Taro Yamada";

                // タスクの説明
                _regist.Description = @"AldeZoプログラムから追加されたタスクです。";

                // タスクの実行者を自分自身に設
                _principal.UserId = Environment.UserDomainName + @"\" + Environment.UserName;
                // パスワードの保存をせずに実行

                _principal.LogonType = TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_S4U;

                //TASK_LOGON_TYPE 
                //TASK_LOGON_INTERACTIVE_TOKEN   最小特権で実行する可能性がある
                //TASK_LOGON_S4U                 ユーザ認証しないで実行しようとする(NetworkService権限)

                // 既存の最も高い特権で実行
                _principal.RunLevel = TaskScheduler._TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;

                // This later assignment overrides the S4U value set above, so the task uses the
                // logged-on user's interactive token.
                _principal.LogonType = TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;

                // ログオンできる有効化
                _logonTrigger.Enabled = true;

                // バッテリーで作動中でもタスクを開始する
                _settings.DisallowStartIfOnBatteries = false;

                // アクションの対象絶対パス
                _execAction.Path = AppDomain.CurrentDomain.BaseDirectory + @"HeartyEmMouse.exe";

                // アクションの対象絶対パスのディレクトリを、作業厅重に設定
                _execAction.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // タスク名は上書き(TASK_CREATE_OR_UPDATE)で登録
                _folder.RegisterTaskDefinition(s_taskname, definition, (int)TaskScheduler._TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
            }
            finally
            {
                // Runs even when registration throws; the null checks cover failures before an
                // object was obtained.
                if (_taskService != null && Marshal.IsComObject(_taskService))
                    Marshal.ReleaseComObject(_taskService);
                if (_folder != null && Marshal.IsComObject(_folder))
                    Marshal.ReleaseComObject(_folder);
            }
        }

        /// <summary>
        /// Removes the task at the same full path RegistTask uses; the second DeleteTask argument
        /// is reserved and must be 0. Exceptions reach BT_Delete_Click uncaught.
        /// </summary>
        static void DeleteTask()
        {
            TaskScheduler.ITaskService _taskService = null;
            TaskScheduler.ITaskFolder _folder = null;

            try
            {
                // タスクを登録する際のパラメータを
                _taskService = new TaskScheduler.TaskScheduler();

                // タスクスケジューラに接続
                _taskService.Connect(null, null, null, null);

                // タスクを登録する親フォルダを取得
                _folder = _taskService.GetFolder(@"\");

                // Must match the path in RegistTask exactly, or a different task is targeted.
                string s_taskname = @"\HeartyLadder\HeartyEmMouse";

                // 指定したお始まりのタスクを削除
                _folder.DeleteTask(s_taskname, 0);
            }
            finally
            {
                if (_taskService != null && Marshal.IsComObject(_taskService))
                    Marshal.ReleaseComObject(_taskService);
                if (_folder != null && Marshal.IsComObject(_folder))
                    Marshal.ReleaseComObject(_folder);
            }
        }

        private void BT_Delete_Click(object sender, EventArgs e)
        {
            // Same sequence as BT_Add_Click: confirm, delete, refresh, report, close.
            if (MessageBox.Show("スケジューラからHeartyEmMouseを削除しますか？", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                DeleteTask();
                SetTriggerButton();
                MessageBox.Show("スケジューラから削除しました");
                Close();
            }
        }

        /// <summary>
        /// Closes without touching the scheduler.
        /// </summary>
        private void BT_FIN_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
