/*
 * Turbulence tool dialog built on ToolForm. Random offsets are drawn at control points a given
 * size apart and smoothly interpolated between them; each pixel inside the selection's bounds takes
 * the source height at its position moved by that offset, clamped to the map. The random seed is
 * fixed while the dialog is open, so editing a field doesn't make the preview jump. When a
 * selection exists, the result is masked to it. Store saves both fields into static defaults.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HeightMapTweak
{
	internal class TurbulenceForm : ToolForm
	{
		/// <summary>
		/// Static, so the last stored values are shared by every later instance of the form.
		/// </summary>
		private static int DefaultTurbulenceStrength = 8;
		private static int DefaultTurbulenceSize = 32;
		private int _previewStrength;
		private int _previewSize;
		private int _seed = Environment.TickCount;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtStrength;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtSize;
		private System.ComponentModel.IContainer components = null;

		public TurbulenceForm(Document document, SelectionArea selectionArea) : base(document, selectionArea)
		{
			InitializeComponent();
		}

		private void OnDataChanged(object sender, EventArgs e)
		{
			DataChanged();
		}

		protected override void LoadSettings()
		{
			txtStrength.Text = DefaultTurbulenceStrength.ToString();
			txtSize.Text = DefaultTurbulenceSize.ToString();
		}

		protected override void CachePreviewSettings()
		{
			_previewStrength = int.Parse(txtStrength.Text);
			_previewSize = int.Parse(txtSize.Text);
		}

		protected override void Store()
		{
			DefaultTurbulenceStrength = _previewStrength;
			DefaultTurbulenceSize = _previewSize;
		}

		protected override bool TestValid()
		{
			return FormAssist.ValidateTextAsInt(txtStrength, 1, 1000) && FormAssist.ValidateTextAsInt(txtSize, 2, 1000);
		}

		protected override void ApplyPreview(ushort[] source, ushort[] preview, 
			System.Drawing.Size documentSize, 
			SelectionArea selectionArea,
			System.ComponentModel.BackgroundWorker worker)
		{
			int width = documentSize.Width;
			int height = documentSize.Height;

			// Random offsets in x and y at every control point, over the whole map
			Random random = new Random(_seed);
			int cols = width / _previewSize + 2;
			int rows = height / _previewSize + 2;
			double[] offsetX = new double[cols * rows];
			double[] offsetY = new double[cols * rows];
			for (int i = 0; i < offsetX.Length; ++i)
			{
				offsetX[i] = (random.NextDouble() * 2.0 - 1.0) * _previewStrength;
				offsetY[i] = (random.NextDouble() * 2.0 - 1.0) * _previewStrength;
			}

			Rectangle bounds = this.SelectionBounds;
			Array.Copy(source, preview, preview.Length);
			for (int y = bounds.Top; y < bounds.Bottom && !worker.CancellationPending; ++y)
			{
				for (int x = bounds.Left; x < bounds.Right; ++x)
				{
					int sx = (int)Math.Round(x + Interpolate(offsetX, cols, x, y));
					int sy = (int)Math.Round(y + Interpolate(offsetY, cols, x, y));
					sx = Math.Max(0, Math.Min(width - 1, sx));
					sy = Math.Max(0, Math.Min(height - 1, sy));
					preview[y * width + x] = source[sy * width + sx];
				}
			}
			if( !worker.CancellationPending && selectionArea.HasSelection )
			{
				ApplyMask(source, preview, selectionArea.Selection);
			}
		}

		/// <summary>
		/// The offset at pixel (x, y), eased between the four control points around it.
		/// </summary>
		private double Interpolate(double[] offsets, int cols, int x, int y)
		{
			int cx = x / _previewSize;
			int cy = y / _previewSize;
			double tx = (double)(x % _previewSize) / _previewSize;
			double ty = (double)(y % _previewSize) / _previewSize;
			tx = tx * tx * (3.0 - 2.0 * tx);
			ty = ty * ty * (3.0 - 2.0 * ty);

			int i = cy * cols + cx;
			double top = offsets[i] + (offsets[i + 1] - offsets[i]) * tx;
			double bottom = offsets[i + cols] + (offsets[i + cols + 1] - offsets[i + cols]) * tx;
			return top + (bottom - top) * ty;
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
			this.txtStrength = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtSize = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.txtStrength);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.txtSize);
			this.panel1.Controls.SetChildIndex(this.txtSize, 0);
			this.panel1.Controls.SetChildIndex(this.label2, 0);
			this.panel1.Controls.SetChildIndex(this.txtStrength, 0);
			this.panel1.Controls.SetChildIndex(this.label1, 0);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(92, 13);
			this.label1.TabIndex = 16;
			this.label1.Text = "Strength (pixels)";
			// 
			// txtStrength
			// 
			this.txtStrength.Location = new System.Drawing.Point(136, 6);
			this.txtStrength.Name = "txtStrength";
			this.txtStrength.Size = new System.Drawing.Size(56, 20);
			this.txtStrength.TabIndex = 17;
			this.txtStrength.TextChanged += new System.EventHandler(this.OnDataChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 36);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 13);
			this.label2.TabIndex = 18;
			this.label2.Text = "Size (pixels)";
			// 
			// txtSize
			// 
			this.txtSize.Location = new System.Drawing.Point(136, 32);
			this.txtSize.Name = "txtSize";
			this.txtSize.Size = new System.Drawing.Size(56, 20);
			this.txtSize.TabIndex = 19;
			this.txtSize.TextChanged += new System.EventHandler(this.OnDataChanged);
			// 
			// TurbulenceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.ClientSize = new System.Drawing.Size(660, 599);
			this.Name = "TurbulenceForm";
			this.Text = "Tools > Turbulence";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
