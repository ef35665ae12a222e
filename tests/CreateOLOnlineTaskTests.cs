/*
 * These tests run CreateOLOnlineTask's Main in this process. A timer answers its modal dialogs,
 * and the tests check the .job file that the TaskScheduler stub writes below the application data
 * folder. Parallel runs are switched off because Console.Out, environment variables and the
 * current directory are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Program
{
    /// <summary>Runs a program's Main on this thread; a timer hands each visible form to onForm.</summary>
    public static string Run(string assembly, string[] args, Action<Form> onForm)
    {
        StringWriter Output = new StringWriter();
        TextWriter Before = Console.Out;
        Console.SetOut(Output);
        // This is a WinForms timer, so Tick runs on this thread. It fires while Main is blocked in
        // ShowDialog or MessageBox, because those pump messages.
        using (Timer Timer = new Timer { Interval = 100 })
        {
            // ToArray takes a copy first, because onForm may close a form and change
            // Application.OpenForms during the loop.
            Timer.Tick += (s, e) => { foreach (Form Form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToArray()) onForm(Form); };
            Timer.Start();
            // The finally puts Console.Out back even when Main throws, which arrives here as
            // TargetInvocationException.
            try { Assembly.Load(assembly).EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(Before); }
        }
        return Output.ToString();
    }

    public static string MessageText(Form Box)
    {
        // Reads the private msgbox_text field by reflection. On a form type without that field,
        // GetField gives null and GetValue throws NullReferenceException.
        return (string)Box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Box);
    }
}

public class CreateOLOnlineTaskTests
{
    private readonly string TaskFile;

    public CreateOLOnlineTaskTests()
    {
        // xUnit builds a new instance for each test, so every test gets its own empty folder and
        // starts with no task file.
        string AppData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        TaskFile = Path.Combine(AppData, "TaskScheduler", "OLOnline.job");
    }

    private static void SaveTask(string program)
    {
        TaskScheduler.Task Task = new TaskScheduler.Scheduler().Tasks.NewTask("OLOnline");
        Task.ApplicationName = program;
        Task.Save();
    }

    private static Action<Form> Answer(string button)
    {
        return Form =>
        {
            // Relies on Controls order: the account box is added before the password box. That is
            // why Creator and Account both come out as "hans".
            TextBox[] Boxes = Form.Controls.OfType<TextBox>().ToArray();
            Boxes[0].Text = "hans";
            Boxes[1].Text = "geheim";
            // Single throws if no button or more than one button carries this text.
            Form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        };
    }

    [Fact]
    public void CreateSavesTheTaskWithEverySettingOnOK()
    {
        Program.Run("CreateOLOnlineTask", new[] { "/opt/olonline/OutlookToXML.exe" }, Answer("OK"));

        string[] Lines = File.ReadAllLines(TaskFile);
        // The stub's Save writes one line per public field, in the order that reflection returns
        // them, so this list follows the field order of TaskScheduler.Task.
        Assert.Equal(new[] {
            "Name=OLOnline", "ApplicationName=/opt/olonline/OutlookToXML.exe",
            "Comment=OLOnline - Abfrage der Outlook Daten und Datenübertragung ins Web",
            "Creator=hans", "Account=hans", "Hidden=False", "IdleWaitDeadlineMinutes=20", "IdleWaitMinutes=10",
            "MaxRunTime=01:00:00", "Priority=Normal", "Triggers=Daily 08:30 every 1 day(s); OnIdle",
            "Flags=RunOnlyIfLoggedOn" }, Lines);
    }

    [Fact]
    public void CreateSavesNothingOnAbbrechen()
    {
        Program.Run("CreateOLOnlineTask", new[] { "/opt/olonline/OutlookToXML.exe" }, Answer("Abbrechen"));

        Assert.False(File.Exists(TaskFile));
    }

    [Fact]
    public void AnExistingTaskIsReportedAndKept()
    {
        SaveTask("/opt/alt.exe");
        string Message = null;

        // An existing task makes Main show a message box. The printed list uses Task.ToString,
        // which gives "Name (ApplicationName)", and the old file must stay unchanged.
        string Output = Program.Run("CreateOLOnlineTask", new[] { "/opt/neu.exe" }, Box => { Message = Program.MessageText(Box); Box.Close(); });

        Assert.StartsWith("Der Task ist bereits vorhanden", Message);
        Assert.Contains("OLOnline (/opt/alt.exe)", Output);
        Assert.Contains("ApplicationName=/opt/alt.exe", File.ReadAllLines(TaskFile));
    }

    [Fact]
    public void WithoutArgumentsTheTaskIsDeletedAndNothingElseHappens()
    {
        SaveTask("/opt/alt.exe");

        Program.Run("CreateOLOnlineTask", new string[0], Form => Form.Close());
        Assert.False(File.Exists(TaskFile));

        // The second run finds no task to delete. It passes only if no exception escapes Main,
        // since Program.Run would rethrow it.
        Program.Run("CreateOLOnlineTask", new string[0], Form => Form.Close());
        Assert.False(File.Exists(TaskFile));
    }
}
