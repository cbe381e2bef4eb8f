/*
 * Base of the tool dialogs. A subclass puts its fields on panel1 and fills in the template methods;
 * each change of a valid field restarts the preview on a background worker, which computes the
 * result from the document's heights and shows it below the fields. OK stores the fields as the
 * next defaults and hands the previewed heights to the document. Cancel changes nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace HeightMapTweak
{
	internal abstract class ToolForm : Form
	{
		Document _document;
		SelectionArea _selectionArea;
		/// <summary>
		/// The heights of the last preview, which OK hands to the document.
		/// </summary>
		ushort[] _preview;
		Bitmap _previewImage;
		/// <summary>
		/// Set when the fields change while a preview runs; the run is cancelled and started again.
		/// </summary>
		bool _restart = false;

		protected System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private ImageViewControl previewView;
		private System.ComponentModel.BackgroundWorker worker;

		protected ToolForm(Document document, SelectionArea selectionArea)
		{
			_document = document;
			_selectionArea = selectionArea;
			_preview = new ushort[document.Raw.Length];
			_previewImage = new Bitmap(document.Size.Width, document.Size.Height, PixelFormat.Format32bppPArgb);
			InitializeComponent();
			previewView.SetImage(_previewImage);
		}

		/// <summary>
		/// Fills the fields from the stored defaults.
		/// </summary>
		protected abstract void LoadSettings();

		/// <summary>
		/// Tells whether every field holds a valid value.
		/// </summary>
		protected abstract bool TestValid();

		/// <summary>
		/// Copies the parsed fields for the preview about to run.
		/// </summary>
		protected abstract void CachePreviewSettings();

		/// <summary>
		/// Computes the result of the tool from source into preview, on the worker's thread.
		/// </summary>
		protected abstract void ApplyPreview(ushort[] source, ushort[] preview, Size documentSize, SelectionArea selectionArea, BackgroundWorker worker);

		/// <summary>
		/// Keeps the previewed settings as the defaults for the next time.
		/// </summary>
		protected abstract void Store();

		/// <summary>
		/// The bounding rectangle of the selection, or the whole document without one.
		/// </summary>
		protected Rectangle SelectionBounds
		{
			get { return _selectionArea.HasSelection ? _selectionArea.Bounds : new Rectangle(Point.Empty, _document.Size); }
		}

		/// <summary>
		/// Blends each preview height with its source height by the selection's weight.
		/// </summary>
		protected static void ApplyMask(ushort[] source, ushort[] preview, byte[] selection)
		{
			for (int i = 0; i < preview.Length; ++i)
			{
				preview[i] = (ushort)(source[i] + (preview[i] - source[i]) * selection[i] / 255);
			}
		}

		/// <summary>
		/// Called when a field changes: starts the preview again, or disables OK when a field is
		/// invalid.
		/// </summary>
		protected void DataChanged()
		{
			btnOK.Enabled = false;
			_restart = false;
			if (!TestValid())
			{
				worker.CancelAsync();
				return;
			}

			CachePreviewSettings();
			if (worker.IsBusy)
			{
				_restart = true;
				worker.CancelAsync();
			}
			else
			{
				worker.RunWorkerAsync();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LoadSettings();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			_restart = false;
			worker.CancelAsync();
			base.OnFormClosing(e);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			ApplyPreview(_document.Raw, _preview, _document.Size, _selectionArea, worker);
			e.Cancel = worker.CancellationPending;
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (_restart)
			{
				_restart = false;
				worker.RunWorkerAsync();
				return;
			}
			if (e.Cancelled)
			{
				return;
			}

			Size size = _document.Size;
			Document.CopyRawIntoImage(_preview, size.Width, new Rectangle(Point.Empty, size), _previewImage, Point.Empty);
			previewView.Invalidate();
			btnOK.Enabled = TestValid();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Store();
			_document.RawChanged(_preview);
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.previewView = new ImageViewControl();
			this.worker = new System.ComponentModel.BackgroundWorker();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnOK);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(660, 60);
			this.panel1.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(496, 20);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 30;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(577, 20);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 31;
			this.btnCancel.Text = "Cancel";
			// 
			// previewView
			// 
			this.previewView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.previewView.ImageScale = 100;
			this.previewView.Location = new System.Drawing.Point(0, 60);
			this.previewView.Name = "previewView";
			this.previewView.Size = new System.Drawing.Size(660, 539);
			this.previewView.TabIndex = 1;
			// 
			// worker
			// 
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
			this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
			// 
			// ToolForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(660, 599);
			this.Controls.Add(this.previewView);
			this.Controls.Add(this.panel1);
			this.MinimizeBox = false;
			this.Name = "ToolForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
