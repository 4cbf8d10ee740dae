/*
 * Shows the headers of one S3 object, or a two-row template for a folder, in an editable
 * name/value grid, and writes edits back by copying each object onto its own key. Network calls
 * run on threads started by the Load and Save handlers. Those threads change the grid, buttons and
 * labels only through Invoke with the small delegates, so every control change runs on the UI
 * thread. label1 sits over the grid as a busy cover: it is hidden once the rows are in and shown
 * again while a save runs. An object save sends one copy with the REPLACE directive, while a
 * folder save lists every key under the folder prefix page by page and copies each one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Collections.Specialized;
using System.Windows.Forms;

using Amazon.S3;
using Amazon.S3.Model;

namespace Amazon
{
    public class FormMetadataManager : Form
    {
        #region Delegates

        /// <summary>
        /// Each delegate wraps one of the helper methods at the end, so a worker thread can pass it
        /// to Control.Invoke, which runs it on the control's thread and blocks until it returns.
        /// </summary>
        private delegate void SetLoadLblVisibleDelegate(bool visible);
        private delegate void ChangeBtnSaveEnabledDelegate(bool enabled);
        private delegate void UpdateLblTextDelagate(string txt);
        private delegate void AddRowDelegate(DataGridViewRow row);

        #endregion
        #region Controls

        private IContainer components;
        private Panel panel1;
        private Button btnDelete;
        private Button btnSave;
        private Button btnClose;
        private Panel panel2;
        private DataGridView dtgvMeta;
        private DataGridViewTextBoxColumn ColumnName;
        private DataGridViewTextBoxColumn ColumnValue;
        private Label label1;
        private Label lblApply;

        #endregion
        #region Fields

        /// <summary>
        /// Used by both the load and save threads; Dispose below releases only components, so this
        /// client is left to whoever passed it in.
        /// </summary>
        private AmazonS3Client _client;
        /// <summary>
        /// Chooses between the object path and the folder path, both when loading and when saving.
        /// </summary>
        private bool _isFolder;
        private string _key;
        private string _bucket;
        /// <summary>
        /// Shown as the object's storage class row, since the metadata request here does not supply
        /// it; the folder path ignores it and starts at STANDARD.
        /// </summary>
        private string _storagClass;

        #endregion
        #region Constructors

        public FormMetadataManager(AmazonS3Client client, string bucketName, string key, bool isFolder, string storageClass)
        {
            _client = client;
            _isFolder = isFolder;
            _key = key;
            _bucket = bucketName;
            _storagClass = storageClass;

            // The fields are set before the controls are built, and the Load handler wired in
            // InitializeComponent reads them.
            InitializeComponent();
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
        /// Builds the layout: panel1 is docked at the bottom with the status label and three
        /// buttons, and panel2 fills the rest with the grid and label1 on the same area. label1 is
        /// added to panel2 before the grid, which puts it on top, so its image hides the grid until
        /// SetLoadLblVisible(false). Delete starts disabled and the grid refuses keyboard deletion,
        /// so the gated Delete button is the only way to drop a row.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FormMetadataManager));
            var columnHeadersStyle = new DataGridViewCellStyle();
            var defaultCellStyle = new DataGridViewCellStyle();
            var rowHeadersStyle = new DataGridViewCellStyle();
            panel1 = new Panel();
            lblApply = new Label();
            btnDelete = new Button();
            btnSave = new Button();
            btnClose = new Button();
            panel2 = new Panel();
            label1 = new Label();
            dtgvMeta = new DataGridView();
            ColumnName = new DataGridViewTextBoxColumn();
            ColumnValue = new DataGridViewTextBoxColumn();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            ((ISupportInitialize)dtgvMeta).BeginInit();
            SuspendLayout();

            // panel1
            panel1.Controls.Add(lblApply);
            panel1.Controls.Add(btnDelete);
            panel1.Controls.Add(btnSave);
            panel1.Controls.Add(btnClose);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 315);
            panel1.Name = "panel1";
            panel1.Size = new Size(527, 69);
            panel1.TabIndex = 0;

            // lblApply
            lblApply.AutoSize = true;
            lblApply.Location = new Point(18, 5);
            lblApply.Name = "lblApply";
            lblApply.Size = new Size(0, 13);
            lblApply.TabIndex = 3;

            // btnDelete
            btnDelete.Enabled = false;
            btnDelete.Location = new Point(15, 34);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new Size(75, 23);
            btnDelete.TabIndex = 2;
            btnDelete.Text = AmazonLabels.FormMetadataManager_InitializeComponent_Delete;
            btnDelete.UseVisualStyleBackColor = true;
            btnDelete.Click += btnDelete_Click;

            // btnSave
            btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSave.Location = new Point(356, 34);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(75, 23);
            btnSave.TabIndex = 1;
            btnSave.Text = AmazonLabels.FormMetadataManager_InitializeComponent_Save;
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            // btnClose
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.Location = new Point(437, 34);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = AmazonLabels.FormMetadataManager_InitializeComponent_Close;
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;

            // panel2
            panel2.Controls.Add(label1);
            panel2.Controls.Add(dtgvMeta);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Padding = new Padding(15);
            panel2.Size = new Size(527, 315);
            panel2.TabIndex = 1;

            // label1
            label1.BackColor = Color.White;
            label1.Dock = DockStyle.Fill;
            label1.Image = (Image)resources.GetObject("label1.Image");
            label1.Location = new Point(15, 15);
            label1.Name = "label1";
            label1.Size = new Size(497, 285);
            label1.TabIndex = 3;
            label1.TextAlign = ContentAlignment.MiddleCenter;

            // dtgvMeta
            dtgvMeta.AllowUserToDeleteRows = false;
            dtgvMeta.AllowUserToResizeRows = false;
            columnHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            columnHeadersStyle.BackColor = SystemColors.Control;
            columnHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            columnHeadersStyle.ForeColor = SystemColors.WindowText;
            columnHeadersStyle.SelectionBackColor = SystemColors.Highlight;
            columnHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
            columnHeadersStyle.WrapMode = DataGridViewTriState.True;
            dtgvMeta.ColumnHeadersDefaultCellStyle = columnHeadersStyle;
            dtgvMeta.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dtgvMeta.Columns.AddRange(new DataGridViewColumn[] { ColumnName, ColumnValue });
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = SystemColors.Window;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            defaultCellStyle.ForeColor = SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            dtgvMeta.DefaultCellStyle = defaultCellStyle;
            dtgvMeta.Dock = DockStyle.Fill;
            dtgvMeta.Location = new Point(15, 15);
            dtgvMeta.MultiSelect = false;
            dtgvMeta.Name = "dtgvMeta";
            rowHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeadersStyle.BackColor = SystemColors.Control;
            rowHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            rowHeadersStyle.ForeColor = SystemColors.WindowText;
            rowHeadersStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeadersStyle.WrapMode = DataGridViewTriState.True;
            dtgvMeta.RowHeadersDefaultCellStyle = rowHeadersStyle;
            dtgvMeta.RowHeadersWidth = 25;
            dtgvMeta.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dtgvMeta.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dtgvMeta.Size = new Size(497, 285);
            dtgvMeta.TabIndex = 2;
            dtgvMeta.SelectionChanged += dtgvMeta_SelectionChanged;

            // ColumnName
            ColumnName.Frozen = true;
            ColumnName.HeaderText = "Name";
            ColumnName.Name = "ColumnName";
            ColumnName.Width = 150;

            // ColumnValue
            ColumnValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            ColumnValue.HeaderText = "Value";
            ColumnValue.Name = "ColumnValue";

            // FormMetadataManager
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(527, 384);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FormMetadataManager";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Metadata Manager";
            Load += FormMetadataManager_Load;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            ((ISupportInitialize)dtgvMeta).EndInit();
            ResumeLayout(false);
        }

        #endregion
        #region Events

        /// <summary>
        /// Load returns at once; the rows arrive later from the worker thread while label1 covers
        /// the grid.
        /// </summary>
        private void FormMetadataManager_Load(object sender, EventArgs e)
        {
            if (!_isFolder)
                new Thread(GetObjectHeaders).Start();
            else
                new Thread(GetFolderHeaders).Start();
        }

        /// <summary>
        /// The save methods turn Save off themselves through Invoke and turn it back on in their
        /// finally blocks.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!_isFolder)
                new Thread(SaveObjectHeaders).Start();
            else
                new Thread(SaveFolderHeaders).Start();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void dtgvMeta_SelectionChanged(object sender, EventArgs e)
        {
            btnDelete.Enabled = false;
            // The last grid row is the empty new-row placeholder, and every loaded row has a
            // locked name cell, so only rows the user typed in can be deleted. With three loaded
            // rows Rows.Count is 4, and selecting index 3 keeps Delete off.
            if (dtgvMeta.SelectedRows.Count > 0 && dtgvMeta.SelectedRows[0].Index != dtgvMeta.Rows.Count - 1)
                btnDelete.Enabled = !dtgvMeta.SelectedRows[0].Cells[0].ReadOnly;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors here, such as no row being selected, are swallowed and the grid is left
                // unchanged.
                dtgvMeta.Rows.Remove(dtgvMeta.SelectedRows[0]);
            }
            catch { }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Fills the grid for a single object with one row per header from the metadata response,
        /// then adds the constructor's storage class as the last row.
        /// </summary>
        private void GetObjectHeaders()
        {
            try
            {
                var request = new GetObjectMetadataRequest().WithBucketName(_bucket).WithKey(_key);
                var response = _client.GetObjectMetadata(request);
                DataGridViewRow row;

                foreach (string key in response.Headers.Keys)
                {
                    row = new DataGridViewRow();
                    // Passing the grid as the template makes the cells match its two columns;
                    // values are given in Name, Value order.
                    row.CreateCells(dtgvMeta, key, response.Headers[key]);
                    // Only Content-Type and Accept-Ranges keep an editable value. Every other
                    // header row is fully read-only, and so it is skipped when saving, except the
                    // custom metadata (x-amz-meta-).
                    if (key != "Content-Type" && key != "Accept-Ranges")
                        row.ReadOnly = true;
                    else
                        row.Cells[0].ReadOnly = true;

                    // Invoke blocks the worker until the row is in the grid, so rows keep the
                    // order of Headers.Keys.
                    dtgvMeta.Invoke(new AddRowDelegate(AddRow), row);
                }

                row = new DataGridViewRow();
                // Only the value of this row can be edited, and SaveObjectHeaders acts on it only
                // when it reads REDUCED_REDUNDANCY.
                row.CreateCells(dtgvMeta, "x-amz-storage-class", _storagClass);
                row.Cells[0].ReadOnly = true;
                dtgvMeta.Invoke(new AddRowDelegate(AddRow), row);

                label1.Invoke(new SetLoadLblVisibleDelegate(SetLoadLblVisible), false);
            }
            catch (Exception)
            {
                // Invoke throws once the form is closed. A load that failed leaves Save off, as
                // saving the rows not loaded would drop the object's headers.
                try
                {
                    lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveObjectHeaders_Failed);
                    btnSave.Invoke(new ChangeBtnSaveEnabledDelegate(ChangeBtnSaveEnabled), false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Makes no request for a folder. It offers a storage class row set to STANDARD and an
        /// empty Content-Type row, both with locked names and editable values, which
        /// SaveFolderHeaders then applies to every object under the folder.
        /// </summary>
        private void GetFolderHeaders()
        {
            var row = new DataGridViewRow();
            row.CreateCells(dtgvMeta, "x-amz-storage-class", "STANDARD");
            row.Cells[0].ReadOnly = true;
            dtgvMeta.Invoke(new AddRowDelegate(AddRow), row);

            row = new DataGridViewRow();
            row.CreateCells(dtgvMeta, "Content-Type", "");
            row.Cells[0].ReadOnly = true;
            dtgvMeta.Invoke(new AddRowDelegate(AddRow), row);

            label1.Invoke(new SetLoadLblVisibleDelegate(SetLoadLblVisible), false);
        }

        private void SaveObjectHeaders()
        {
            try
            {
                // Save stays disabled while the copy runs, and it is re-enabled when the save ends.
                btnSave.Invoke(new ChangeBtnSaveEnabledDelegate(ChangeBtnSaveEnabled), false);
                label1.Invoke(new SetLoadLblVisibleDelegate(SetLoadLblVisible), true);

                // Source and destination are the same bucket and key, so the copy rewrites the
                // object in place.
                var request = new CopyObjectRequest().WithSourceBucket(_bucket).WithSourceKey(_key).WithDestinationBucket(_bucket).WithDestinationKey(_key);
                var headers = new NameValueCollection();

                // The grid is read on the UI thread, where the user edits it.
                dtgvMeta.Invoke(new MethodInvoker(delegate
                {
                    foreach (DataGridViewRow row in dtgvMeta.Rows)
                    {
                        // Convert.ToString turns an empty cell's null into an empty string, so the
                        // name checks below do not throw, and such rows fail the length test.
                        string name = Convert.ToString(row.Cells[0].Value), value = Convert.ToString(row.Cells[1].Value);
                        // Fully read-only rows, rows without a name and the placeholder row are
                        // skipped. The storage-class row locks only its name cell, so it is still
                        // included, and so is the stored custom metadata, which REPLACE would drop;
                        // a row the user adds below it with the same name gives its new value.
                        if ((!row.ReadOnly || name.StartsWith("x-amz-meta-")) && name.Length > 0 && row.Index != dtgvMeta.Rows.Count - 1)
                        {
                            // The indexer overwrites, so when two included rows share a name, the
                            // lower row's value is the one sent.
                            headers[name] = value;
                            switch (name)
                            {
                                case "x-amz-storage-class":
                                    // Any other value, STANDARD included, leaves StorageClass as
                                    // the request was built.
                                    if (value == "REDUCED_REDUNDANCY")
                                        request.StorageClass = S3StorageClass.ReducedRedundancy;
                                    break;
                                case "Content-Type":
                                    // Content-Type goes both on the request property and into the
                                    // header collection.
                                    request.ContentType = value;
                                    break;
                            }
                        }
                    }
                }));

                lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveFolderHeaders_Applying_headers_for_ + _key);
                // With REPLACE, the header set built above becomes the object's whole metadata.
                request.Directive = S3MetadataDirective.REPLACE;
                request.AddHeaders(headers);
                // Blocks the worker until the copy returns; an exception here skips the completion
                // text and shows the failure text instead.
                _client.CopyObject(request);
                lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveFolderHeaders_Complete);
            }
            catch (Exception)
            {
                try
                {
                    lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveObjectHeaders_Failed);
                }
                catch { }
            }
            finally
            {
                // Runs after success and failure alike; the inner try covers a form closed
                // mid-save, where Invoke throws.
                try
                {
                    label1.Invoke(new SetLoadLblVisibleDelegate(SetLoadLblVisible), false);
                    btnSave.Invoke(new ChangeBtnSaveEnabledDelegate(ChangeBtnSaveEnabled), true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Applies the folder grid's rows to every object under the folder key, with one copy per
        /// object.
        /// </summary>
        private void SaveFolderHeaders()
        {
            try
            {
                btnSave.Invoke(new ChangeBtnSaveEnabledDelegate(ChangeBtnSaveEnabled), false);
                label1.Invoke(new SetLoadLblVisibleDelegate(SetLoadLblVisible), true);

                // Always set on each copy, so any storage class value other than
                // REDUCED_REDUNDANCY moves the objects to Standard.
                var storageClass = S3StorageClass.Standard;
                // Stays empty unless the Content-Type row has text, and whether it is empty
                // decides the directive below.
                string contentType = "";
                var headers = new NameValueCollection();
                dtgvMeta.Invoke(new MethodInvoker(delegate
                {
                    foreach (DataGridViewRow row in dtgvMeta.Rows)
                    {
                        string name = Convert.ToString(row.Cells[0].Value), value = Convert.ToString(row.Cells[1].Value);
                        // Unlike the object save, this keeps only rows that are not fully
                        // read-only, which in the folder grid is every named row above the
                        // placeholder.
                        if (!row.ReadOnly && name.Length > 0 && row.Index != dtgvMeta.Rows.Count - 1)
                        {
                            // Add appends, so a repeated name gives that key a comma-joined value
                            // in the NameValueCollection.
                            headers.Add(name, value);
                            switch (name)
                            {
                                case "x-amz-storage-class":
                                    if (value == "REDUCED_REDUNDANCY")
                                        storageClass = S3StorageClass.ReducedRedundancy;
                                    break;
                                case "Content-Type":
                                    contentType = value;
                                    break;
                            }
                        }
                    }
                }));
                {
                    // The prefix match covers every object whose key starts with the folder key
                    // and its '/', including objects in nested subfolders; a bucket's empty key
                    // covers the whole bucket.
                    var request = new ListObjectsRequest().WithBucketName(_bucket).WithPrefix(_key.Length == 0 ? _key : _key + '/');
                    ListObjectsResponse response;
                    do
                    {
                        // Each page of the listing is copied in full before the next page is
                        // requested.
                        response = _client.ListObjects(request);
                        foreach (var obj in response.S3Objects)
                        {
                            lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveFolderHeaders_Applying_headers_for_ + obj.Key);
                            // Uses the listed object's own bucket and key for both source and
                            // destination.
                            var copyRequest = new CopyObjectRequest().WithSourceBucket(obj.BucketName).WithDestinationBucket(obj.BucketName).WithSourceKey(obj.Key).WithDestinationKey(obj.Key);
                            copyRequest.StorageClass = storageClass;
                            // Copied for each object, so the custom metadata merged in for one
                            // object does not carry into the next.
                            var sent = new NameValueCollection(headers);
                            // The directive switches to REPLACE only when a content type was
                            // entered; the object's own custom metadata is then sent again, unless
                            // a row gives it. With an empty content type, the copy keeps each
                            // object's existing metadata and changes only the storage class.
                            if (!string.IsNullOrEmpty(contentType))
                            {
                                copyRequest.ContentType = contentType;
                                copyRequest.Directive = S3MetadataDirective.REPLACE;
                                // An extra metadata request per object, made only on the REPLACE
                                // path.
                                var own = _client.GetObjectMetadata(new GetObjectMetadataRequest().WithBucketName(obj.BucketName).WithKey(obj.Key)).Headers;
                                foreach (string name in own.Keys)
                                    if (name.StartsWith("x-amz-meta-") && sent[name] == null)
                                        sent.Add(name, own[name]);
                            }
                            copyRequest.AddHeaders(sent);
                            _client.CopyObject(copyRequest);
                        }
                        // A truncated page sets Marker to NextMarker for the next call, and a
                        // complete page sets request to null, which ends the loop.
                        if (response.IsTruncated)
                            request.Marker = response.NextMarker;
                        else
                            request = null;
                    }
                    while (request != null);

                    lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveFolderHeaders_Complete);
                }
            }
            catch (Exception)
            {
                try
                {
                    // A failure stops the loop at the current object, so objects already copied
                    // keep the new headers and the rest stay as they were.
                    lblApply.Invoke(new UpdateLblTextDelagate(UpdateLblText), AmazonLabels.FormMetadataManager_SaveFolderHeaders_Failed_to_set_headers_for_all_or_some_files__);
                }
                catch { }
            }
            finally
            {
                try
                {
                    label1.Invoke(new SetLoadLblVisibleDelegate(SetLoadLblVisible), false);
                    btnSave.Invoke(new ChangeBtnSaveEnabledDelegate(ChangeBtnSaveEnabled), true);
                }
                catch { }
            }
        }

        /// <summary>
        /// The four helpers are only called through Invoke with their delegates, so each sets a
        /// control property on the UI thread.
        /// </summary>
        private void SetLoadLblVisible(bool visible)
        {
            label1.Visible = visible;
        }

        private void AddRow(DataGridViewRow row)
        {
            // Adding a row puts it before the new-row placeholder, so the placeholder stays last,
            // which the index checks above rely on.
            dtgvMeta.Rows.Add(row);
        }

        private void UpdateLblText(string txt)
        {
            lblApply.Text = txt;
        }

        private void ChangeBtnSaveEnabled(bool enabled)
        {
            btnSave.Enabled = enabled;
        }

        #endregion
    }
}
