// Stand-in for the task scheduler library over the Windows Task Scheduler service, which this
// machine lacks. Only the members that CreateOLOnlineTask calls. Each saved task is one text file
// in <application data>/TaskScheduler; running a task at its time is the service's work and is
// not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TaskScheduler
{
    public enum TaskFlags { RunOnlyIfLoggedOn = 0x2000 }

    public class Trigger { }

    public class DailyTrigger : Trigger
    {
        private short Hour, Minutes, DaysInterval;

        public DailyTrigger(short hour, short minutes, short daysInterval)
        {
            Hour = hour; Minutes = minutes; DaysInterval = daysInterval;
        }

        public override string ToString()
        {
            return string.Format("Daily {0:00}:{1:00} every {2} day(s)", Hour, Minutes, DaysInterval);
        }
    }

    public class OnIdleTrigger : Trigger
    {
        public override string ToString() { return "OnIdle"; }
    }

    public class TriggerList : List<Trigger>
    {
        public override string ToString() { return string.Join("; ", this); }
    }

    public class Scheduler
    {
        public ScheduledTasks Tasks = new ScheduledTasks();
    }

    public class ScheduledTasks : IEnumerable
    {
        internal static string FileOf(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TaskScheduler", name + ".job");
        }

        public Task NewTask(string name) { return new Task(name); }

        public void Delete(string name)
        {
            if (!File.Exists(FileOf(name)))
                throw new ArgumentException("No task named " + name);
            File.Delete(FileOf(name));
        }

        public IEnumerator GetEnumerator()
        {
            string Folder = Path.GetDirectoryName(FileOf(""));
            // Only the name and ApplicationName are read back, and every other field keeps its
            // default. This is unlike the library, whose tasks show the settings that were saved.
            foreach (string File in Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.job") : new string[0])
                yield return new Task(Path.GetFileNameWithoutExtension(File))
                {
                    ApplicationName = System.IO.File.ReadAllLines(File).First(l => l.StartsWith("ApplicationName=")).Substring(16)
                };
        }
    }

    public class Task
    {
        public string Name, ApplicationName, Comment, Creator, Account;
        public bool Hidden;
        public short IdleWaitDeadlineMinutes, IdleWaitMinutes;
        public TimeSpan MaxRunTime;
        public ProcessPriorityClass Priority;
        public TriggerList Triggers = new TriggerList();
        public TaskFlags Flags;

        internal Task(string name) { Name = name; }

        /// <summary>The password is handed to the service only, so the file keeps the account alone.</summary>
        public void SetAccountInformation(string accountName, string password) { Account = accountName; }

        public void Save()
        {
            List<string> Lines = new List<string>();
            foreach (FieldInfo Field in GetType().GetFields())
                Lines.Add(Field.Name + "=" + Field.GetValue(this));
            Directory.CreateDirectory(Path.GetDirectoryName(ScheduledTasks.FileOf("")));
            File.WriteAllLines(ScheduledTasks.FileOf(Name), Lines);
        }

        public override string ToString() { return Name + " (" + ApplicationName + ")"; }
    }
}
