/*
 * Shows a fixed dialog for a BRIVIVEL display name, user name and password, where Enter acts as OK
 * and Escape as Cancel. The three properties read the text boxes, untrimmed, at the moment they
 * are called. The caller therefore reads them after the dialog closes and checks ok first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVIVEL
{
    /// <summary>
    /// Asks for the display name, user name and password of a BRIVIVEL account. ok is set only by
    /// the OK button; closing the dialog any other way leaves it false.
    /// </summary>
    public class LoginForm : Form
    {

        #region Designer Member Variables

        private IContainer components;
        private Label lblDisplayName;
        private Label lblUsername;
        private Label lblPassword;
        private TextBox txtDisplayName;
        private TextBox txtUsername;
        private TextBox txtPassword;
        public CheckBox checkBoxMask;
        private Button btnOk;
        private Button btnCancel;

        #endregion

        public bool ok;

        public string DisplayName { get { return txtDisplayName.Text; } }

        public string Username { get { return txtUsername.Text; } }

        public string Password { get { return txtPassword.Text; } }

        /// <summary>
        /// isMaskChecked is the mask state the host saved last time; a checked mask hides the
        /// password.
        /// </summary>
        public LoginForm(bool isMaskChecked)
        {
            InitializeComponent();
            checkBoxMask.Checked = isMaskChecked;
            // Checked fires CheckedChanged only on a change, and the box starts unchecked. Calling
            // the handler directly applies the mask even when isMaskChecked is false.
            checkBoxMask_CheckedChanged(checkBoxMask, EventArgs.Empty);
        }

        #region Events

        private void checkBoxMask_CheckedChanged(object sender, EventArgs e)
        {
            // The constructor also runs this handler, so the password mask always matches the box
            // from the first display on.
            txtPassword.UseSystemPasswordChar = checkBoxMask.Checked;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            ok = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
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
            this.txtDisplayName = new TextBox();
            this.txtUsername = new TextBox();
            this.txtPassword = new TextBox();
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
            this.txtDisplayName.Location = new Point(100, 12);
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
            this.txtUsername.Location = new Point(100, 38);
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
            this.txtPassword.Location = new Point(100, 64);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(200, 20);
            this.txtPassword.TabIndex = 5;
            // 
            // checkBoxMask
            // 
            this.checkBoxMask.AutoSize = true;
            this.checkBoxMask.Location = new Point(100, 90);
            this.checkBoxMask.Name = "checkBoxMask";
            this.checkBoxMask.Size = new Size(51, 17);
            this.checkBoxMask.TabIndex = 6;
            this.checkBoxMask.Text = "Mask";
            this.checkBoxMask.CheckedChanged += new EventHandler(this.checkBoxMask_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(144, 118);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(225, 118);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(314, 153);
            this.Controls.Add(this.lblDisplayName);
            this.Controls.Add(this.txtDisplayName);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.checkBoxMask);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "BRIVIVEL login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
