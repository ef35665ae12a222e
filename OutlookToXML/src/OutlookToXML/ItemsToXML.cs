/*
 * Reads the folder names chosen in priorities.xml, opens each one through a Redemption session and
 * exports it to the current directory. Contacts from every contact folder are collected into one
 * XML document, and each appointment is written to its own vCalendar 1.0 file. ReadPriorities must
 * run before RunTrueFolders, because it fills TrueFolders; calling it again appends to the list.
 * Contact IDs and file numbers come from the counters MainClass.ItemID and MainClass.vcsItemID,
 * which keep counting across folders and calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

using Redemption;

namespace OutlookToXML
{
    /// <summary>
    /// Liest die Outlook-Ordner über Redemption und schreibt sie ins aktuelle Verzeichnis (genpath):
    /// die Kontakte in contact.xml, jeden Termin in eine eigene vCalendar-Datei
    /// </summary>
    class ItemsToXML
    {
        private OutlookToXMLForm MainForm; // Referenz an die Hauptform, um einen Fehler anzuzeigen

        private RDOSession Session;

        /// <summary>
        /// Duplicates are kept, so a folder listed twice is exported twice.
        /// </summary>
        private List<String> TrueFolders = new List<String>(); // die Ordner mit der gewählten Priorität

        public ItemsToXML(OutlookToXMLForm MainForm)
        {
            this.MainForm = MainForm;
            // The session is logged on here, because GetFolderFromPath needs an open session.
            Session = RedemptionLoader.new_RDOSession();
            Session.Logon();
        } // ItemsToXML

        /// <summary>
        /// liest priorities.xml, ohne Priorität (null) werden alle Ordner übertragen
        /// </summary>
        public void ReadPriorities(String Priority)
        {
            XmlDocument Priorities = new XmlDocument();
            Priorities.Load("priorities.xml");
            foreach (XmlElement Folder in Priorities.GetElementsByTagName("Folder"))
            {
                // A null Priority matches every folder; otherwise the attribute must equal it
                // exactly, case included.
                if (Priority == null || Folder.GetAttribute("Priority") == Priority)
                {
                    TrueFolders.Add(Folder.GetAttribute("Name"));
                } // if
            } // foreach
        } // ReadPriorities

        /// <summary>
        /// schreibt die gewählten Ordner, ein fehlender oder unbekannter Ordner wird gemeldet und übersprungen
        /// </summary>
        public void RunTrueFolders()
        {
            // Created only when the first contact folder is opened, so contact.xml is written only
            // if one was found. An empty contact folder still produces a file with an empty
            // Contacts element.
            XmlDocument ContactXML = null;

            foreach (String Name in TrueFolders)
            {
                RDOFolder Folder;
                try
                {
                    Folder = Session.GetFolderFromPath(Name);
                } // try
                catch (Exception e)
                {
                    MainClass.Error("Der Ordner " + Name + " konnte nicht geöffnet werden: " + e.Message);
                    // A folder that fails to open is reported and skipped, and the remaining
                    // folders are still exported.
                    continue;
                } // catch

                if (Folder.DefaultItemType == 2) // Kontakte
                {
                    if (ContactXML == null)
                    {
                        ContactXML = new XmlDocument();
                        ContactXML.AppendChild(ContactXML.CreateElement("Contacts"));
                    } // if
                    foreach (RDOContactItem Contact in Folder.Items)
                    {
                        XmlElement Element = ContactXML.CreateElement("Contact");
                        // Post-increment: if ItemID is 5, this contact gets ID "5" and the counter
                        // moves on to 6.
                        Element.SetAttribute("ID", (MainClass.ItemID++).ToString());
                        Element.SetAttribute("FullName", Contact.FullName);
                        Element.SetAttribute("CompanyName", Contact.CompanyName);
                        Element.SetAttribute("Email1Address", Contact.Email1Address);
                        Element.SetAttribute("BusinessTelephoneNumber", Contact.BusinessTelephoneNumber);
                        ContactXML.DocumentElement.AppendChild(Element);
                    } // foreach
                } // if
                else if (Folder.DefaultItemType == 1) // Termine
                {
                    foreach (RDOAppointmentItem Appointment in Folder.Items)
                    {
                        // If vcsItemID is 7, the file is "7.vcs", and an existing file of that
                        // name is overwritten. The trailing empty string makes the text end with
                        // CRLF. Times are formatted as they are stored, with no time zone suffix.
                        File.WriteAllText((MainClass.vcsItemID++) + ".vcs", String.Join("\r\n", new String[] {
                            "BEGIN:VCALENDAR", "VERSION:1.0", "BEGIN:VEVENT",
                            "DTSTART:" + Appointment.Start.ToString("yyyyMMdd'T'HHmmss"),
                            "DTEND:" + Appointment.End.ToString("yyyyMMdd'T'HHmmss"),
                            "SUMMARY:" + Appointment.Subject,
                            "LOCATION:" + Appointment.Location,
                            "END:VEVENT", "END:VCALENDAR", "" }));
                    } // foreach
                } // else if
                else
                {
                    MainClass.Error("Der Ordner " + Name + " enthält weder Kontakte noch Termine");
                } // else
            } // foreach

            if (ContactXML != null)
            {
                ContactXML.Save("contact.xml");
                // contact.html is built from the saved file, so Save must come before the
                // transform.
                if (MainClass.transform_is_here)
                {
                    XslCompiledTransform Transform = new XslCompiledTransform();
                    Transform.Load("contact.xslt");
                    Transform.Transform("contact.xml", "contact.html");
                } // if
            } // if
        } // RunTrueFolders
    } //Class
}
