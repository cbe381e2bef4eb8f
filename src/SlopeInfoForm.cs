/*
 * Edits the slope map settings: the elevations that the lowest and highest heights stand for, the
 * two slopes that turn a pixel yellow and red, the two depths that pick its blue, and the colours'
 * opacity. OK keeps the dialog open while a field is empty or wrong and says which; Settings
 * returns a new object, so a cancelled dialog leaves the document's settings as they were.
 */
using System;
using System.Windows.Forms;

namespace HeightMapTweak
{
	/// <summary>
	/// The Cancel button carries DialogResult.Cancel and closes the dialog without any check, while
	/// OK sets no DialogResult in the designer, so both a click and the Enter key (AcceptButton) go
	/// through btnOK_Click's checks first.
	/// </summary>
	internal class SlopeInfoForm : Form
	{
		private System.Windows.Forms.Label lblElevMin;
		private System.Windows.Forms.TextBox txtElevMin;
		private System.Windows.Forms.Label lblElevMax;
		private System.Windows.Forms.TextBox txtElevMax;
		private System.Windows.Forms.Label lblSlope1;
		private System.Windows.Forms.TextBox txtSlope1;
		private System.Windows.Forms.Label lblSlope2;
		private System.Windows.Forms.TextBox txtSlope2;
		private System.Windows.Forms.Label lblDepth1;
		private System.Windows.Forms.TextBox txtDepth1;
		private System.Windows.Forms.Label lblDepth2;
		private System.Windows.Forms.TextBox txtDepth2;
		private System.Windows.Forms.Label lblOpacity;
		private System.Windows.Forms.TextBox txtOpacity;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public SlopeInfoForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The settings shown in the fields; the getter parses them into a new object.
		/// </summary>
		public SlopeMapSettings Settings
		{
			get
			{
				// float.Parse and int.Parse throw on empty or unparsable text, so read this only
				// once the fields hold numbers, as after OK has returned DialogResult.OK or right
				// after the setter.
				SlopeMapSettings settings = new SlopeMapSettings();
				settings.ElevMin = float.Parse(txtElevMin.Text);
				settings.ElevMax = float.Parse(txtElevMax.Text);
				settings.Slope1 = float.Parse(txtSlope1.Text);
				settings.Slope2 = float.Parse(txtSlope2.Text);
				settings.Depth1 = float.Parse(txtDepth1.Text);
				settings.Depth2 = float.Parse(txtDepth2.Text);
				settings.Opacity = int.Parse(txtOpacity.Text);
				return settings;
			}
			set
			{
				// Values are written with the current culture, the same culture the getter parses
				// with, so setting and then getting gives back numbers the parser accepts.
				txtElevMin.Text = value.ElevMin.ToString();
				txtElevMax.Text = value.ElevMax.ToString();
				txtSlope1.Text = value.Slope1.ToString();
				txtSlope2.Text = value.Slope2.ToString();
				txtDepth1.Text = value.Depth1.ToString();
				txtDepth2.Text = value.Depth2.ToString();
				txtOpacity.Text = value.Opacity.ToString();
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The else-if chain stops at the first failing field from top to bottom, so only one
			// field is named even when several are wrong.
			Label invalid = null;
			if (!FormAssist.ValidateTextAsFloat(txtElevMin, float.MinValue, float.MaxValue))
			{
				invalid = lblElevMin;
			}
			else if (!FormAssist.ValidateTextAsFloat(txtElevMax, float.MinValue, float.MaxValue))
			{
				invalid = lblElevMax;
			}
			else if (!FormAssist.ValidateTextAsFloat(txtSlope1, 0, 90))
			{
				invalid = lblSlope1;
			}
			else if (!FormAssist.ValidateTextAsFloat(txtSlope2, 0, 90))
			{
				invalid = lblSlope2;
			}
			else if (!FormAssist.ValidateTextAsFloat(txtDepth1, float.MinValue, float.MaxValue))
			{
				invalid = lblDepth1;
			}
			else if (!FormAssist.ValidateTextAsFloat(txtDepth2, float.MinValue, float.MaxValue))
			{
				invalid = lblDepth2;
			}
			else if (!FormAssist.ValidateTextAsInt(txtOpacity, 0, 100))
			{
				invalid = lblOpacity;
			}

			if (invalid != null)
			{
				// The label's text names the field, for example "Please enter a valid value for
				// Slope 1 (degrees)."; returning without a DialogResult keeps the dialog open.
				MessageBox.Show("Please enter a valid value for " + invalid.Text + ".", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Setting DialogResult on a modal dialog closes it and hands OK to the caller, which
			// can then read Settings.
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.lblElevMin = new System.Windows.Forms.Label();
			this.txtElevMin = new System.Windows.Forms.TextBox();
			this.lblElevMax = new System.Windows.Forms.Label();
			this.txtElevMax = new System.Windows.Forms.TextBox();
			this.lblSlope1 = new System.Windows.Forms.Label();
			this.txtSlope1 = new System.Windows.Forms.TextBox();
			this.lblSlope2 = new System.Windows.Forms.Label();
			this.txtSlope2 = new System.Windows.Forms.TextBox();
			this.lblDepth1 = new System.Windows.Forms.Label();
			this.txtDepth1 = new System.Windows.Forms.TextBox();
			this.lblDepth2 = new System.Windows.Forms.Label();
			this.txtDepth2 = new System.Windows.Forms.TextBox();
			this.lblOpacity = new System.Windows.Forms.Label();
			this.txtOpacity = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblElevMin
			// 
			this.lblElevMin.AutoSize = true;
			this.lblElevMin.Location = new System.Drawing.Point(8, 12);
			this.lblElevMin.Name = "lblElevMin";
			this.lblElevMin.Size = new System.Drawing.Size(160, 13);
			this.lblElevMin.TabIndex = 0;
			this.lblElevMin.Text = "Lowest elevation (height 0)";
			// 
			// txtElevMin
			// 
			this.txtElevMin.Location = new System.Drawing.Point(184, 8);
			this.txtElevMin.Name = "txtElevMin";
			this.txtElevMin.Size = new System.Drawing.Size(64, 20);
			this.txtElevMin.TabIndex = 1;
			// 
			// lblElevMax
			// 
			this.lblElevMax.AutoSize = true;
			this.lblElevMax.Location = new System.Drawing.Point(8, 38);
			this.lblElevMax.Name = "lblElevMax";
			this.lblElevMax.Size = new System.Drawing.Size(160, 13);
			this.lblElevMax.TabIndex = 2;
			this.lblElevMax.Text = "Highest elevation (height 65535)";
			// 
			// txtElevMax
			// 
			this.txtElevMax.Location = new System.Drawing.Point(184, 34);
			this.txtElevMax.Name = "txtElevMax";
			this.txtElevMax.Size = new System.Drawing.Size(64, 20);
			this.txtElevMax.TabIndex = 3;
			// 
			// lblSlope1
			// 
			this.lblSlope1.AutoSize = true;
			this.lblSlope1.Location = new System.Drawing.Point(8, 64);
			this.lblSlope1.Name = "lblSlope1";
			this.lblSlope1.Size = new System.Drawing.Size(160, 13);
			this.lblSlope1.TabIndex = 4;
			this.lblSlope1.Text = "Slope 1 (degrees)";
			// 
			// txtSlope1
			// 
			this.txtSlope1.Location = new System.Drawing.Point(184, 60);
			this.txtSlope1.Name = "txtSlope1";
			this.txtSlope1.Size = new System.Drawing.Size(64, 20);
			this.txtSlope1.TabIndex = 5;
			// 
			// lblSlope2
			// 
			this.lblSlope2.AutoSize = true;
			this.lblSlope2.Location = new System.Drawing.Point(8, 90);
			this.lblSlope2.Name = "lblSlope2";
			this.lblSlope2.Size = new System.Drawing.Size(160, 13);
			this.lblSlope2.TabIndex = 6;
			this.lblSlope2.Text = "Slope 2 (degrees)";
			// 
			// txtSlope2
			// 
			this.txtSlope2.Location = new System.Drawing.Point(184, 86);
			this.txtSlope2.Name = "txtSlope2";
			this.txtSlope2.Size = new System.Drawing.Size(64, 20);
			this.txtSlope2.TabIndex = 7;
			// 
			// lblDepth1
			// 
			this.lblDepth1.AutoSize = true;
			this.lblDepth1.Location = new System.Drawing.Point(8, 116);
			this.lblDepth1.Name = "lblDepth1";
			this.lblDepth1.Size = new System.Drawing.Size(160, 13);
			this.lblDepth1.TabIndex = 8;
			this.lblDepth1.Text = "Depth 1";
			// 
			// txtDepth1
			// 
			this.txtDepth1.Location = new System.Drawing.Point(184, 112);
			this.txtDepth1.Name = "txtDepth1";
			this.txtDepth1.Size = new System.Drawing.Size(64, 20);
			this.txtDepth1.TabIndex = 9;
			// 
			// lblDepth2
			// 
			this.lblDepth2.AutoSize = true;
			this.lblDepth2.Location = new System.Drawing.Point(8, 142);
			this.lblDepth2.Name = "lblDepth2";
			this.lblDepth2.Size = new System.Drawing.Size(160, 13);
			this.lblDepth2.TabIndex = 10;
			this.lblDepth2.Text = "Depth 2";
			// 
			// txtDepth2
			// 
			this.txtDepth2.Location = new System.Drawing.Point(184, 138);
			this.txtDepth2.Name = "txtDepth2";
			this.txtDepth2.Size = new System.Drawing.Size(64, 20);
			this.txtDepth2.TabIndex = 11;
			// 
			// lblOpacity
			// 
			this.lblOpacity.AutoSize = true;
			this.lblOpacity.Location = new System.Drawing.Point(8, 168);
			this.lblOpacity.Name = "lblOpacity";
			this.lblOpacity.Size = new System.Drawing.Size(160, 13);
			this.lblOpacity.TabIndex = 12;
			this.lblOpacity.Text = "Opacity (percent)";
			// 
			// txtOpacity
			// 
			this.txtOpacity.Location = new System.Drawing.Point(184, 164);
			this.txtOpacity.Name = "txtOpacity";
			this.txtOpacity.Size = new System.Drawing.Size(64, 20);
			this.txtOpacity.TabIndex = 13;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(264, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 14;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(264, 36);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "Cancel";
			// 
			// SlopeInfoForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(348, 192);
			this.Controls.Add(this.lblElevMin);
			this.Controls.Add(this.txtElevMin);
			this.Controls.Add(this.lblElevMax);
			this.Controls.Add(this.txtElevMax);
			this.Controls.Add(this.lblSlope1);
			this.Controls.Add(this.txtSlope1);
			this.Controls.Add(this.lblSlope2);
			this.Controls.Add(this.txtSlope2);
			this.Controls.Add(this.lblDepth1);
			this.Controls.Add(this.txtDepth1);
			this.Controls.Add(this.lblDepth2);
			this.Controls.Add(this.txtDepth2);
			this.Controls.Add(this.lblOpacity);
			this.Controls.Add(this.txtOpacity);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SlopeInfoForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map settings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
