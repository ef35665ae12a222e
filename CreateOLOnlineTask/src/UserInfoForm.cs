/*
 * A dialog that asks for an account and a password. Its OK and Abbrechen buttons close it with the
 * matching DialogResult, and the caller then reads both entries through UserInfo.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CreateOLOnlineTask
{
    /// <summary>
    /// Fragt das Benutzerkonto und das Kennwort ab, unter denen der Task "OLOnline" läuft.
    /// </summary>
    class UserInfoForm : Form
    {
        /// <summary>
        /// These boxes are created with the form and outlive its closing, so UserInfo can still
        /// read them after ShowDialog returns.
        /// </summary>
        private TextBox AccountBox = new TextBox();
        private TextBox PasswordBox = new TextBox();

        public UserInfoForm()
        {
            Text = "OLOnline";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 110);
            Controls.Add(new Label { Text = "Benutzerkonto:", Location = new Point(10, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Kennwort:", Location = new Point(10, 45), AutoSize = true });
            AccountBox.SetBounds(110, 12, 180, 20);
            PasswordBox.SetBounds(110, 42, 180, 20);
            // Masks the typed characters. Text still returns the plain password.
            PasswordBox.UseSystemPasswordChar = true;
            Controls.Add(AccountBox);
            Controls.Add(PasswordBox);
            Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(110, 75) };
            Button AbortButton = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(200, 75) };
            Controls.Add(OkButton);
            Controls.Add(AbortButton);
            // Enter clicks OK and Esc clicks Abbrechen. Because each button has a DialogResult, a
            // click also closes the modal dialog with that result.
            AcceptButton = OkButton;
            CancelButton = AbortButton;
        }

        /// <summary>
        /// Übergibt die Eingaben des Dialogs
        /// </summary>
        public void UserInfo(ref string account, ref string password)
        {
            // Copies the current text whether the dialog ended with OK or not, so the caller must
            // check the DialogResult first.
            account = AccountBox.Text;
            password = PasswordBox.Text;
        }
    }
}
