/*
 * On OK, the typed type is checked against the caller's list. A match shows a message and keeps
 * the dialog open for editing. Otherwise Ok becomes true and the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brasavex
{
    /// <summary>
    /// Asks for the type and value of one new metadata entry. The caller reads txtType and
    /// txtValue when Ok is true.
    /// </summary>
    public class FormNewMetadata : Form
    {

        #region Designer Member Variables

        private IContainer components;
        private Label lblType;
        private Label lblValue;
        public TextBox txtType;
        public TextBox txtValue;
        private Button btnOk;
        private Button btnCancel;

        #endregion

        private List<string> _types;

        public bool Ok { get; private set; }

        /// <summary>
        /// types are the entries the item already has. The metadata dialog keys every row by its
        /// type, so a type already in the list is refused.
        /// </summary>
        public FormNewMetadata(List<string> types)
        {
            InitializeComponent();
            // The caller's list itself is kept, not a copy, so the caller's later changes are seen
            // at the next OK click.
            _types = types;
        }

        #region Events

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The comparison is exact and case-sensitive. With types {"Title"}, "title" passes and
            // "Title" is refused. An empty type passes unless "" is in the list.
            if (_types.Contains(txtType.Text))
            {
                MessageBox.Show("The metadata [" + txtType.Text + "] already exist!");
                // Returning without setting Ok leaves the form open so the type can be changed.
                return;
            }
            Ok = true;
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

        /// <summary>
        /// Unlike the other two dialogs, no AcceptButton is set here, so Enter does not press OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblType = new Label();
            this.lblValue = new Label();
            this.txtType = new TextBox();
            this.txtValue = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new Point(12, 15);
            this.lblType.Name = "lblType";
            this.lblType.Size = new Size(31, 13);
            this.lblType.TabIndex = 0;
            this.lblType.Text = "Type";
            // 
            // txtType
            // 
            this.txtType.Location = new Point(60, 12);
            this.txtType.Name = "txtType";
            this.txtType.Size = new Size(260, 20);
            this.txtType.TabIndex = 1;
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Location = new Point(12, 41);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new Size(34, 13);
            this.lblValue.TabIndex = 2;
            this.lblValue.Text = "Value";
            // 
            // txtValue
            // 
            this.txtValue.Location = new Point(60, 38);
            this.txtValue.Multiline = true;
            this.txtValue.Name = "txtValue";
            this.txtValue.ScrollBars = ScrollBars.Vertical;
            this.txtValue.Size = new Size(260, 80);
            this.txtValue.TabIndex = 3;
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(164, 127);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(245, 127);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // FormNewMetadata
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(334, 162);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.txtType);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormNewMetadata";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "New metadata";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
