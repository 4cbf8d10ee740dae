/*
 * Shows and edits the metadata entries of one remote folder or file. On the form's Load event a
 * worker thread fetches the folder, or pages through the parent folder to find the file, then
 * reads its metadata and hands both to the UI thread through Invoke, where SetFolder or SetFile
 * builds one row per entry. Each row is a link label plus a hidden text box and Delete, Save and
 * Cancel buttons, all kept in dictionaries keyed by the entry's Type. _indexer holds the Types in
 * the same order as _metadatInfos, so a Type's list position is its array index. Expanding a row
 * sets _active, which Save, Cancel, Delete and TextChange act on; add, delete and delete-all send
 * the change to the service, replace the array and call Reset to rebuild every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GartaZo;
using BaseLib;
using GenieLog;
using System.Threading;

namespace Brasavex
{
    public class FormMetaDataManager : Form
    {

        #region Designer Member Variables

        private IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private ToolStripLabel toolStripLabel1;
        private Panel panelMain;
        private Label lblFound;
        private Label lblLoading;
        private ToolStripButton btnDeleteAll;

        #endregion

        #region Private Member Variables

        private Folder _folder;
        private GartaZo.File _file;
        /// <summary>
        /// The entries as last accepted by the service, in the same order as _indexer. Cancel and
        /// TextChange compare the text boxes against this array.
        /// </summary>
        private MetadataInfo[] _metadatInfos;
        private FileInformation _fileInf;
        private Session _account;

        /// <summary>
        /// Layout cursor for ViewMetadata. x is the left edge of every row, and y is the vertical
        /// position, which grows by 30 per row and is set back to 25 by Reset.
        /// </summary>
        private int x = 20;
        private int y = 25;
        /// <summary>
        /// Stays true unless SetFile runs, and chooses whether the toolbar and row buttons call
        /// _folder or _file.
        /// </summary>
        private bool _isFolder = true;
        /// <summary>
        /// Entry Types in display order; position i here matches _metadatInfos[i] and the i-th row
        /// on screen.
        /// </summary>
        private List<string> _indexer = new List<string>();
        /// <summary>
        /// Each dictionary holds one row control per Type. A repeated Type makes Dictionary.Add
        /// throw while the rows are built.
        /// </summary>
        private Dictionary<string, LinkLabel> _linkLabels = new Dictionary<string, LinkLabel>();
        private Dictionary<string, TextBox> _txtBoxes = new Dictionary<string, TextBox>();
        private Dictionary<string, Button> _btnsSave = new Dictionary<string, Button>();
        private Dictionary<string, Button> _btnsCancel = new Dictionary<string, Button>();
        private Dictionary<string, Button> _btnsDelete = new Dictionary<string, Button>();

        #endregion

        #region Const

        /// <summary>
        /// Paging arguments passed on every GetFolder call. LoadMetadata's file search counts up
        /// from PAGE_NUMBER.
        /// </summary>
        private static readonly int PAGE_NUMBER = 1;
        private static readonly int PAGE_SIZE = 500;
        private static readonly FolderSortCode FOLDER_SORT_CODE = default(FolderSortCode);
        private static readonly bool SHOULD_SORT_DESCENDING = false;

        #endregion

        #region Events

        private void btnDeleteAll_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = MessageBox.Show(BrasavexLabels.FormMetaDataManager_btnDeleteAll_Click_Are_you_sure_you_want_to_delete_all_metadata__
                                                   , BrasavexLabels.FormMetaDataManager_btnDeleteAll_Click_Are_you_sure__
                                                   , MessageBoxButtons.YesNo);

            if (dlgResult == DialogResult.Yes)
            {
                // The service call comes first, and only after it returns are the local array
                // emptied and the rows rebuilt with none.
                if (_isFolder)
                    _folder.DeleteAllMetadata();
                else
                    _file.DeleteAllMetadata();
                _metadatInfos = new List<MetadataInfo>().ToArray();
                Reset();
            }
        }

        #endregion

        public FormMetaDataManager(FileInformation fileInf, Session account)
        {
            InitializeComponent();
            _fileInf = fileInf;
            _account = account;
        }

        #region Methods

        #region Main Methods

        /// <summary>
        /// Called on the UI thread through Invoke once loading finishes. The folder name is
        /// appended to the label's designer text, and enabling the toolbar allows the add and
        /// delete-all actions that were off while loading.
        /// </summary>
        public void SetFolder(Folder folder, MetadataInfo[] metadataInfos)
        {
            _folder = folder;
            _metadatInfos = metadataInfos;
            lblFound.Text = lblFound.Text + _folder.Name;
            ViewMetadata(_metadatInfos);
            lblLoading.Visible = false;
            toolStrip1.Enabled = true;
        }

        public void SetFile(GartaZo.File file, MetadataInfo[] metadataInfos)
        {
            _file = file;
            _metadatInfos = metadataInfos;
            lblFound.Text = lblFound.Text + _file.Name;
            // Switches every later service call to the file instead of the folder.
            _isFolder = false;
            ViewMetadata(_metadatInfos);
            lblLoading.Visible = false;
            toolStrip1.Enabled = true;
        }

        /// <summary>
        /// Adds one collapsed row per entry at the current y. The assignment inside Location moves
        /// y down by 10 before the label is placed, and the loop end adds 20 more. Starting from
        /// 25, the first label sits at 35 with its text box at 65 and its buttons at 169, and the
        /// second label sits at 65.
        /// </summary>
        private void ViewMetadata(MetadataInfo[] metadataInfos)
        {
            foreach (MetadataInfo metadataInfo in metadataInfos)
            {
                LinkLabel linkLabel = new LinkLabel
                {
                    Text = metadataInfo.Type,
                    Location = new Point(x, y = y + 10)
                };
                linkLabel.Click += MetadataInfoManager;
                linkLabel.ImageList = new ImageList();
                linkLabel.ImageList.Images.Add("Img", BrasavexLabels.rightArrow);
                linkLabel.ImageList.ImageSize = new System.Drawing.Size(20, 10);
                linkLabel.ImageKey = "Img";
                linkLabel.ImageAlign = ContentAlignment.TopLeft;
                linkLabel.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
                panelMain.Controls.Add(linkLabel);

                TextBox txtBox = new TextBox
                {
                    Multiline = true,
                    Width = 400,
                    Height = 100,
                    ScrollBars = ScrollBars.Vertical,
                    Location = new Point(x, y + 30),
                    Visible = false,
                    Text = metadataInfo.Value
                };
                // The handler is attached after Text is set in the initializer, so building a row
                // does not fire TextChange while _active is still empty.
                txtBox.TextChanged += TextChange;
                _txtBoxes.Add(metadataInfo.Type, txtBox);
                panelMain.Controls.Add(txtBox);

                Button btnDelete = new Button
                {
                    Text = BrasavexLabels.FormMetaDataManager_ViewMetadata_Delete,
                    Location = new Point(x, y + 134),
                    Size = new Size(50, 25),
                    Visible = false
                };
                btnDelete.Click += Delete;

                _btnsDelete.Add(metadataInfo.Type, btnDelete);
                panelMain.Controls.Add(btnDelete);

                Button btnSave = new Button
                {
                    Text = BrasavexLabels.FormMetaDataManager_ViewMetadata_Save,
                    Location = new Point(320, y + 134),
                    Size = new Size(50, 25),
                    Visible = false,
                    Enabled = false
                };
                btnSave.Click += Save;
                _btnsSave.Add(metadataInfo.Type, btnSave);
                panelMain.Controls.Add(btnSave);

                Button btnCancel = new Button
                {
                    Text = BrasavexLabels.FormMetaDataManager_ViewMetadata_Cancel,
                    Location = new Point(370, y + 134),
                    Size = new Size(50, 25),
                    Enabled = false,
                    Visible = false
                };
                btnCancel.Click += Cancel;
                _btnsCancel.Add(metadataInfo.Type, btnCancel);
                panelMain.Controls.Add(btnCancel);

                _indexer.Add(metadataInfo.Type);
                _linkLabels.Add(metadataInfo.Type, linkLabel);
                y = y + 20;
            }
            // Delete All is available only when there is at least one entry; this is the array
            // that every caller passes in.
            if (_metadatInfos.Length == 0)
                btnDeleteAll.Enabled = false;
            else
                btnDeleteAll.Enabled = true;
        }

        #region ToolBar Events

        /// <summary>
        /// Opens the add dialog with the current Types. If the user confirms, the new entry is
        /// appended to a copy of the array, the whole array is sent to the service, and the rows
        /// are rebuilt. An exception from SetMetadata leaves the stored array unchanged.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            FormNewMetadata formNewMetadata = new FormNewMetadata(_indexer);
            formNewMetadata.ShowDialog();

            if (formNewMetadata.Ok)
            {
                MetadataInfo metadataInfo = new MetadataInfo(formNewMetadata.txtType.Text, formNewMetadata.txtValue.Text);

                List<MetadataInfo> metadataInfos = new List<MetadataInfo>();
                metadataInfos.AddRange(_metadatInfos);
                metadataInfos.Add(metadataInfo);

                if (_isFolder)
                    _folder.SetMetadata(metadataInfos.ToArray());
                else
                    _file.SetMetadata(metadataInfos.ToArray());

                _metadatInfos = metadataInfos.ToArray();
                Reset();
            }
            formNewMetadata.Dispose();
        }

        #endregion

        #region controls Events

        /// <summary>
        /// Type of the expanded row, or empty when none is expanded. At most one row is open at a
        /// time.
        /// </summary>
        private string _active = "";
        /// <summary>
        /// Toggles a row. Any open row is collapsed first, then the clicked row opens unless it was
        /// the one just closed. With A open, clicking B closes A and opens B, while clicking A
        /// again leaves nothing open.
        /// </summary>
        private void MetadataInfoManager(object sender, EventArgs e)
        {
            string sendertext = (sender as LinkLabel).Text;
            sendertext = sendertext.TrimStart();

            if (!string.IsNullOrEmpty(_active))
                Hide(_active);

            if (sendertext != _active)
                Show(sendertext);
            else
                _active = "";
        }

        /// <summary>
        /// Opening a row pushes every label after it down 150 pixels to make room for the text box
        /// and buttons. The label's arrow changes to point down.
        /// </summary>
        private void Show(string t)
        {
            _active = t;
            int start = _indexer.IndexOf(t) + 1;

            _linkLabels[t].Image = BrasavexLabels.downArrow;
            for (int i = start; i < _indexer.Count; i++)
                _linkLabels[_indexer[i]].Location = new Point(_linkLabels[_indexer[i]].Location.X, _linkLabels[_indexer[i]].Location.Y + 150);
            _txtBoxes[t].Visible = true;
            _btnsCancel[t].Visible = true;
            _btnsSave[t].Visible = true;
            _btnsDelete[t].Visible = true;
        }

        /// <summary>
        /// Reverses Show. The following labels move up 150 pixels, so every Show must be paired
        /// with exactly one Hide, or the labels drift.
        /// </summary>
        private void Hide(string t)
        {
            int start = _indexer.IndexOf(t) + 1;
            _linkLabels[t].Image = BrasavexLabels.rightArrow;
            for (int i = start; i < _indexer.Count; i++)
                _linkLabels[_indexer[i]].Location = new Point(_linkLabels[_indexer[i]].Location.X, _linkLabels[_indexer[i]].Location.Y - 150);
            _txtBoxes[t].Visible = false;
            _btnsCancel[t].Visible = false;
            _btnsSave[t].Visible = false;
            _btnsDelete[t].Visible = false;
        }

        #endregion

        #region Buttons Methods

        private void Save(object sender, EventArgs e)
        {
            try
            {
                // Overwrites, in a copy, the slot at the entry's position in _indexer, which is also
                // its position in _metadatInfos, then sends the whole copy. The copy becomes the
                // stored array, and Save and Cancel are disabled, only after the call succeeds. On
                // an exception they stay enabled so the user can retry or cancel.
                MetadataInfo[] metadataInfos = (MetadataInfo[])_metadatInfos.Clone();
                metadataInfos[_indexer.IndexOf(_active)] = new MetadataInfo(_active, _txtBoxes[_active].Text);
                if (_isFolder)
                    _folder.SetMetadata(metadataInfos);
                else
                    _file.SetMetadata(metadataInfos);
                _metadatInfos = metadataInfos;
                _btnsCancel[_active].Enabled = _btnsSave[_active].Enabled = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Cancel(object sender, EventArgs e)
        {
            // Restores the stored value. The resulting TextChanged event finds the text equal to
            // the stored value and disables Save and Cancel again.
            _txtBoxes[_active].Text = _metadatInfos[_indexer.IndexOf(_active)].Value;
        }

        private void Delete(object sender, EventArgs e)
        {
            try
            {
                DialogResult dlgResult = MessageBox.Show(BrasavexLabels.FormMetaDataManager_Delete_Are_you_sure_you_want_to_delete_ + _active + BrasavexLabels.FormMetaDataManager_Delete__metadata__
                                                        , BrasavexLabels.FormMetaDataManager_btnDeleteAll_Click_Are_you_sure__
                                                        , MessageBoxButtons.YesNo);

                if (dlgResult == DialogResult.Yes)
                {
                    List<MetadataInfo> metadataInfos = new List<MetadataInfo>();
                    metadataInfos.AddRange(_metadatInfos);
                    // The entry is removed by position, using the same index mapping as Save. The
                    // array is replaced only once the service has taken the delete, so on an
                    // exception it still matches the rows shown.
                    metadataInfos.Remove(metadataInfos[_indexer.IndexOf(_active)]);

                    if (_isFolder)
                        _folder.DeleteMetadata(new string[] { _active });
                    else
                        _file.DeleteMetadata(new string[] { _active });

                    _metadatInfos = metadataInfos.ToArray();
                    Reset();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        private void FormMetaDataManager_Load(object sender, EventArgs e)
        {
            // The service calls run off the UI thread so the form can paint its loading label. The
            // thread is a foreground thread by default, so it can keep the process alive until it
            // ends.
            new Thread(LoadMetadata).Start();
        }

        private void TextChange(object sender, EventArgs e)
        {
            // Save and Cancel are enabled only while the text differs from the stored value.
            // Typing a change and then undoing it disables them again.
            if (_txtBoxes[_active].Text == _metadatInfos[_indexer.IndexOf(_active)].Value)
                _btnsCancel[_active].Enabled = _btnsSave[_active].Enabled = false;
            else
                _btnsCancel[_active].Enabled = _btnsSave[_active].Enabled = true;
        }

        /// <summary>
        /// Returns everything before the last '/', for example "a/b/c.txt" gives "a/b". A path with
        /// no '/' makes Substring throw, and LoadMetadata's catch reports it.
        /// </summary>
        private string GetFolderName(string file)
        {
            return file.Substring(0, file.LastIndexOf('/'));
        }

        #endregion

        #region Thread Methods

        /// <summary>
        /// Delegate types that let the worker thread marshal SetFolder and SetFile onto the UI
        /// thread through Invoke.
        /// </summary>
        private delegate void ShowMetaFolderDelegate(Folder folder, MetadataInfo[] inf);
        private void ShowMetaFolder(Folder folder, MetadataInfo[] inf)
        {
            SetFolder(folder, inf);
        }

        private delegate void ShowMetaFileDelegate(GartaZo.File file, MetadataInfo[] inf);
        private void ShowMetaFile(GartaZo.File file, MetadataInfo[] inf)
        {
            SetFile(file, inf);
        }

        /// <summary>
        /// Runs on a worker thread. Results reach the controls only through Invoke. A failure, such
        /// as a service or network error or the form closed before the results came, is caught
        /// here so it cannot end the application; an open form shows its message.
        /// </summary>
        private void LoadMetadata()
        {
            try
            {
                // Only Folder and File types are handled. For any other type nothing is shown and
                // the loading label stays.
                if (_fileInf.FileType == FileInformation.enumFileType.Folder)
                {
                    Folder folder = _account.GetFolder(_fileInf.FileSource, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                    MetadataInfo[] inf = folder.GetMetadata();
                    // Invoke blocks the worker until SetFolder has built the rows on the UI
                    // thread.
                    this.Invoke(new ShowMetaFolderDelegate(ShowMetaFolder), folder, inf);
                }
                else if (_fileInf.FileType == FileInformation.enumFileType.File)
                {
                    string folderName = GetFolderName(_fileInf.FileSource);
                    // For "a/b/c.txt" the folder is "a/b" and the name is "c.txt", taken after the
                    // separating '/'.
                    string fileName = _fileInf.FileSource.Substring(folderName.Length + 1);
                    Folder folder = _account.GetFolder(folderName, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                    // The pages, 500 files each, are searched in turn until the name matches or a page
                    // holds no files. If no name matches, nothing is invoked, and the loading label
                    // and the disabled toolbar remain.
                    for (int page = PAGE_NUMBER; folder.Files.Count != 0; folder = _account.GetFolder(folderName, ++page, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING))
                        foreach (GartaZo.File file in folder.Files)
                            if (file.Name == fileName)
                            {
                                MetadataInfo[] meta = file.GetMetadata();
                                this.Invoke(new ShowMetaFileDelegate(ShowMetaFile), file, meta);
                                return;
                            }
                }
            }
            catch (Exception ex)
            {
                // This Invoke can itself fail, for instance when the form is already disposed, so
                // its exception is swallowed to keep the worker from ending with an unhandled
                // error.
                try { this.Invoke(new MethodInvoker(delegate { MessageBox.Show(ex.Message); })); }
                catch { }
            }
        }

        #endregion

        private void Reset()
        {
            // The old rows' controls and image lists are disposed, so a rebuild frees their handles. An
            // expanded row's label holds its arrow as Image and has no image list.
            foreach (string type in _indexer)
            {
                _linkLabels[type].ImageList?.Dispose();
                _linkLabels[type].Dispose();
                _txtBoxes[type].Dispose();
                _btnsCancel[type].Dispose();
                _btnsSave[type].Dispose();
                _btnsDelete[type].Dispose();
            }
            // Emptying every dictionary and _indexer lets ViewMetadata Add the same Types again
            // without duplicate-key errors.
            _linkLabels.Clear();
            _txtBoxes.Clear();
            _btnsCancel.Clear();
            _btnsSave.Clear();
            _btnsDelete.Clear();
            _indexer.Clear();
            // Clearing the panel also drops the loading label, which is already hidden. lblFound
            // is added back so the header keeps its text.
            panelMain.Controls.Clear();
            panelMain.Controls.Add(lblFound);
            y = 25;
            // The rebuilt rows all start collapsed, so no row may stay marked as open.
            _active = "";
            ViewMetadata(_metadatInfos);
        }

        #endregion

        #region Designer

        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and the panel. The toolbar starts disabled and the loading label
        /// fills the panel until SetFolder or SetFile runs. The equal minimum and maximum widths
        /// keep the form at a fixed width, with only its height free.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMetaDataManager));
            this.toolStrip1 = new ToolStrip();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripLabel1 = new ToolStripLabel();
            this.btnDeleteAll = new ToolStripButton();
            this.panelMain = new Panel();
            this.lblLoading = new Label();
            this.lblFound = new Label();
            this.toolStrip1.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.Enabled = false;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripButton1, this.toolStripLabel1, this.btnDeleteAll });
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 0, 20, 0);
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(446, 36);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = (Image)resources.GetObject("toolStripButton1.Image");
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(118, 33);
            this.toolStripButton1.Text = BrasavexLabels.FormMetaDataManager_InitializeComponent_Add_new_metadata;
            this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = ToolStripItemAlignment.Right;
            this.toolStripLabel1.Font = new Font("Rockwell", 9F);
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(112, 33);
            this.toolStripLabel1.Text = BrasavexLabels.FormMetaDataManager_InitializeComponent_Metadata_Manager;
            // 
            // btnDeleteAll
            // 
            this.btnDeleteAll.Image = (Image)resources.GetObject("btnDeleteAll.Image");
            this.btnDeleteAll.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnDeleteAll.ImageTransparentColor = Color.Magenta;
            this.btnDeleteAll.Name = "btnDeleteAll";
            this.btnDeleteAll.Size = new Size(120, 33);
            this.btnDeleteAll.Text = BrasavexLabels.FormMetaDataManager_InitializeComponent_Delete_all_metadata;
            this.btnDeleteAll.TextAlign = ContentAlignment.MiddleRight;
            this.btnDeleteAll.Click += new EventHandler(this.btnDeleteAll_Click);
            // 
            // panelMain
            // 
            this.panelMain.AutoScroll = true;
            this.panelMain.Controls.Add(this.lblLoading);
            this.panelMain.Controls.Add(this.lblFound);
            this.panelMain.Dock = DockStyle.Fill;
            this.panelMain.Location = new Point(0, 36);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new Size(446, 330);
            this.panelMain.TabIndex = 1;
            // 
            // lblLoading
            // 
            this.lblLoading.Dock = DockStyle.Fill;
            this.lblLoading.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblLoading.Image = (Image)resources.GetObject("lblLoading.Image");
            this.lblLoading.Location = new Point(0, 0);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new Size(446, 330);
            this.lblLoading.TabIndex = 4;
            this.lblLoading.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblFound
            // 
            this.lblFound.AutoSize = true;
            this.lblFound.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblFound.ForeColor = Color.Maroon;
            this.lblFound.Location = new Point(12, 10);
            this.lblFound.Name = "lblFound";
            this.lblFound.Size = new Size(113, 15);
            this.lblFound.TabIndex = 3;
            this.lblFound.Text = "metadata found for ";
            // 
            // FormMetaDataManager
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new Size(446, 366);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.toolStrip1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximumSize = new Size(454, 9999999);
            this.MinimumSize = new Size(454, 38);
            this.Name = "FormMetaDataManager";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Metadata Manager";
            this.Load += new EventHandler(this.FormMetaDataManager_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
