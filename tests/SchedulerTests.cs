using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using SetToScheduler;
using Xunit;

namespace Tests
{
    /// <summary>Through MainForm on the Task Scheduler stand-in, whose store TASKSCHEDULER_STORE names. Needs an X display.</summary>
    public class SchedulerTests
    {
        private static object Call(MainForm form, string name)
        {
            return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(form, null);
        }

        private static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void AssertRegistered(MainForm form, bool registered)
        {
            Call(form, "SetTriggerButton");
            Assert.Contains(registered ? "登録済み" : "自動で起動されるようになっていません", Field<Label>(form, "LB_Message").Text);
            Assert.Equal(!registered, Field<Button>(form, "BT_Add").Enabled);
            Assert.Equal(registered, Field<Button>(form, "BT_Delete").Enabled);
        }

        [Fact]
        public void AddRegistersTheLogonTaskAndDeleteRemovesIt()
        {
            string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", store);
            using (MainForm form = new MainForm())
            {
                AssertRegistered(form, false);

                Call(form, "RegistTask");
                AssertRegistered(form, true);
                XElement task = XElement.Load(Path.Combine(store, "HeartyLadder", "HeartyEmMouse"));
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                Assert.Equal(dir + "HeartyEmMouse.exe", (string)task.Element("Actions").Element("Exec").Element("Command"));
                Assert.Equal(dir, (string)task.Element("Actions").Element("Exec").Element("WorkingDirectory"));
                Assert.True((bool)task.Element("Triggers").Element("LogonTrigger").Element("Enabled"));
                Assert.Equal("TASK_RUNLEVEL_HIGHEST", (string)task.Element("Principal").Element("RunLevel"));
                Assert.Equal("TASK_LOGON_INTERACTIVE_TOKEN", (string)task.Element("Principal").Element("LogonType"));

                Call(form, "DeleteTask");
                AssertRegistered(form, false);
            }
        }
    }
}
