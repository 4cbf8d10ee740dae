/*
 * Builds the web address of a bucket, folder or file once, in the constructor, from the bucket
 * name, the escaped key and the SSL flag, and shows it in a read-only box. The Send button mails
 * that text to the trimmed recipient through the SMTP settings in _smtpObj. Both success and
 * failure are reported in labelStatus, and failures are also written to the log. The constructor
 * and the Send handler share nothing but the URL box's text and the SMTP object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;

using BaseLib;
using GenieLog;

namespace amazon
{
    /// <summary>
    /// Shows the web address of a bucket, folder or file, and sends that address by email to the
    /// address typed in, through the host's SMTP settings.
    /// </summary>
    public class FormWebURL : Form
    {
        #region Controls

        private IContainer components;
        private Label labelURL;
        private TextBox textBoxURL;
        private Label labelEmail;
        private TextBox textBoxEmail;
        private Button buttonSend;
        private Button buttonClose;
        private Label labelStatus;

        #endregion
        #region Fields

        /// <summary>
        /// Read at each send for the host, port, SSL flag, user name and password.
        /// </summary>
        private SMTPClass _smtpObj;
        private Logger _logger;

        #endregion
        #region Constructors

        public FormWebURL(string bucketName, string key, string accessKey, string secretKey, bool useSSL, LogSettings logSettings, SMTPClass smtpObj)
        {
            _smtpObj = smtpObj;
            _logger = new Logger("Amazon", logSettings);

            InitializeComponent();

            // A bucket gives an empty key and a folder a key ending in "/". Each path segment is
            // escaped, so names with spaces give a working address.
            string[] segments = key.Split('/');
            for (int i = 0; i < segments.Length; i++)
                segments[i] = Uri.EscapeDataString(segments[i]);

            // Example: bucket "photos", key "my dir/a.jpg" and useSSL true give an https address
            // whose host is photos.s3.amazonaws.com and whose path is "my%20dir/a.jpg". An empty
            // key gives an address that ends right after the host's "/".
            textBoxURL.Text = (useSSL ? "https://" : "http://") + bucketName + ".s3.amazonaws.com/" + string.Join("/", segments);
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
            labelURL = new Label();
            textBoxURL = new TextBox();
            labelEmail = new Label();
            textBoxEmail = new TextBox();
            buttonSend = new Button();
            buttonClose = new Button();
            labelStatus = new Label();
            SuspendLayout();

            // labelURL
            labelURL.AutoSize = true;
            labelURL.Location = new Point(12, 15);
            labelURL.Name = "labelURL";
            labelURL.Text = "Web URL:";

            // textBoxURL
            textBoxURL.Location = new Point(80, 12);
            textBoxURL.Name = "textBoxURL";
            textBoxURL.ReadOnly = true;
            textBoxURL.Size = new Size(400, 20);
            textBoxURL.TabIndex = 0;

            // labelEmail
            labelEmail.AutoSize = true;
            labelEmail.Location = new Point(12, 41);
            labelEmail.Name = "labelEmail";
            labelEmail.Text = "Send to:";

            // textBoxEmail
            textBoxEmail.Location = new Point(80, 38);
            textBoxEmail.Name = "textBoxEmail";
            textBoxEmail.Size = new Size(319, 20);
            textBoxEmail.TabIndex = 1;

            // buttonSend
            buttonSend.Location = new Point(405, 36);
            buttonSend.Name = "buttonSend";
            buttonSend.Size = new Size(75, 23);
            buttonSend.TabIndex = 2;
            buttonSend.Text = "Send";
            buttonSend.UseVisualStyleBackColor = true;
            buttonSend.Click += buttonSend_Click;

            // labelStatus
            labelStatus.AutoSize = true;
            labelStatus.Location = new Point(12, 72);
            labelStatus.Name = "labelStatus";

            // buttonClose
            buttonClose.Location = new Point(405, 67);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(75, 23);
            buttonClose.TabIndex = 3;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;

            // FormWebURL
            CancelButton = buttonClose;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(492, 102);
            Controls.Add(labelURL);
            Controls.Add(textBoxURL);
            Controls.Add(labelEmail);
            Controls.Add(textBoxEmail);
            Controls.Add(buttonSend);
            Controls.Add(labelStatus);
            Controls.Add(buttonClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormWebURL";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Web URL";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        #region Events

        /// <summary>
        /// An empty or malformed recipient makes the MailMessage constructor throw. Every failure,
        /// including SMTP errors from Send, goes to the catch, so the form stays open for another
        /// try.
        /// </summary>
        private void buttonSend_Click(object sender, EventArgs e)
        {
            try
            {
                // The SMTP user name is the sender's address.
                MailMessage message = new MailMessage(_smtpObj.Username, textBoxEmail.Text.Trim(), "Web URL", textBoxURL.Text);
                SmtpClient smtpClient = new SmtpClient(_smtpObj.SMTPHost, _smtpObj.PortNum);
                smtpClient.EnableSsl = _smtpObj.EnableSSL;
                smtpClient.Credentials = new NetworkCredential(_smtpObj.Username, _smtpObj.Password);
                smtpClient.Send(message);
                message.Dispose();

                labelStatus.Text = "The web URL was sent.";
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- FormWebURL Send Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                // The raw exception text is the only error feedback the user sees.
                labelStatus.Text = ex.Message;
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
    }
}
