/*
 * Noise tool dialog built on ToolForm. Each height inside the selection's bounds gets a uniform
 * random offset of at most the amount either way, in height units, clamped to 0-65535. When a
 * selection exists, the result is masked to it. Store saves the amount into a static default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HeightMapTweak
{
	internal class NoiseForm : ToolForm
	{
		/// <summary>
		/// Static, so the last stored amount is shared by every later instance of the form.
		/// </summary>
		private static int DefaultNoiseAmount = 512;
		private int _previewAmount;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtAmount;
		private System.ComponentModel.IContainer components = null;

		public NoiseForm(Document document, SelectionArea selectionArea) : base(document, selectionArea)
		{
			InitializeComponent();
		}

		private void OnDataChanged(object sender, EventArgs e)
		{
			DataChanged();
		}

		protected override void LoadSettings()
		{
			txtAmount.Text = DefaultNoiseAmount.ToString();
		}

		protected override void CachePreviewSettings()
		{
			_previewAmount = int.Parse(txtAmount.Text);
		}

		protected override void Store()
		{
			DefaultNoiseAmount = _previewAmount;
		}

		protected override bool TestValid()
		{
			return FormAssist.ValidateTextAsInt(txtAmount, 0, 65535);
		}

		protected override void ApplyPreview(ushort[] source, ushort[] preview, 
			System.Drawing.Size documentSize, 
			SelectionArea selectionArea,
			System.ComponentModel.BackgroundWorker worker)
		{
			Random random = new Random();
			Rectangle bounds = this.SelectionBounds;
			Array.Copy(source, preview, preview.Length);
			for (int y = bounds.Top; y < bounds.Bottom && !worker.CancellationPending; ++y)
			{
				for (int x = bounds.Left; x < bounds.Right; ++x)
				{
					int i = y * documentSize.Width + x;
					int v = source[i] + random.Next(-_previewAmount, _previewAmount + 1);
					preview[i] = (ushort)Math.Max(0, Math.Min(65535, v));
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
			this.txtAmount = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.txtAmount);
			this.panel1.Controls.SetChildIndex(this.txtAmount, 0);
			this.panel1.Controls.SetChildIndex(this.label1, 0);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(150, 13);
			this.label1.TabIndex = 16;
			this.label1.Text = "Amount (heights 0-65535)";
			// 
			// txtAmount
			// 
			this.txtAmount.Location = new System.Drawing.Point(168, 24);
			this.txtAmount.Name = "txtAmount";
			this.txtAmount.Size = new System.Drawing.Size(56, 20);
			this.txtAmount.TabIndex = 17;
			this.txtAmount.TextChanged += new System.EventHandler(this.OnDataChanged);
			// 
			// NoiseForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.ClientSize = new System.Drawing.Size(660, 599);
			this.Name = "NoiseForm";
			this.Text = "Tools > Noise";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
