using System;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookToXML
{
    /// <summary>
    /// Symbol im Infobereich, das eine Meldung als Sprechblase anzeigt
    /// </summary>
    class NotifyIcon
    {
        private static System.Windows.Forms.NotifyIcon Icon; // das zuletzt angezeigte Symbol

        /// <summary>
        /// zeigt die Sprechblase, IconType wie ToolTipIcon (1 = Info), Timeout in Millisekunden
        /// </summary>
        public void ShowBalloon(int IconType, String Title, String Text, int Timeout)
        {
            if (Icon != null)
            {
                Icon.Dispose();
            } // if
            Icon = new System.Windows.Forms.NotifyIcon();
            // nicht erst beim Beenden vom Finalizer aufräumen lassen, das bringt Mono zum Absturz
            GC.SuppressFinalize(Icon);
            Icon.Icon = SystemIcons.Information;
            Icon.Visible = true;
            Icon.ShowBalloonTip(Timeout, Title, Text, (ToolTipIcon)IconType);
            // damit die Sprechblase auch während des folgenden Sleep gezeichnet bleibt
            Application.DoEvents();
        } // ShowBalloon
    } //Class
}
