/*
 * Runs the editor window. A short startup timer opens the first file prompt. The loaded document
 * is shown in imageView. The two selection tools and every menu command share one SelectionArea
 * bound to that view. Which menus are visible or enabled depends on whether a document is open and
 * whether the selection area reports a selection; UpdateMenuStrip recomputes this after opening,
 * closing, clearing or a tool's SelectionFinished event. The caption follows the document's file
 * name and dirty flag. Opening another file and closing the window both pass through
 * PromptToCloseDocument, so unsaved changes can be saved or the action cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace HeightMapTweak
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Owns the startup timer, so disposing this container in Dispose also disposes the timer.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The open document, or null when none is loaded; null hides the Selection, View and Tools
		/// menus.
		/// </summary>
		private Document _document;
		/// <summary>
		/// Title captured right after InitializeComponent; SetCaption always builds the caption
		/// from it, so the file name is never appended twice.
		/// </summary>
		private string _origCaption;
		
		private System.Windows.Forms.Timer startupTimer;
		private System.Windows.Forms.MenuStrip menuStripMain;
		private System.Windows.Forms.ToolStripMenuItem menuItemFile;
		private System.Windows.Forms.ToolStripMenuItem menuItemFileOpen;
		private System.Windows.Forms.ToolStripMenuItem menuItemFileSave;
		private System.Windows.Forms.ToolStripMenuItem menuItemFileSaveAs;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem menuItemFileExit;
		private System.Windows.Forms.OpenFileDialog dlgOpen;
		private System.Windows.Forms.SaveFileDialog dlgSave;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton toolStripButtonLasso;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.Windows.Forms.ToolStripButton toolStripButtonSelect;
		private System.Windows.Forms.ToolStripMenuItem menuItemSelection;
		private System.Windows.Forms.ToolStripMenuItem menuItemSelectionFeather;
		private System.Windows.Forms.ToolStripMenuItem menuItemSelectionGrow;
		private System.Windows.Forms.ToolStripMenuItem menuItemSelectionShrink;
		private System.Windows.Forms.ToolStripMenuItem menuItemView;
		private System.Windows.Forms.ToolStripMenuItem menuItemViewSlope;
		private System.Windows.Forms.ToolStripMenuItem menuItemMapSettings;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem menuItemTools;
		private System.Windows.Forms.ToolStripMenuItem menuItemToolsTurb;
		private System.Windows.Forms.ToolStripMenuItem menuItemToolsBlur;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem menuItemSelectionClear;
		private System.Windows.Forms.ToolStripMenuItem menuItemToolsNoise;
		private System.Windows.Forms.ToolStripMenuItem menuItemToolsStretch;
		private ImageViewControl imageView;
		
		// tools and options
		private SelectionArea _selectionArea;
		private SelectTool _toolSelect;
		private LassoTool _toolLasso;
		/// <summary>
		/// Every tool button, so SelectTool can uncheck all of them before checking the chosen one.
		/// </summary>
		private ToolStripButton[] toolButtons;
		/// <summary>
		/// Null until a tool button is first clicked; no tool is connected to the view before that.
		/// </summary>
		private ITool _selectedTool;
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.startupTimer = new System.Windows.Forms.Timer(this.components);
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemFileOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemFileSave = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemMapSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemSelection = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemSelectionFeather = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemSelectionGrow = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemSelectionShrink = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemSelectionClear = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemView = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemViewSlope = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemTools = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemToolsTurb = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemToolsBlur = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemToolsNoise = new System.Windows.Forms.ToolStripMenuItem();
			this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
			this.dlgSave = new System.Windows.Forms.SaveFileDialog();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonLasso = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSelect = new System.Windows.Forms.ToolStripButton();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.menuItemToolsStretch = new System.Windows.Forms.ToolStripMenuItem();
			this.imageView = new ImageViewControl();
			this.menuStripMain.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// startupTimer
			// 
			this.startupTimer.Enabled = true;
			this.startupTimer.Interval = 10;
			this.startupTimer.Tick += new System.EventHandler(this.startupTimer_Tick);
			// 
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFile,
            this.menuItemSelection,
            this.menuItemView,
            this.menuItemTools});
			this.menuStripMain.Location = new System.Drawing.Point(0, 0);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.Size = new System.Drawing.Size(583, 24);
			this.menuStripMain.TabIndex = 0;
			this.menuStripMain.Text = "menuStrip1";
			// 
			// menuItemFile
			// 
			this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFileOpen,
            this.menuItemFileSave,
            this.menuItemFileSaveAs,
            this.toolStripMenuItem1,
            this.menuItemMapSettings,
            this.toolStripMenuItem2,
            this.menuItemFileExit});
			this.menuItemFile.Name = "menuItemFile";
			this.menuItemFile.Size = new System.Drawing.Size(35, 20);
			this.menuItemFile.Text = "&File";
			// 
			// menuItemFileOpen
			// 
			this.menuItemFileOpen.Name = "menuItemFileOpen";
			this.menuItemFileOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.menuItemFileOpen.Size = new System.Drawing.Size(163, 22);
			this.menuItemFileOpen.Text = "&Open...";
			this.menuItemFileOpen.Click += new System.EventHandler(this.menuItemFileOpen_Click);
			// 
			// menuItemFileSave
			// 
			this.menuItemFileSave.Name = "menuItemFileSave";
			this.menuItemFileSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.menuItemFileSave.Size = new System.Drawing.Size(163, 22);
			this.menuItemFileSave.Text = "&Save";
			this.menuItemFileSave.Click += new System.EventHandler(this.menuItemFileSave_Click);
			// 
			// menuItemFileSaveAs
			// 
			this.menuItemFileSaveAs.Name = "menuItemFileSaveAs";
			this.menuItemFileSaveAs.Size = new System.Drawing.Size(163, 22);
			this.menuItemFileSaveAs.Text = "Save &As...";
			this.menuItemFileSaveAs.Click += new System.EventHandler(this.menuItemFileSaveAs_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(160, 6);
			// 
			// menuItemMapSettings
			// 
			this.menuItemMapSettings.Name = "menuItemMapSettings";
			this.menuItemMapSettings.Size = new System.Drawing.Size(163, 22);
			this.menuItemMapSettings.Text = "Map settings...";
			this.menuItemMapSettings.ToolTipText = "Edit map settings such as elevations, slope map preferences, etc...";
			this.menuItemMapSettings.Click += new System.EventHandler(this.menuItemFileSettings_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(160, 6);
			// 
			// menuItemFileExit
			// 
			this.menuItemFileExit.Name = "menuItemFileExit";
			this.menuItemFileExit.Size = new System.Drawing.Size(163, 22);
			this.menuItemFileExit.Text = "E&xit";
			this.menuItemFileExit.Click += new System.EventHandler(this.menuItemFileExit_Click);
			// 
			// menuItemSelection
			// 
			this.menuItemSelection.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemSelectionFeather,
            this.menuItemSelectionGrow,
            this.menuItemSelectionShrink,
            this.toolStripMenuItem3,
            this.menuItemSelectionClear});
			this.menuItemSelection.Name = "menuItemSelection";
			this.menuItemSelection.Size = new System.Drawing.Size(62, 20);
			this.menuItemSelection.Text = "&Selection";
			this.menuItemSelection.ToolTipText = "Feather the selected area";
			this.menuItemSelection.Visible = false;
			// 
			// menuItemSelectionFeather
			// 
			this.menuItemSelectionFeather.Enabled = false;
			this.menuItemSelectionFeather.Name = "menuItemSelectionFeather";
			this.menuItemSelectionFeather.Size = new System.Drawing.Size(179, 22);
			this.menuItemSelectionFeather.Text = "Feather...";
			this.menuItemSelectionFeather.Click += new System.EventHandler(this.menuItemSelectionFeather_Click);
			// 
			// menuItemSelectionGrow
			// 
			this.menuItemSelectionGrow.Enabled = false;
			this.menuItemSelectionGrow.Name = "menuItemSelectionGrow";
			this.menuItemSelectionGrow.Size = new System.Drawing.Size(179, 22);
			this.menuItemSelectionGrow.Text = "Grow...";
			this.menuItemSelectionGrow.Click += new System.EventHandler(this.menuItemSelectionGrow_Click);
			// 
			// menuItemSelectionShrink
			// 
			this.menuItemSelectionShrink.Enabled = false;
			this.menuItemSelectionShrink.Name = "menuItemSelectionShrink";
			this.menuItemSelectionShrink.Size = new System.Drawing.Size(179, 22);
			this.menuItemSelectionShrink.Text = "Shrink...";
			this.menuItemSelectionShrink.Click += new System.EventHandler(this.menuItemSelectionShrink_Click);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(176, 6);
			// 
			// menuItemSelectionClear
			// 
			this.menuItemSelectionClear.Enabled = false;
			this.menuItemSelectionClear.Name = "menuItemSelectionClear";
			this.menuItemSelectionClear.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.A)));
			this.menuItemSelectionClear.Size = new System.Drawing.Size(179, 22);
			this.menuItemSelectionClear.Text = "&Clear";
			this.menuItemSelectionClear.Click += new System.EventHandler(this.menuItemSelectionClear_Click);
			// 
			// menuItemView
			// 
			this.menuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemViewSlope});
			this.menuItemView.Name = "menuItemView";
			this.menuItemView.Size = new System.Drawing.Size(41, 20);
			this.menuItemView.Text = "&View";
			this.menuItemView.Visible = false;
			// 
			// menuItemViewSlope
			// 
			this.menuItemViewSlope.Name = "menuItemViewSlope";
			this.menuItemViewSlope.Size = new System.Drawing.Size(134, 22);
			this.menuItemViewSlope.Text = "Slope map";
			this.menuItemViewSlope.ToolTipText = "View color-coded slope data.";
			this.menuItemViewSlope.Click += new System.EventHandler(this.menuItemViewSlope_Click);
			// 
			// menuItemTools
			// 
			this.menuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemToolsTurb,
            this.menuItemToolsBlur,
            this.menuItemToolsNoise,
            this.menuItemToolsStretch});
			this.menuItemTools.Name = "menuItemTools";
			this.menuItemTools.Size = new System.Drawing.Size(44, 20);
			this.menuItemTools.Text = "&Tools";
			this.menuItemTools.Visible = false;
			// 
			// menuItemToolsTurb
			// 
			this.menuItemToolsTurb.Name = "menuItemToolsTurb";
			this.menuItemToolsTurb.Size = new System.Drawing.Size(165, 22);
			this.menuItemToolsTurb.Text = "&Turbulence...";
			this.menuItemToolsTurb.ToolTipText = "Add distortations to the heightmap by random displacement";
			this.menuItemToolsTurb.Click += new System.EventHandler(this.menuItemToolsTurb_Click);
			// 
			// menuItemToolsBlur
			// 
			this.menuItemToolsBlur.Name = "menuItemToolsBlur";
			this.menuItemToolsBlur.Size = new System.Drawing.Size(165, 22);
			this.menuItemToolsBlur.Text = "&Gaussian blur...";
			this.menuItemToolsBlur.Click += new System.EventHandler(this.menuItemToolsBlur_Click);
			// 
			// menuItemToolsNoise
			// 
			this.menuItemToolsNoise.Name = "menuItemToolsNoise";
			this.menuItemToolsNoise.Size = new System.Drawing.Size(165, 22);
			this.menuItemToolsNoise.Text = "&Noise...";
			this.menuItemToolsNoise.ToolTipText = "Add noise to the height map";
			this.menuItemToolsNoise.Click += new System.EventHandler(this.menuItemToolsNoise_Click);
			// 
			// dlgOpen
			// 
			this.dlgOpen.Filter = "Height Map Files|*.bmp;*.png;*.raw";
			this.dlgOpen.Title = "Open height map file";
			// 
			// dlgSave
			// 
			this.dlgSave.DefaultExt = "raw";
			this.dlgSave.Filter = "Raw height map files (*.raw)|*.raw|Bitmap files (*.bmp)|*.bmp|PNG files (*.png)|" +
				"*.png";
			this.dlgSave.Title = "Save height map as";
			// 
			// toolStrip
			// 
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonLasso,
            this.toolStripButtonSelect});
			this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			this.toolStrip.Location = new System.Drawing.Point(0, 24);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(583, 23);
			this.toolStrip.TabIndex = 1;
			this.toolStrip.Text = "toolStrip1";
			// 
			// toolStripButtonLasso
			// 
			this.toolStripButtonLasso.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonLasso.Image = global::HeightMapTweak.Properties.Resources.lasso;
			this.toolStripButtonLasso.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonLasso.Name = "toolStripButtonLasso";
			this.toolStripButtonLasso.Size = new System.Drawing.Size(23, 20);
			this.toolStripButtonLasso.Text = "Lasso tool";
			this.toolStripButtonLasso.ToolTipText = "Lasso tool: select free-form regions";
			this.toolStripButtonLasso.Click += new System.EventHandler(this.toolStripButtonLasso_Click);
			// 
			// toolStripButtonSelect
			// 
			this.toolStripButtonSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSelect.Image = global::HeightMapTweak.Properties.Resources.select;
			this.toolStripButtonSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSelect.Name = "toolStripButtonSelect";
			this.toolStripButtonSelect.Size = new System.Drawing.Size(23, 20);
			this.toolStripButtonSelect.Text = "Select tool";
			this.toolStripButtonSelect.ToolTipText = "Select rectangular regions";
			this.toolStripButtonSelect.Click += new System.EventHandler(this.selectTool_Click);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
			this.statusStrip.Location = new System.Drawing.Point(0, 560);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(583, 22);
			this.statusStrip.TabIndex = 2;
			this.statusStrip.Text = "statusStrip1";
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(38, 17);
			this.statusLabel.Text = "Ready";
			// 
			// menuItemToolsStretch
			// 
			this.menuItemToolsStretch.Name = "menuItemToolsStretch";
			this.menuItemToolsStretch.Size = new System.Drawing.Size(165, 22);
			this.menuItemToolsStretch.Text = "&Stretch slopes...";
			this.menuItemToolsStretch.Click += new System.EventHandler(this.menuItemToolsStretch_Click);
			// 
			// imageView
			// 
			this.imageView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.imageView.ImageScale = 100;
			this.imageView.Location = new System.Drawing.Point(0, 47);
			this.imageView.Name = "imageView";
			this.imageView.Size = new System.Drawing.Size(583, 513);
			this.imageView.TabIndex = 3;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(583, 582);
			this.Controls.Add(this.imageView);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.menuStripMain);
			this.MainMenuStrip = this.menuStripMain;
			this.Name = "MainForm";
			this.Text = "Height Map Tweak";
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public MainForm()
		{
			InitializeComponent();
			_origCaption = this.Text;
			// Unhandled exceptions on the UI thread are routed to OnThreadException and shown in a
			// message box.
			Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
			
			// Created before the tools because both tools are built on this single shared
			// selection area.
			_selectionArea = new SelectionArea(imageView);
			this.toolButtons = new ToolStripButton[] { this.toolStripButtonLasso, this.toolStripButtonSelect};
			
			_toolLasso = new LassoTool(imageView, _selectionArea, this.statusLabel);
			_toolSelect = new SelectTool(imageView, _selectionArea, this.statusLabel);
			// When a tool finishes a selection, the menu is refreshed so the Selection commands
			// become enabled.
			_toolLasso.SelectionFinished += new EventHandler(OnToolFinished);
			_toolSelect.SelectionFinished += new EventHandler(OnToolFinished);
		}
		
		private void OnToolFinished(object sender, EventArgs e)
		{
			UpdateMenuStrip();
		}
		
		
		private void OnThreadException(object sender, ThreadExceptionEventArgs e)
		{
			string msg;
			// InputErrorException shows only its message; any other exception shows its full
			// ToString text, including the stack trace.
			if( e.Exception is InputErrorException )
				msg = e.Exception.Message;
			else
				msg = e.Exception.ToString();
			MessageBox.Show(msg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		// Called 10 ms after the form is shown (10 ms timer)
		private void startupTimer_Tick(object sender, System.EventArgs e)
		{
			// Stopped before opening, because the modal dialog keeps pumping messages and the
			// timer would otherwise keep firing every 10 ms and reopen the prompt.
			startupTimer.Stop();
			// Mono raises timer ticks outside the message loop's exception handler, so an error
			// here is handed to OnThreadException by hand, as a menu command's would be.
			try
			{
				CommandOpen();
			}
			catch (Exception ex)
			{
				Application.OnThreadException(ex);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			// Closing is cancelled when the user picks Cancel or declines the Save As dialog.
			e.Cancel = !PromptToCloseDocument();
		}

		private void menuItemFileOpen_Click(object sender, System.EventArgs e)
		{
			CommandOpen();
		}

		private void menuItemFileSave_Click(object sender, System.EventArgs e)
		{
			CommandSave();
		}

		private void menuItemFileSaveAs_Click(object sender, System.EventArgs e)
		{
			CommandSaveAs();
		}

		private void menuItemFileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Returns true when the current document may be discarded: no document, no unsaved
		/// changes, the user answered No, or answered Yes and the save went through. Returns false
		/// on Cancel, or when the Save As dialog reached through CommandSave is dismissed.
		/// </summary>
		private bool PromptToCloseDocument()
		{
			if( _document == null )
				return true;

			if( _document.IsDirty )
			{
				DialogResult dlgResult = 
					MessageBox.Show(
						string.Format(
							"The height map {0} has changed.\n\nDo you want to save the changes?",
						Path.GetFileNameWithoutExtension(_document.FileName)),
						"Save changes",
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Question);

				if( dlgResult == DialogResult.Yes )
				{
					if( !CommandSave() )
						return false;
				}
				else
				{
					if( dlgResult == DialogResult.Cancel )
						return false;
				}
			}

			return true;
		}

		private void CloseDocument()
		{
			if( _document != null )
			{
				// Unhooked before disposal so the discarded document can no longer update the
				// caption.
				_document.IsDirtyChanged -= new EventHandler(document_IsDirtyChanged);
				_document.Dispose();
			}
			_document = null;
			// The view lets go of the disposed image, which it would otherwise go on painting.
			imageView.SetImage(null);
			_selectionArea.Clear();
			UpdateMenuStrip();
		}

		private void CommandOpen()
		{
			if( !PromptToCloseDocument() )
				return;
			
			if( dlgOpen.ShowDialog(this) == System.Windows.Forms.DialogResult.OK )
			{
				string ext = Path.GetExtension(dlgOpen.FileName);
				// Case-insensitive extension test. Raw files carry no dimensions, so RawFormatForm
				// supplies RawSize. If that form is cancelled, CloseDocument is never called, the
				// current document stays open and nothing below runs for it again.
				if( string.Compare(ext, Document.RawFormatExtension, true) == 0 )
				{
					RawFormatForm frm = new RawFormatForm(dlgOpen.FileName);
					if( frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK )
					{
						CloseDocument();
						_document = Document.FromRaw(dlgOpen.FileName, frm.RawSize);
						frm.Dispose();
					}
					else
					{
						frm.Dispose();
						return;
					}
				}
				else
				{
					CloseDocument();
					_document = Document.FromImage(dlgOpen.FileName);
				}

				// Runs for the document just opened. It wires up the caption, shows
				// the height image, and then offers the slope settings. Cancelling that dialog
				// leaves the document's slope settings unchanged.
				if( _document != null )
				{
					_document.IsDirtyChanged += new EventHandler(document_IsDirtyChanged);
					UpdateMenuStrip();
					SetCaption();
					imageView.Focus();
					imageView.SetImage(_document.HeightImage);
					menuItemViewSlope.Checked = false;
					
					SlopeInfoForm frmSlope = new SlopeInfoForm();
					frmSlope.Settings = _document.SlopeSettings;
					if( frmSlope.ShowDialog(this) == DialogResult.OK )
					{
						_document.SlopeSettings = frmSlope.Settings;
					}
					frmSlope.Dispose();
				}
			}
		}

		private void document_IsDirtyChanged(object sender, EventArgs e)
		{
			SetCaption();
		}

		private bool CommandSave()
		{
			// With nothing to save, the call reports success so that closing can proceed.
			if( _document == null )
				return true;

			// A document with no file name goes through Save As, so its dialog can still cancel
			// the caller.
			if( string.IsNullOrEmpty(_document.FileName) )
				return CommandSaveAs();

			DoSave( _document.FileName );
			return true;
		}

		private bool CommandSaveAs()
		{
			if( _document == null )
				return true;

			// Returning false lets PromptToCloseDocument abort the close or open.
			if( dlgSave.ShowDialog(this) != DialogResult.OK )
				return false;

			DoSave(dlgSave.FileName);
			return true;
		}

		private void DoSave(string fileName)
		{
			_document.SaveAs(fileName);
			// Refreshes the caption so it shows the saved file name and the current dirty marker.
			SetCaption();
		}

		private void SetCaption()
		{
			// For example, with the original title "Height Map Tweak" and a dirty document named
			// hills.raw, the caption becomes "Height Map Tweak - hills.raw*".
			if( _document == null )
				this.Text = _origCaption;
			else
				this.Text = string.Format("{0} - {1}{2}",
					_origCaption,
					Path.GetFileName(_document.FileName),
					_document.IsDirty ? "*" : string.Empty);
		}
		
		private void UpdateMenuStrip()
		{
			menuItemFileSave.Enabled = (_document != null);
			menuItemFileSaveAs.Enabled = (_document != null);

			menuItemSelection.Visible = (_document != null);
			menuItemView.Visible = (_document != null);
			menuItemTools.Visible = (_document != null);

			// Chained assignment: feather, grow, shrink and clear are always enabled or disabled
			// together, following HasSelection.
			menuItemSelectionFeather.Enabled = 
				menuItemSelectionGrow.Enabled = 
				menuItemSelectionShrink.Enabled = 
				menuItemSelectionClear.Enabled = 
				_selectionArea.HasSelection;
		}

		private void toolStripButtonLasso_Click(object sender, System.EventArgs e)
		{
			this.SelectTool(_toolLasso, toolStripButtonLasso);
		}

		private void selectTool_Click(object sender, System.EventArgs e)
		{
			this.SelectTool(_toolSelect, toolStripButtonSelect);
		}

		/// <summary>
		/// Moves the check mark to the given button. A null button leaves all buttons unchecked.
		/// The previous tool is disconnected before the new one connects.
		/// </summary>
		private void SelectTool(ITool tool, ToolStripButton button)
		{
			foreach( ToolStripButton btn in toolButtons )
				btn.Checked = false;

			if( button != null )
				button.Checked = true;

			if( _selectedTool != null )
				_selectedTool.Disconnect();
			_selectedTool = tool;
			_selectedTool.Connect();
		}

		private void menuItemSelectionFeather_Click(object sender, System.EventArgs e)
		{
			FeatherForm frm = new FeatherForm();
			if( frm.ShowDialog(this) == DialogResult.OK )
			{
				// Feathering uses the same ModifySelection entry point as grow and shrink; the
				// style chosen in the dialog selects the operation.
				_selectionArea.ModifySelection(frm.FeatherAmount, frm.FeatherStyle);
			}
			frm.Dispose();
		}

		private void menuItemSelectionShrink_Click(object sender, System.EventArgs e)
		{
			SelectionGrowShrink(false);
		}

		private void menuItemSelectionGrow_Click(object sender, System.EventArgs e)
		{
			SelectionGrowShrink(true);
		}

		private void SelectionGrowShrink(bool grow)
		{
			GrowShrinkForm frm = new GrowShrinkForm(grow);
			if( frm.ShowDialog(this) == DialogResult.OK )
			{
				// The grow flag picks both the dialog's mode and the Grow or Shrink style passed
				// with the amount.
				_selectionArea.ModifySelection(frm.Amount, grow ? ModifySelectionStyle.Grow : ModifySelectionStyle.Shrink);
			}
			frm.Dispose();
		}

		private void menuItemViewSlope_Click(object sender, System.EventArgs e)
		{
			// The check mark records which image is shown, so each click swaps between the height
			// image and the slope image.
			if( menuItemViewSlope.Checked )
			{
				menuItemViewSlope.Checked = false;
				imageView.SetImage(_document.HeightImage);
			}
			else
			{
				menuItemViewSlope.Checked = true;
				imageView.SetImage(_document.SlopeImage);
			}
		}
		
		private void menuItemFileSettings_Click(object sender, System.EventArgs e)
		{
			if( _document == null )
				return;

			SlopeInfoForm frm = new SlopeInfoForm();
			frm.Settings = _document.SlopeSettings;
			if( frm.ShowDialog(this) == DialogResult.OK )
			{
				_document.SlopeSettings = frm.Settings;
				// The slope image is reloaded only while the slope view is active, so the new
				// settings appear at once.
				if( menuItemViewSlope.Checked )
					imageView.SetImage(_document.SlopeImage);
			}
			frm.Dispose();
		}

		private void menuItemToolsTurb_Click(object sender, System.EventArgs e)
		{
			// The tool form gets the document and the shared selection. A result of OK only
			// triggers a repaint of the view here.
			TurbulenceForm frm = new TurbulenceForm(_document, _selectionArea);
			if( frm.ShowDialog(this) == DialogResult.OK )
				imageView.Invalidate();
			frm.Dispose();
		}

		private void menuItemToolsBlur_Click(object sender, System.EventArgs e)
		{
			GaussianBlurForm frm = new GaussianBlurForm(_document, _selectionArea);
			if( frm.ShowDialog(this) == DialogResult.OK )
				imageView.Invalidate();
			frm.Dispose();
		}

		private void menuItemSelectionClear_Click(object sender, System.EventArgs e)
		{
			// Refreshing the menu afterwards disables the four selection commands that depend on
			// HasSelection.
			_selectionArea.Clear();
			UpdateMenuStrip();
		}

		private void menuItemToolsNoise_Click(object sender, System.EventArgs e)
		{
			NoiseForm frm = new NoiseForm(_document, _selectionArea);
			if( frm.ShowDialog(this) == DialogResult.OK )
				imageView.Invalidate();
			frm.Dispose();
		}

		private void menuItemToolsStretch_Click(object sender, System.EventArgs e)
		{
			StretchSlopeForm frm = new StretchSlopeForm(_document, _selectionArea);
			if( frm.ShowDialog(this) == DialogResult.OK )
				imageView.Invalidate();
			frm.Dispose();
		}
	}
}
