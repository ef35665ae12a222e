/*
 * These tests start OutlookToXML.exe under mono against the Redemption stub store in store.xml.
 * XDG_CONFIG_HOME points the application data to "App Data" under Root, and MONO_EVENTLOG_TYPE
 * sends event log entries to files under Root/log. The tests then inspect the exported files, the
 * log text and the output. One test runs Main in this process so it can answer a message box, and
 * one drives RedemptionLoader directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Redemption;
using Xunit;

public class OutlookToXMLTests
{
    private readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Bin is shared by all tests; OutlookToXML.exe, FTPTransfer.exe and contact.xslt are expected
    /// there. Tests that change files in Bin undo the change in a finally.
    /// </summary>
    private readonly string Dir, Bin = AppDomain.CurrentDomain.BaseDirectory;

    public OutlookToXMLTests()
    {
        Dir = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
        // In the stub, DefaultItemType 2 makes contacts and any other type makes appointments. So
        // Kontakte gives two contacts, where Eva Schmidt's missing properties stay null, Kalender
        // gives two appointments, and Notizen is empty.
        File.WriteAllText(Path.Combine(Root, "store.xml"), "<Store><Folder Name='Kontakte' DefaultItemType='2'>"
            + "<Item FullName='Hans Müller' CompanyName='Müller GmbH' Email1Address='hans@example.org' BusinessTelephoneNumber='0711 1'/>"
            + "<Item FullName='Eva Schmidt'/></Folder><Folder Name='Kalender' DefaultItemType='1'>"
            + "<Item Subject='Besprechung' Location='Raum 1' Start='2026-12-14T08:30:00' End='2026-12-14T09:30:00'/>"
            + "<Item Subject='Essen' Start='2026-12-14T12:00:00' End='2026-12-14T13:00:00'/></Folder>"
            + "<Folder Name='Notizen' DefaultItemType='5'/></Store>");
        // priorities.xml lies in the output folder. Kontakte has priority 1 and Kalender has
        // priority 2.
        Priorities("<Folder Name='Kontakte' Priority='1'/><Folder Name='Kalender' Priority='2'/>");
    }

    private void Priorities(string folders)
    {
        File.WriteAllText(Path.Combine(Dir, "priorities.xml"), "<Priorities>" + folders + "</Priorities>");
    }

    private string Run(params string[] args)
    {
        ProcessStartInfo Info = new ProcessStartInfo("mono", Path.Combine(Bin, "OutlookToXML.exe") + " " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
        Info.EnvironmentVariables["RDO_STORE"] = Path.Combine(Root, "store.xml");
        Info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "App Data");
        // With local:<folder>, Mono's EventLog writes entries as files under that folder.
        // EventLog() below concatenates every .log file found there.
        Info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "log");
        using (Process Process = Process.Start(Info))
        {
            // Reading all output before WaitForExit keeps the child from blocking on a full stdout
            // pipe.
            string Output = Process.StandardOutput.ReadToEnd();
            Process.WaitForExit();
            return Output;
        }
    }

    private string EventLog()
    {
        return string.Concat(Directory.GetFiles(Path.Combine(Root, "log"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
    }

    [Fact]
    public void ExportsContactsAndAppointmentsOfEveryFolder()
    {
        // Without a priority argument, both listed folders are exported. Contacts get IDs by
        // position (0, 1), and each appointment goes to its own numbered .vcs file starting at 0.
        Run(Dir);

        string Contacts = File.ReadAllText(Path.Combine(Dir, "contact.xml"));
        Assert.Contains("<Contact ID=\"0\" FullName=\"Hans Müller\" CompanyName=\"Müller GmbH\" Email1Address=\"hans@example.org\" BusinessTelephoneNumber=\"0711 1\"", Contacts);
        Assert.Contains("<Contact ID=\"1\" FullName=\"Eva Schmidt\"", Contacts);
        Assert.Equal("BEGIN:VCALENDAR\r\nVERSION:1.0\r\nBEGIN:VEVENT\r\nDTSTART:20261214T083000\r\nDTEND:20261214T093000\r\n"
            + "SUMMARY:Besprechung\r\nLOCATION:Raum 1\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n", File.ReadAllText(Path.Combine(Dir, "0.vcs")));
        Assert.Contains("SUMMARY:Essen", File.ReadAllText(Path.Combine(Dir, "1.vcs")));
        Assert.False(File.Exists(Path.Combine(Dir, "contact.html")));
    }

    [Fact]
    public void OnlyTheFoldersOfTheGivenPriorityAreExported()
    {
        // Priority "2" limits the run to Kalender, so no contact.xml appears.
        Run(Dir, "2");

        Assert.False(File.Exists(Path.Combine(Dir, "contact.xml")));
        Assert.Contains("SUMMARY:Besprechung", File.ReadAllText(Path.Combine(Dir, "0.vcs")));
    }

    [Fact]
    public void WithTransformDllContactXsltMakesContactHtml()
    {
        File.Copy(Path.Combine(Bin, "contact.xslt"), Path.Combine(Dir, "contact.xslt"));
        // The DLL is empty, so only its presence next to the program switches on the XSLT step,
        // not its content.
        File.WriteAllText(Path.Combine(Bin, "transform.dll"), "");
        try { Run(Dir); }
        finally { File.Delete(Path.Combine(Bin, "transform.dll")); }

        Assert.Contains("<td>Hans Müller</td>", File.ReadAllText(Path.Combine(Dir, "contact.html")));
    }

    [Fact]
    public void WithFtpXmlFTPTransferIsStartedOrTheFailureLogged()
    {
        Directory.CreateDirectory(Path.Combine(Root, "App Data", "OLOnline"));
        File.WriteAllText(Path.Combine(Root, "App Data", "OLOnline", "ftp.xml"), "<ftp/>");

        // FTPTransfer is started only because ftp.xml exists. The stub prints the application data
        // path it receives, and that path ends with a separator.
        Assert.Contains("FTPTransfer: " + Path.Combine(Root, "App Data") + "/", Run(Dir));

        // Renaming the program away makes the start fail, which must then appear in the event log.
        File.Move(Path.Combine(Bin, "FTPTransfer.exe"), Path.Combine(Bin, "FTPTransfer.away"));
        try { Run(Dir); }
        finally { File.Move(Path.Combine(Bin, "FTPTransfer.away"), Path.Combine(Bin, "FTPTransfer.exe")); }
        Assert.Contains("FTPTransfer.exe konnte nicht gestartet werden", EventLog());
    }

    [Fact]
    public void AMissingOrUnknownFolderIsLoggedAndSkipped()
    {
        // Aufgaben is not in the store, so the stub's GetFolderFromPath throws. Notizen has
        // neither contacts nor appointments. Kalender, listed last, must still be exported.
        Priorities("<Folder Name='Aufgaben'/><Folder Name='Notizen'/><Folder Name='Kalender'/>");

        Run(Dir);

        Assert.Contains("Der Ordner Aufgaben konnte nicht geöffnet werden", EventLog());
        Assert.Contains("Der Ordner Notizen enthält weder Kontakte noch Termine", EventLog());
        Assert.True(File.Exists(Path.Combine(Dir, "1.vcs")));

        File.Delete(Path.Combine(Dir, "1.vcs"));
        Directory.Delete(Path.Combine(Root, "log"), true);
        // A plain file where the log folder was makes event log writes fail. The export must still
        // produce 1.vcs.
        File.WriteAllText(Path.Combine(Root, "log"), ""); // ein Ereignisprotokoll ohne Schreibrecht
        Run(Dir);
        Assert.True(File.Exists(Path.Combine(Dir, "1.vcs")));
    }

    [Fact]
    public void ADirectoryArgumentThatIsNoneIsShownAndTheRunGoesOn()
    {
        string Message = null, Before = Directory.GetCurrentDirectory();
        Environment.SetEnvironmentVariable("RDO_STORE", Path.Combine(Root, "store.xml"));
        Directory.SetCurrentDirectory(Dir);
        // The message box must be answered, so this test runs in process with RDO_STORE set here.
        // The missing directory is reported, and the files then land in the current directory,
        // Dir, where priorities.xml also lies.
        try { Program.Run("OutlookToXML", new[] { Path.Combine(Root, "fehlt"), "2" }, Box => { Message = Program.MessageText(Box); Box.Close(); }); }
        finally { Directory.SetCurrentDirectory(Before); }

        Assert.Equal("Der Parameter ist kein Verzeichnis", Message);
        Assert.True(File.Exists(Path.Combine(Dir, "1.vcs")));
    }

    [Fact]
    public void TheLoaderReadsTheDllPathOnlyUntilUnload()
    {
        string Dll = RedemptionLoader.DllLocation64Bit;
        Assert.NotNull(RedemptionLoader.new_RDOSession());
        // The DLL path is read only when the DLL is loaded. The second call below still works with
        // the bad path, and only after Unload(false) does loading fail with "Could not load". The
        // finally restores the path so the last call can load again.
        RedemptionLoader.DllLocation64Bit = Dll + ".fehlt";
        try
        {
            Assert.NotNull(RedemptionLoader.new_RDOSession());
            RedemptionLoader.Unload(false);
            Assert.Contains("Could not load", Assert.Throws<Exception>(() => RedemptionLoader.new_RDOSession()).Message);
        }
        finally { RedemptionLoader.DllLocation64Bit = Dll; }
        Assert.NotNull(RedemptionLoader.new_RDOSession());
    }
}
