/*
 * Stretch slopes tool dialog built on ToolForm. Each height inside the selection's bounds moves
 * away from the lowest height there by the factor, clamped to 0-65535, so every slope's steepness
 * is multiplied by it. When a selection exists, the result is masked to it. Store saves the factor
 * into a static default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HeightMapTweak
{
	internal class StretchSlopeForm : ToolForm
	{
		/// <summary>
		/// Static, so the last stored factor is shared by every later instance of the form.
		/// </summary>
		private static double DefaultStretchFactor = 1.5;
		private double _previewFactor;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtFactor;
		private System.ComponentModel.IContainer components = null;

		public StretchSlopeForm(Document document, SelectionArea selectionArea) : base(document, selectionArea)
		{
			InitializeComponent();
		}

		private void OnDataChanged(object sender, EventArgs e)
		{
			DataChanged();
		}

		protected override void LoadSettings()
		{
			txtFactor.Text = DefaultStretchFactor.ToString("0.0#");
		}

		protected override void CachePreviewSettings()
		{
			_previewFactor = double.Parse(txtFactor.Text);
		}

		protected override void Store()
		{
			DefaultStretchFactor = _previewFactor;
		}

		protected override bool TestValid()
		{
			// Accepts factors from 0 (flat) to 10.
			return FormAssist.ValidateTextAsFloat(txtFactor, 0, 10);
		}

		protected override void ApplyPreview(ushort[] source, ushort[] preview, 
			System.Drawing.Size documentSize, 
			SelectionArea selectionArea,
			System.ComponentModel.BackgroundWorker worker)
		{
			Rectangle bounds = this.SelectionBounds;
			int width = documentSize.Width;
			int low = 65535;
			for (int y = bounds.Top; y < bounds.Bottom; ++y)
			{
				for (int x = bounds.Left; x < bounds.Right; ++x)
				{
					low = Math.Min(low, source[y * width + x]);
				}
			}

			Array.Copy(source, preview, preview.Length);
			for (int y = bounds.Top; y < bounds.Bottom && !worker.CancellationPending; ++y)
			{
				for (int x = bounds.Left; x < bounds.Right; ++x)
				{
					int i = y * width + x;
					double v = low + (source[i] - low) * _previewFactor;
					preview[i] = (ushort)Math.Max(0.0, Math.Min(65535.0, Math.Round(v)));
				}
			}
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
			this.txtFactor = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.txtFactor);
			this.panel1.Controls.SetChildIndex(this.txtFactor, 0);
			this.panel1.Controls.SetChildIndex(this.label1, 0);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 13);
			this.label1.TabIndex = 16;
			this.label1.Text = "Stretch factor";
			// 
			// txtFactor
			// 
			this.txtFactor.Location = new System.Drawing.Point(96, 24);
			this.txtFactor.Name = "txtFactor";
			this.txtFactor.Size = new System.Drawing.Size(56, 20);
			this.txtFactor.TabIndex = 17;
			this.txtFactor.TextChanged += new System.EventHandler(this.OnDataChanged);
			// 
			// StretchSlopeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.ClientSize = new System.Drawing.Size(660, 599);
			this.Name = "StretchSlopeForm";
			this.Text = "Tools > Stretch slopes";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
