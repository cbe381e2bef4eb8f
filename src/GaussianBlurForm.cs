/*
 * Blur tool dialog built on ToolForm. It validates a radius from the text box, caches it for
 * previews, and applies a Gaussian convolution. When a selection exists, the result is masked to
 * that selection. Store saves the radius into a static default, which LoadSettings shows the next
 * time the form opens.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HeightMapTweak
{
	internal class GaussianBlurForm : ToolForm
	{
		/// <summary>
		/// Static, so the last stored radius is shared by every later instance of the form.
		/// </summary>
		private static double DefaultBlurRadius = 3.0;
		private double _previewRadius;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtBlur;
		private System.ComponentModel.IContainer components = null;

		public GaussianBlurForm(Document document, SelectionArea selectionArea) : base(document, selectionArea)
		{
			InitializeComponent();
		}

		private void OnDataChanged(object sender, EventArgs e)
		{
			DataChanged();
		}

		protected override void LoadSettings()
		{
			// Formatted with one decimal place, for example 3 is shown as "3.0".
			txtBlur.Text = DefaultBlurRadius.ToString("0.0");
		}

		protected override void CachePreviewSettings()
		{
			_previewRadius = double.Parse(txtBlur.Text);
		}

		protected override void Store()
		{
			DefaultBlurRadius = _previewRadius;
		}

		protected override bool TestValid()
		{
			// Accepts radii from 1 to 200.
			return FormAssist.ValidateTextAsFloat(txtBlur, 1, 200);
		}

		protected override void ApplyPreview(ushort[] source, ushort[] preview, 
			System.Drawing.Size documentSize, 
			SelectionArea selectionArea,
			System.ComponentModel.BackgroundWorker worker)
		{
			Convolution2D gauss = Convolution2D.MakeGaussian( _previewRadius );
			// Preview starts as a copy of the source, so any pixel the convolution does not write
			// keeps its source value.
			Array.Copy(source, preview, preview.Length);
			gauss.Apply(source, preview, documentSize, this.SelectionBounds, worker);
			// The mask is skipped when the work was cancelled or when there is no selection; with
			// no selection the whole blurred result is kept.
			if( !worker.CancellationPending && selectionArea.HasSelection )
			{
				ApplyMask(source, preview, selectionArea.Selection);
			}
		}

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

		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.txtBlur = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.txtBlur);
			this.panel1.Controls.SetChildIndex(this.txtBlur, 0);
			this.panel1.Controls.SetChildIndex(this.label1, 0);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 13);
			this.label1.TabIndex = 16;
			this.label1.Text = "Blur radius";
			// 
			// txtBlur
			// 
			this.txtBlur.Location = new System.Drawing.Point(72, 24);
			this.txtBlur.Name = "txtBlur";
			this.txtBlur.Size = new System.Drawing.Size(56, 20);
			this.txtBlur.TabIndex = 17;
			this.txtBlur.TextChanged += new System.EventHandler(this.OnDataChanged);
			// 
			// GaussianBlurForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.ClientSize = new System.Drawing.Size(660, 599);
			this.Name = "GaussianBlurForm";
			this.Text = "Tools > Gaussian blur";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
