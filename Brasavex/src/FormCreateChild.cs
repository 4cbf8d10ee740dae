/*
 * Fills the list once from the caller's name array, then each Create click sends the two typed
 * fields through the session's master account. Only a call that returns without throwing adds the
 * name to the list and empties both boxes. The list is not fetched again from the service, so it
 * shows the starting names plus those created here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GartaZo;

namespace Brasavex
{
    /// <summary>
    /// Lists the child accounts the signed-in account already has and creates a new one through
    /// its master account session. The dialog stays open after a creation, so several children
    /// can be made in one go.
    /// </summary>
    public class FormCreateChild : Form
    {

        #region Designer Member Variables

        private IContainer components;
        private Label lblChildren;
        private ListBox listChildren;
        private Label lblUsername;
        private Label lblPassword;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private Button btnCreate;
        private Button btnClose;

        #endregion

        private Session _account;

        public FormCreateChild(string[] children, Session account)
        {
            InitializeComponent();
            _account = account;
            listChildren.Items.AddRange(children);
        }

        #region Events

        /// <summary>
        /// A refused creation, such as a user name already taken, is shown with the service's own
        /// message and leaves the fields as they were.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                // If this call throws, the two lines after it are skipped, so nothing is added to
                // the list.
                _account.GetMasterAccountSession().CreateChildAccount(txtUsername.Text, txtPassword.Text);
                listChildren.Items.Add(txtUsername.Text);
                // Clearing both boxes readies the dialog for the next child account.
                txtUsername.Text = txtPassword.Text = "";
            }
            catch (Exception ex)
            {
                // Every exception type is caught, not only BrasavexException. A missing session or
                // a transport failure also ends up as a message box rather than leaving the
                // handler.
                MessageBox.Show(ex.Message, "Create child account");
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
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

        /// <summary>
        /// AcceptButton makes Enter press Create, and CancelButton makes Escape press Close.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblChildren = new Label();
            this.listChildren = new ListBox();
            this.lblUsername = new Label();
            this.lblPassword = new Label();
            this.txtUsername = new TextBox();
            this.txtPassword = new TextBox();
            this.btnCreate = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblChildren
            // 
            this.lblChildren.AutoSize = true;
            this.lblChildren.Location = new Point(12, 9);
            this.lblChildren.Name = "lblChildren";
            this.lblChildren.Size = new Size(80, 13);
            this.lblChildren.TabIndex = 0;
            this.lblChildren.Text = "Child accounts";
            // 
            // listChildren
            // 
            this.listChildren.Location = new Point(12, 25);
            this.listChildren.Name = "listChildren";
            this.listChildren.Size = new Size(308, 95);
            this.listChildren.TabIndex = 1;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new Point(12, 133);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new Size(55, 13);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "Username";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(90, 130);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(230, 20);
            this.txtUsername.TabIndex = 3;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(12, 159);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(53, 13);
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(90, 156);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(230, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new Point(164, 186);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new Size(75, 23);
            this.btnCreate.TabIndex = 6;
            this.btnCreate.Text = "Create";
            this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new Point(245, 186);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // FormCreateChild
            // 
            this.AcceptButton = this.btnCreate;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(334, 221);
            this.Controls.Add(this.lblChildren);
            this.Controls.Add(this.listChildren);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCreateChild";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Create child account";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
