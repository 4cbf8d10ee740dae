/*
 * Collects five text entries that the host reads through read-only properties once the form has
 * closed, checking Ok first. The Mask checkbox switches password-character display on two boxes
 * together. The constructor applies the caller's mask state before the form is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brasavex
{
    /// <summary>
    /// Asks for the account details a Session is built from. Ok is set only by the OK button;
    /// closing the dialog any other way leaves it false.
    /// </summary>
    public class FormLogin : Form
    {

        #region Designer Member Variables

        private IContainer components;
        private Label lblDisplayName;
        private Label lblUsername;
        private Label lblPassword;
        private Label lblApplicationName;
        private Label lblApplicationKey;
        private TextBox txtDisplayName;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private TextBox txtApplicationName;
        private TextBox txtApplicationKey;
        /// <summary>
        /// This field is public, so code outside the form can read or change the mask state.
        /// </summary>
        public CheckBox checkBoxMask;
        private Button btnOk;
        private Button btnCancel;

        #endregion

        /// <summary>
        /// Ok starts false for each new form. Read it before trusting the text properties below.
        /// </summary>
        public bool Ok { get; private set; }

        /// <summary>
        /// Each property reads its box's current text on every call. Nothing is copied when OK is
        /// pressed.
        /// </summary>
        public string DisplayName { get { return txtDisplayName.Text; } }

        public string Username { get { return txtUsername.Text; } }

        public string Password { get { return txtPassword.Text; } }

        public string ApplicationName { get { return txtApplicationName.Text; } }

        public string ApplicationKey { get { return txtApplicationKey.Text; } }

        /// <summary>
        /// isMaskChecked is the mask state the host saved last time; a checked mask hides the
        /// password and the application key.
        /// </summary>
        public FormLogin(bool isMaskChecked)
        {
            InitializeComponent();
            checkBoxMask.Checked = isMaskChecked;
            // Setting Checked raises CheckedChanged only when the value changes. With false, the
            // default, no event fires, so the handler is called directly to make the boxes match
            // in both cases.
            checkBoxMask_CheckedChanged(checkBoxMask, EventArgs.Empty);
        }

        #region Events

        private void checkBoxMask_CheckedChanged(object sender, EventArgs e)
        {
            txtPassword.UseSystemPasswordChar = checkBoxMask.Checked;
            txtApplicationKey.UseSystemPasswordChar = checkBoxMask.Checked;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Ok is set before Close so it is already true when control returns to the caller.
            Ok = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Ok stays false here. Escape also runs this handler through CancelButton.
            Close();
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblDisplayName = new Label();
            this.lblUsername = new Label();
            this.lblPassword = new Label();
            this.lblApplicationName = new Label();
            this.lblApplicationKey = new Label();
            this.txtDisplayName = new TextBox();
            this.txtUsername = new TextBox();
            this.txtPassword = new TextBox();
            this.txtApplicationName = new TextBox();
            this.txtApplicationKey = new TextBox();
            this.checkBoxMask = new CheckBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblDisplayName
            // 
            this.lblDisplayName.AutoSize = true;
            this.lblDisplayName.Location = new Point(12, 15);
            this.lblDisplayName.Name = "lblDisplayName";
            this.lblDisplayName.Size = new Size(73, 13);
            this.lblDisplayName.TabIndex = 0;
            this.lblDisplayName.Text = "Display name";
            // 
            // txtDisplayName
            // 
            this.txtDisplayName.Location = new Point(120, 12);
            this.txtDisplayName.Name = "txtDisplayName";
            this.txtDisplayName.Size = new Size(200, 20);
            this.txtDisplayName.TabIndex = 1;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new Point(12, 41);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new Size(55, 13);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "Username";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(120, 38);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(200, 20);
            this.txtUsername.TabIndex = 3;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(12, 67);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(53, 13);
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(120, 64);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(200, 20);
            this.txtPassword.TabIndex = 5;
            // 
            // lblApplicationName
            // 
            this.lblApplicationName.AutoSize = true;
            this.lblApplicationName.Location = new Point(12, 93);
            this.lblApplicationName.Name = "lblApplicationName";
            this.lblApplicationName.Size = new Size(89, 13);
            this.lblApplicationName.TabIndex = 6;
            this.lblApplicationName.Text = "Application name";
            // 
            // txtApplicationName
            // 
            this.txtApplicationName.Location = new Point(120, 90);
            this.txtApplicationName.Name = "txtApplicationName";
            this.txtApplicationName.Size = new Size(200, 20);
            this.txtApplicationName.TabIndex = 7;
            // 
            // lblApplicationKey
            // 
            this.lblApplicationKey.AutoSize = true;
            this.lblApplicationKey.Location = new Point(12, 119);
            this.lblApplicationKey.Name = "lblApplicationKey";
            this.lblApplicationKey.Size = new Size(81, 13);
            this.lblApplicationKey.TabIndex = 8;
            this.lblApplicationKey.Text = "Application key";
            // 
            // txtApplicationKey
            // 
            this.txtApplicationKey.Location = new Point(120, 116);
            this.txtApplicationKey.Name = "txtApplicationKey";
            this.txtApplicationKey.Size = new Size(200, 20);
            this.txtApplicationKey.TabIndex = 9;
            // 
            // checkBoxMask
            // 
            this.checkBoxMask.AutoSize = true;
            this.checkBoxMask.Location = new Point(120, 142);
            this.checkBoxMask.Name = "checkBoxMask";
            this.checkBoxMask.Size = new Size(51, 17);
            this.checkBoxMask.TabIndex = 10;
            this.checkBoxMask.Text = "Mask";
            this.checkBoxMask.CheckedChanged += new EventHandler(this.checkBoxMask_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(164, 170);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 11;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(245, 170);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // FormLogin
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(334, 205);
            this.Controls.Add(this.lblDisplayName);
            this.Controls.Add(this.txtDisplayName);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblApplicationName);
            this.Controls.Add(this.txtApplicationName);
            this.Controls.Add(this.lblApplicationKey);
            this.Controls.Add(this.txtApplicationKey);
            this.Controls.Add(this.checkBoxMask);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Brasavex login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
