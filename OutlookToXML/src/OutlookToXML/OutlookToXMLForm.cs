using System;
using System.IO;
using System.Windows.Forms;

namespace OutlookToXML
{
    /// <summary>
    /// Hauptform des Programms, sie wird nicht angezeigt
    /// </summary>
    class OutlookToXMLForm : Form
    {
        /// <summary>
        /// gibt das Anwendungsdatenverzeichnis des Benutzers mit abschließendem Trennzeichen zurück
        /// </summary>
        public String GetUserPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar;
        } // GetUserPath
    } //Class
}
