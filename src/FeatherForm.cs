/*
 * Asks for the radius in pixels by which to feather the selection's edge, and whether the soft
 * edge falls inside the selection, outside it, or half and half. OK refuses a radius that isn't a
 * number from 1 to 100.
 */
using System;
using System.Windows.Forms;

namespace HeightMapTweak
{
	/// <summary>
	/// A modal dialog: the caller reads FeatherAmount and FeatherStyle once ShowDialog returns OK.
	/// btnOK_Click sets DialogResult only after the text passes validation, so a refused radius
	/// leaves the dialog open. Cancel closes it through its DialogResult and the Escape key.
	/// </summary>
	internal class FeatherForm : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtAmount;
		private System.Windows.Forms.RadioButton rbInside;
		private System.Windows.Forms.RadioButton rbOutside;
		private System.Windows.Forms.RadioButton rbHalfAndHalf;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public FeatherForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The radius entered, in pixels.
		/// </summary>
		public double FeatherAmount
		{
			// double.Parse throws on text that isn't a number, so read this only after the dialog
			// closes with OK.
			get { return double.Parse(txtAmount.Text); }
		}

		/// <summary>
		/// Inside, Outside or HalfAndHalf, as picked.
		/// </summary>
		public ModifySelectionStyle FeatherStyle
		{
			get
			{
				if (rbInside.Checked)
				{
					return ModifySelectionStyle.Inside;
				}
				// Anything but Inside or Outside counts as HalfAndHalf; Inside starts checked.
				return rbOutside.Checked ? ModifySelectionStyle.Outside : ModifySelectionStyle.HalfAndHalf;
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (!FormAssist.ValidateTextAsFloat(txtAmount, 1, 100))
			{
				MessageBox.Show("Please enter a feather radius from 1 to 100 pixels.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtAmount = new System.Windows.Forms.TextBox();
			this.rbInside = new System.Windows.Forms.RadioButton();
			this.rbOutside = new System.Windows.Forms.RadioButton();
			this.rbHalfAndHalf = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Feather radius (pixels)";
			// 
			// txtAmount
			// 
			this.txtAmount.Location = new System.Drawing.Point(128, 8);
			this.txtAmount.Name = "txtAmount";
			this.txtAmount.Size = new System.Drawing.Size(48, 20);
			this.txtAmount.TabIndex = 1;
			// 
			// rbInside
			// 
			this.rbInside.AutoSize = true;
			this.rbInside.Checked = true;
			this.rbInside.Location = new System.Drawing.Point(8, 36);
			this.rbInside.Name = "rbInside";
			this.rbInside.Size = new System.Drawing.Size(80, 17);
			this.rbInside.TabIndex = 2;
			this.rbInside.TabStop = true;
			this.rbInside.Text = "Inside";
			// 
			// rbOutside
			// 
			this.rbOutside.AutoSize = true;
			this.rbOutside.Location = new System.Drawing.Point(8, 58);
			this.rbOutside.Name = "rbOutside";
			this.rbOutside.Size = new System.Drawing.Size(80, 17);
			this.rbOutside.TabIndex = 3;
			this.rbOutside.Text = "Outside";
			// 
			// rbHalfAndHalf
			// 
			this.rbHalfAndHalf.AutoSize = true;
			this.rbHalfAndHalf.Location = new System.Drawing.Point(8, 80);
			this.rbHalfAndHalf.Name = "rbHalfAndHalf";
			this.rbHalfAndHalf.Size = new System.Drawing.Size(80, 17);
			this.rbHalfAndHalf.TabIndex = 4;
			this.rbHalfAndHalf.Text = "Half and half";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(192, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(192, 36);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// FeatherForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(276, 106);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtAmount);
			this.Controls.Add(this.rbInside);
			this.Controls.Add(this.rbOutside);
			this.Controls.Add(this.rbHalfAndHalf);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FeatherForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Selection > Feather";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
