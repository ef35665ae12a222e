using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using Redemption;

namespace OutlookToXML
{
    class MainClass
    {
        public static String genpath; // für das Verzeichnis, i.d.R. das ausgeführte Verzeichnis

        static EventLog EventLog1; // zum Schreiben ins Ereignisprotokoll

        public static long ItemID; // die ID eines OLmenbers, um ihn wiederzufinden

        public static long vcsItemID; // die ID eines vcs, um ihm so eindeutig einen Dateinamen zu geben

        [STAThread]
        static void Main(string[] args)
        {
            MainClass.genpath = "";
            string Priority = null;

            if (args.Length > 0)
            {
                MainClass.genpath = args[0];
                try
                {
                    // If this fails, only a message is shown. The run continues, and genpath still
                    // holds the argument.
                    System.IO.Directory.SetCurrentDirectory(genpath);
                }
                catch
                {
                    MessageBox.Show("Der Parameter ist kein Verzeichnis");
                } // try
            } // if

            if (args.Length > 1)
            {
                try
                {
                    Priority = args[1];
                } // try
                catch
                {
                    Priority = null;
                } // catch
            } // if

            OutlookToXMLForm MainForm = new OutlookToXMLForm();

            // Creating an event source needs administrative rights. Without them the export still
            // runs, and errors are only shown in the balloon.
            try
            {
                if (!EventLog.SourceExists("OutlookToXML"))
                {
                    EventLog.CreateEventSource("OutlookToXML", "Application");
                } // if
            }
            catch
            {
            } // try

            EventLog1 = new EventLog();
            EventLog1.Source = "OutlookToXML";

            /* prüfen, ob transform.dll vorhanden ist, d.h. ob contact.xslt umgewandelt werden soll */
            try
            {
                transform_is_here = System.IO.File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "transform.dll");
            }
            catch
            {
                transform_is_here = false;
            } // try


            try
            {
                ItemsToXML Items2XML;

                try
                {
                    Items2XML = new ItemsToXML(MainForm); // Referenz an die Hauptform, um einen Fehler anzuzeigen
                } // try
                
                catch (Exception e)
                {
                    throw e;
                } // catch

                // Both counters restart at zero on every run, so IDs and file names are numbered
                // from zero each time.
                ItemID = 0;
                vcsItemID = 0;
                
                try
                {
                    // Priority is null when no second argument was given.
                    Items2XML.ReadPriorities(Priority);
                    Items2XML.RunTrueFolders();
                } // try
                catch (ApplicationException e)
                {
                    throw e;
                } // catch

                // wenn eine ftp.xml existiert, starte automatisch FTPTransfer.exe
                if (System.IO.File.Exists(MainForm.GetUserPath() + @"OLOnline\" + @"ftp.xml"))
                {
                    ProcessStartInfo Info = new ProcessStartInfo();
                    Info.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "FTPTransfer.exe";
                    // in Anführungszeichen wegen Leerzeichen; ein \ am Ende wird verdoppelt, sonst maskiert es das "
                    Info.Arguments = "\"" + MainForm.GetUserPath() + (MainForm.GetUserPath().EndsWith(@"\") ? @"\" : "") + "\"";
                    try
                    {
                        Process.Start(Info);
                    } // try
                    catch
                    {
                        ApplicationException Ae = new ApplicationException(Info.FileName +
                            " konnte nicht gestartet werden, wenn Sie nicht wollen, das dieses Programm gestartet wird, müssen Sie die ftp.xml löschen.");
                        throw Ae;
                    } // catch
                } // if
            } // try
            catch (Exception e)
            {
                // Every failure in the block ends up here, and Main then closes the form and
                // returns normally.
                Error(e);
            } // catch
            
            MainForm.Close();
            MainForm.Dispose();
            
        } //Main methode

        /// <summary>
        /// Ablauf nach einem Error in diesem Projekt (ein errorMSG war bereits Pflicht bevor ich diese Exceptions validiert habe)
        /// errorMSG wurde noch an vielen stellen benötigt deshalbhabe ich diese methode zu gefügt
        /// </summary>
        public static void Error(Exception e)
        {
            NotifyIcon Showfehler = new NotifyIcon();
            Showfehler.ShowBalloon(1, "OutlookToXML", e.Message, 10000);
            // EventLog1 is set in Main, so Error must not be called before that point.
            try
            {
                EventLog1.WriteEntry(e.Message + "StackTrace:" + e.StackTrace);
            }
            catch
            {
            } // try
            // Blocks the calling thread for five seconds, so the notice can be seen before the
            // caller goes on or the process ends.
            System.Threading.Thread.Sleep(5000);
        } // Error

        /// <summary>
        /// Eine Error-Methode nur mit Text als Parameter
        /// </summary>
        public static void Error(String msg)
        {
            NotifyIcon Showfehler = new NotifyIcon();
            Showfehler.ShowBalloon(1, "OutlookToXML", msg, 10000);
            try
            {
                EventLog1.WriteEntry(msg);
            }
            catch
            {
            } // try
            System.Threading.Thread.Sleep(5000);
        } // Error

        /// <summary>
        /// gibt an, ob transform.dll vorhanden ist, wenn ja dann soll
        /// contact.xslt umgewandelt werden
        /// </summary>
        public static bool transform_is_here = false;
    } //Class
}
