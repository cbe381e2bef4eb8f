/*
 * Asks by how many pixels to grow or shrink the selection; the caption and label follow which of
 * the two it is. OK refuses an amount that isn't a whole number from 1 to 100.
 */
using System;
using System.Windows.Forms;

namespace HeightMapTweak
{
	/// <summary>
	/// One dialog serves both commands. The constructor's flag supplies the caption and label text,
	/// which InitializeComponent leaves unset. The caller reads Amount after ShowDialog returns OK,
	/// which btnOK_Click sets only once the text is accepted.
	/// </summary>
	internal class GrowShrinkForm : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtAmount;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public GrowShrinkForm(bool grow)
		{
			InitializeComponent();
			this.Text = grow ? "Selection > Grow" : "Selection > Shrink";
			label1.Text = grow ? "Grow by (pixels)" : "Shrink by (pixels)";
		}

		/// <summary>
		/// The number of pixels entered.
		/// </summary>
		public int Amount
		{
			// int.Parse throws on text that isn't a whole number, so read this only after OK.
			get { return int.Parse(txtAmount.Text); }
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (!FormAssist.ValidateTextAsInt(txtAmount, 1, 100))
			{
				MessageBox.Show("Please enter a whole number of pixels from 1 to 100.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtAmount = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 13);
			this.label1.TabIndex = 0;
			// 
			// txtAmount
			// 
			this.txtAmount.Location = new System.Drawing.Point(112, 8);
			this.txtAmount.Name = "txtAmount";
			this.txtAmount.Size = new System.Drawing.Size(48, 20);
			this.txtAmount.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(176, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(176, 36);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// GrowShrinkForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(260, 68);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtAmount);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GrowShrinkForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
