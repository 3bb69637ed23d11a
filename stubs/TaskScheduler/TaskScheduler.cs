// Stand-in for the Task Scheduler's COM interop (namespace TaskScheduler, from taskschd.dll),
// a Windows service that these machines lack. It holds only the members SetToScheduler calls.
// Tasks are kept on disk: the folder tree lies under the directory named by the environment
// variable TASKSCHEDULER_STORE, else under the user's local application data, and each
// registered task is one file in it that holds the registered definition as XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace TaskScheduler
{
    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_LOGON = 9 }
    public enum _TASK_LOGON_TYPE { TASK_LOGON_NONE = 0, TASK_LOGON_S4U = 2, TASK_LOGON_INTERACTIVE_TOKEN = 3 }
    public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_HIGHEST = 1 }
    public enum _TASK_CREATION { TASK_CREATE_OR_UPDATE = 6 }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        IRegisteredTaskCollection GetTasks(int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
        void DeleteTask(string name, int flags);
    }

    public interface IRegisteredTaskCollection : IEnumerable { }
    public interface IRegisteredTask { string Name { get; } }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        IActionCollection Actions { get; }
        ITriggerCollection Triggers { get; }
        ITaskSettings Settings { get; }
        IPrincipal Principal { get; }
    }

    public interface IRegistrationInfo { string Author { get; set; } string Description { get; set; } }
    public interface IActionCollection { IAction Create(_TASK_ACTION_TYPE type); }
    public interface IAction { }
    public interface IExecAction : IAction { string Path { get; set; } string WorkingDirectory { get; set; } }
    public interface ITriggerCollection { ITrigger Create(_TASK_TRIGGER_TYPE2 type); }
    public interface ITrigger { bool Enabled { get; set; } }
    public interface ILogonTrigger : ITrigger { }
    public interface ITaskSettings { bool DisallowStartIfOnBatteries { get; set; } }
    public interface IPrincipal { string UserId { get; set; } _TASK_LOGON_TYPE LogonType { get; set; } _TASK_RUNLEVEL RunLevel { get; set; } }

    /// <summary>The coclass: new TaskScheduler() makes the stand-in's service.</summary>
    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), CoClass(typeof(TaskSchedulerClass))]
    public interface TaskScheduler : ITaskService { }

    [Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")]
    public class TaskSchedulerClass : TaskScheduler
    {
        private string root;

        public void Connect(object serverName, object user, object domain, object password)
        {
            root = Environment.GetEnvironmentVariable("TASKSCHEDULER_STORE");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");
            }
            Directory.CreateDirectory(root);
        }

        /// <summary>A missing folder throws, as the real service does.</summary>
        public ITaskFolder GetFolder(string path)
        {
            string dir = TaskFolder.Resolve(root, path);
            if (!Directory.Exists(dir))
            {
                throw new DirectoryNotFoundException("The task folder " + path + " does not exist.");
            }
            return new TaskFolder(dir);
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }
    }

    class TaskFolder : ITaskFolder
    {
        private readonly string dir;

        public TaskFolder(string dir)
        {
            this.dir = dir;
        }

        /// <summary>Paths name folders and tasks below dir, with or without a leading backslash.</summary>
        public static string Resolve(string dir, string path)
        {
            string[] parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Aggregate(dir, Path.Combine);
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            return new RegisteredTaskCollection(Directory.GetFiles(dir).Select(f => new RegisteredTask(Path.GetFileName(f))));
        }

        /// <summary>Creates the folders on the way and overwrites a task of the same name.</summary>
        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            string file = Resolve(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            ((TaskDefinition)definition).ToXml().Save(file);
            return new RegisteredTask(Path.GetFileName(file));
        }

        public void DeleteTask(string name, int flags)
        {
            File.Delete(Resolve(dir, name));
        }
    }

    class RegisteredTask : IRegisteredTask
    {
        public RegisteredTask(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    class RegisteredTaskCollection : IRegisteredTaskCollection
    {
        private readonly List<IRegisteredTask> tasks;

        public RegisteredTaskCollection(IEnumerable<IRegisteredTask> tasks)
        {
            this.tasks = tasks.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return tasks.GetEnumerator();
        }
    }

    class TaskDefinition : ITaskDefinition, IRegistrationInfo, IActionCollection, ITriggerCollection, ITaskSettings, IPrincipal
    {
        private readonly List<ExecAction> actions = new List<ExecAction>();
        private readonly List<LogonTrigger> triggers = new List<LogonTrigger>();

        public IRegistrationInfo RegistrationInfo => this;
        public IActionCollection Actions => this;
        public ITriggerCollection Triggers => this;
        public ITaskSettings Settings => this;
        public IPrincipal Principal => this;

        public string Author { get; set; }
        public string Description { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public string UserId { get; set; }
        public _TASK_LOGON_TYPE LogonType { get; set; }
        public _TASK_RUNLEVEL RunLevel { get; set; }

        public IAction Create(_TASK_ACTION_TYPE type)
        {
            var action = new ExecAction();
            actions.Add(action);
            return action;
        }

        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            var trigger = new LogonTrigger { Enabled = true };
            triggers.Add(trigger);
            return trigger;
        }

        public XElement ToXml()
        {
            return new XElement("Task",
                new XElement("RegistrationInfo", new XElement("Author", Author), new XElement("Description", Description)),
                new XElement("Triggers", triggers.Select(t => new XElement("LogonTrigger", new XElement("Enabled", t.Enabled)))),
                new XElement("Principal", new XElement("UserId", UserId), new XElement("LogonType", LogonType), new XElement("RunLevel", RunLevel)),
                new XElement("Settings", new XElement("DisallowStartIfOnBatteries", DisallowStartIfOnBatteries)),
                new XElement("Actions", actions.Select(a => new XElement("Exec", new XElement("Command", a.Path), new XElement("WorkingDirectory", a.WorkingDirectory)))));
        }
    }

    class ExecAction : IExecAction
    {
        public string Path { get; set; }
        public string WorkingDirectory { get; set; }
    }

    class LogonTrigger : ILogonTrigger
    {
        public bool Enabled { get; set; }
    }
}
