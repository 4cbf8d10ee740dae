/*
 * Collects an S3 display name and key pair in a fixed dialog. The OK button, which Enter also
 * triggers, copies the text boxes into the public fields and sets ok. Cancel, Escape or the
 * window's close box leave ok false and the fields empty. The SSL box starts checked and, like the
 * mask box, is public, so the caller reads its state directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace amazon
{
    /// <summary>
    /// Sign-in dialog for an Amazon S3 account. After it closes, ok tells whether OK was pressed,
    /// and the caller reads the keys, the display name and both check boxes.
    /// </summary>
    public class LoginForm : Form
    {
        #region Controls

        private IContainer components;
        private Label labelDisplayName;
        private Label labelAccessKey;
        private Label labelSecretKey;
        private TextBox textBoxDisplayName;
        private TextBox textBoxAccessKey;
        private TextBox textBoxSecretKey;
        public CheckBox checkBoxMask;
        public CheckBox checkBoxSSL;
        private Button buttonOK;
        private Button buttonCancel;

        #endregion
        #region Fields

        public bool ok = false;
        public string AccessKey = string.Empty;
        public string SecretKey = string.Empty;
        public string DisplayName = string.Empty;

        #endregion
        #region Constructors

        public LoginForm(bool isMaskChecked)
        {
            InitializeComponent();

            // The mask box starts as the host last saved it and hides the secret key while checked.
            checkBoxMask.Checked = isMaskChecked;
            // Setting Checked raises CheckedChanged only when the value changes, and the box
            // starts unchecked, so a false value fires no event. This line applies the mask in
            // both cases.
            textBoxSecretKey.UseSystemPasswordChar = isMaskChecked;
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
            labelDisplayName = new Label();
            labelAccessKey = new Label();
            labelSecretKey = new Label();
            textBoxDisplayName = new TextBox();
            textBoxAccessKey = new TextBox();
            textBoxSecretKey = new TextBox();
            checkBoxMask = new CheckBox();
            checkBoxSSL = new CheckBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();

            // labelDisplayName
            labelDisplayName.AutoSize = true;
            labelDisplayName.Location = new Point(12, 15);
            labelDisplayName.Name = "labelDisplayName";
            labelDisplayName.Text = "Display name:";

            // labelAccessKey
            labelAccessKey.AutoSize = true;
            labelAccessKey.Location = new Point(12, 41);
            labelAccessKey.Name = "labelAccessKey";
            labelAccessKey.Text = "Access key:";

            // labelSecretKey
            labelSecretKey.AutoSize = true;
            labelSecretKey.Location = new Point(12, 67);
            labelSecretKey.Name = "labelSecretKey";
            labelSecretKey.Text = "Secret key:";

            // textBoxDisplayName
            textBoxDisplayName.Location = new Point(100, 12);
            textBoxDisplayName.Name = "textBoxDisplayName";
            textBoxDisplayName.Size = new Size(280, 20);
            textBoxDisplayName.TabIndex = 0;

            // textBoxAccessKey
            textBoxAccessKey.Location = new Point(100, 38);
            textBoxAccessKey.Name = "textBoxAccessKey";
            textBoxAccessKey.Size = new Size(280, 20);
            textBoxAccessKey.TabIndex = 1;

            // textBoxSecretKey
            textBoxSecretKey.Location = new Point(100, 64);
            textBoxSecretKey.Name = "textBoxSecretKey";
            textBoxSecretKey.Size = new Size(280, 20);
            textBoxSecretKey.TabIndex = 2;

            // checkBoxMask
            checkBoxMask.AutoSize = true;
            checkBoxMask.Location = new Point(100, 90);
            checkBoxMask.Name = "checkBoxMask";
            checkBoxMask.TabIndex = 3;
            checkBoxMask.Text = "Mask secret key";
            checkBoxMask.CheckedChanged += checkBoxMask_CheckedChanged;

            // checkBoxSSL
            checkBoxSSL.AutoSize = true;
            checkBoxSSL.Checked = true;
            checkBoxSSL.Location = new Point(240, 90);
            checkBoxSSL.Name = "checkBoxSSL";
            checkBoxSSL.TabIndex = 4;
            checkBoxSSL.Text = "Use SSL";

            // buttonOK
            buttonOK.Location = new Point(224, 120);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 5;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += buttonOK_Click;

            // buttonCancel
            buttonCancel.Location = new Point(305, 120);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 6;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;

            // LoginForm
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(392, 155);
            Controls.Add(labelDisplayName);
            Controls.Add(labelAccessKey);
            Controls.Add(labelSecretKey);
            Controls.Add(textBoxDisplayName);
            Controls.Add(textBoxAccessKey);
            Controls.Add(textBoxSecretKey);
            Controls.Add(checkBoxMask);
            Controls.Add(checkBoxSSL);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Amazon S3 Login";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        #region Events

        private void checkBoxMask_CheckedChanged(object sender, EventArgs e)
        {
            textBoxSecretKey.UseSystemPasswordChar = checkBoxMask.Checked;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            ok = true;
            // The keys are taken untrimmed while the display name is trimmed, so stray spaces in a
            // key reach the caller.
            AccessKey = textBoxAccessKey.Text;
            SecretKey = textBoxSecretKey.Text;
            DisplayName = textBoxDisplayName.Text.Trim();
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            ok = false;
            Close();
        }

        #endregion
    }
}
