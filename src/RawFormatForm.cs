/*
 * Asks for the width and height of a raw height map, which the file itself doesn't hold. Both are
 * filled in with the side of a square map when the file's length makes one. OK refuses a size that
 * isn't a whole number of pixels.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace HeightMapTweak
{
	/// <summary>
	/// The constructor reads the file's length to prefill the size, and the caller takes RawSize
	/// after ShowDialog returns OK. btnOK_Click checks the width and then the height, names the
	/// first refused field in its warning, and keeps the dialog open.
	/// </summary>
	internal class RawFormatForm : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtHeight;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public RawFormatForm(string fileName)
		{
			InitializeComponent();
			this.Text = "Raw height map size - " + Path.GetFileName(fileName);

			// Two bytes a height; a square map of that many heights has a whole side
			long samples = new FileInfo(fileName).Length / 2;
			// Rounding the root and squaring it back tests for a whole side. For example,
			// 2,097,152 bytes give 1,048,576 heights and a side of 1024. 1,000 heights give a side
			// of 32, but 1,024 isn't 1,000, so both boxes stay empty.
			long side = (long)Math.Round(Math.Sqrt(samples));
			if (side * side == samples)
			{
				txtWidth.Text = txtHeight.Text = side.ToString();
			}
		}

		/// <summary>
		/// The width and height entered, in pixels.
		/// </summary>
		public Size RawSize
		{
			get { return new Size(int.Parse(txtWidth.Text), int.Parse(txtHeight.Text)); }
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Label invalid = null;
			if (!FormAssist.ValidateTextAsInt(txtWidth, 1, 65536))
			{
				invalid = label1;
			}
			else if (!FormAssist.ValidateTextAsInt(txtHeight, 1, 65536))
			{
				invalid = label2;
			}

			if (invalid != null)
			{
				// The label's lowered text names the field, for example "width".
				MessageBox.Show("Please enter a whole number from 1 to 65536 as the " + invalid.Text.ToLower() + ".", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtWidth = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtHeight = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(35, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Width";
			// 
			// txtWidth
			// 
			this.txtWidth.Location = new System.Drawing.Point(64, 8);
			this.txtWidth.Name = "txtWidth";
			this.txtWidth.Size = new System.Drawing.Size(64, 20);
			this.txtWidth.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(38, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Height";
			// 
			// txtHeight
			// 
			this.txtHeight.Location = new System.Drawing.Point(64, 36);
			this.txtHeight.Name = "txtHeight";
			this.txtHeight.Size = new System.Drawing.Size(64, 20);
			this.txtHeight.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(144, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(144, 36);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// RawFormatForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(228, 68);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtWidth);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtHeight);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RawFormatForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
