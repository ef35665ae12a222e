/*
 * Manages one Windows scheduled task named "OLOnline". The program first scans the existing tasks
 * for that name. If the task is missing and a path is passed as the first argument, it creates the
 * task for that program and asks the user for account details. If the task exists and no argument
 * is given, it deletes the task. If the task exists and an argument is given, it only reports that
 * the task is already there.
 */
using System;
using System.Windows.Forms;

namespace CreateOLOnlineTask
{
    class OLOnlineTask
    {
        [STAThread]
        private static void Main(string[] args)
        {
            TaskScheduler.Scheduler scheduler = new TaskScheduler.Scheduler();
            TaskScheduler.Task StartTask = null;
            bool taskExist = false;
            try
            {
                // See if the task already exists. 
                foreach (TaskScheduler.Task task in scheduler.Tasks)
                {
                    // Each task is printed until the match is found; the blank line below is
                    // written only for tasks that do not match.
                    System.Console.WriteLine(task.ToString());
                    if (task.Name == "OLOnline")
                    {
                        StartTask = task;
                        taskExist = true;
                        break;
                    }
                    System.Console.WriteLine();
                }
                // Task doesn't exists and has arguments
                // start create Task
                if (StartTask == null)
                {
                    // With no task and no argument there is nothing to create or delete, so the
                    // program ends silently.
                    if (args.Length < 1)
                        return;
                    StartTask = scheduler.Tasks.NewTask("OLOnline");
                }
                // Task exists and hasn't arguments
                // start delete Task
                else if (args.Length < 1)
                {
                    if (taskExist )
                    {
                        try
                        {
                            // A failed delete is shown in a message box, the task then stays.
                            scheduler.Tasks.Delete("OLOnline");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "OLOnline - Fehler beim Löschen des Tasks");
                        }
                    }
                    return;
                }
                else
                {
                    MessageBox.Show("Der Task ist bereits vorhanden\nSie können den vorhandenen Task im Windows Taskplaner konfigurieren!", "OLOnline");
                    return;
                }
                // at this stage it must be create
                StartTask.ApplicationName = args[0];
                StartTask.Comment = "OLOnline - Abfrage der Outlook Daten und Datenübertragung ins Web";
                StartTask.Hidden = false;
                StartTask.IdleWaitDeadlineMinutes = 20;
                StartTask.IdleWaitMinutes = 10;
                StartTask.MaxRunTime = new TimeSpan(1, 0, 0); // 1 Stunde
                StartTask.Priority = System.Diagnostics.ProcessPriorityClass.Normal;
                // The daily trigger and the idle trigger are both added, so either one can start
                // the task.
                StartTask.Triggers.Add(new TaskScheduler.DailyTrigger(8, 30, 1));
                StartTask.Triggers.Add(new TaskScheduler.OnIdleTrigger());
                // Get user information
                UserInfoForm UserInfo = new UserInfoForm();
                UserInfo.ShowDialog();
                // Both strings start empty and are filled through the ref parameters by the form
                // after the dialog closes.
                string account ="";
                string password ="";
                UserInfo.UserInfo (ref account ,ref password );
                StartTask.Creator = account;
                StartTask.SetAccountInformation (account,password );
                // Other Settings
                StartTask.Flags = TaskScheduler.TaskFlags.RunOnlyIfLoggedOn;
                // The account is set on the task even after a cancel, but the task is saved only
                // when the dialog ended with OK.
                if (UserInfo.DialogResult == DialogResult.OK)
                {
                    StartTask.Save();
                }
                UserInfo.Dispose();
            }
            catch (Exception ex)
            {
                // Errors from the scan, setup or save land here; a failed delete is caught
                // separately above.
                MessageBox.Show(ex.Message, "OLOnline - Fehler beim erstellen des Tasks");
            }
            StartTask = null;
        }
    }
}
