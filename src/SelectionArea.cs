/*
 * The selection mask of the image shown in an ImageViewControl: one weight from 0 to 255 per image
 * pixel. The tools draw on the mask through BeginSelect and EndSelect, red where they select and
 * black where they don't, so a pixel's weight is its red value. ModifySelection grows, shrinks or
 * feathers the weights. The selected pixels are tinted red on the view, in proportion to their
 * weight.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HeightMapTweak
{
	class SelectionArea
	{
		ImageViewControl _view;
		/// <summary>
		/// What the tools draw on; null until the first selection, and after Clear.
		/// </summary>
		Bitmap _mask = null;
		/// <summary>
		/// Translucent red of the selected pixels, drawn over the view.
		/// </summary>
		Bitmap _overlay = null;
		/// <summary>
		/// The weights read from _mask, indexed y*width+x.
		/// </summary>
		byte[] _selection = null;
		Rectangle _bounds = Rectangle.Empty;

		public SelectionArea(ImageViewControl view)
		{
			_view = view;
			_view.Paint += new PaintEventHandler(view_Paint);
		}

		/// <summary>
		/// True when some pixel has a weight above 0.
		/// </summary>
		public bool HasSelection
		{
			get { return _bounds.Width > 0; }
		}

		/// <summary>
		/// The weight of each image pixel, 0 to 255, indexed y*width+x.
		/// </summary>
		public byte[] Selection
		{
			get { return _selection; }
		}

		/// <summary>
		/// The smallest rectangle that holds every pixel with a weight above 0.
		/// </summary>
		public Rectangle Bounds
		{
			get { return _bounds; }
		}

		/// <summary>
		/// Returns a Graphics that draws on the mask in image pixels. The mask is made, all black,
		/// at the size of the view's image when there is none or its size differs.
		/// </summary>
		public Graphics BeginSelect()
		{
			Size size = _view.Image.Size;
			if (_mask == null || _mask.Size != size)
			{
				if (_mask != null)
				{
					_mask.Dispose();
				}
				_mask = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(_mask);
				g.Clear(Color.Black);
				g.Dispose();
			}
			return Graphics.FromImage(_mask);
		}

		/// <summary>
		/// Releases the Graphics from BeginSelect and takes the mask's red values as the weights.
		/// </summary>
		public void EndSelect(Graphics g)
		{
			g.Dispose();
			int[] pixels = LockPixels(_mask, ImageLockMode.ReadOnly, null);
			byte[] weights = new byte[pixels.Length];
			for (int i = 0; i < pixels.Length; ++i)
			{
				weights[i] = (byte)(pixels[i] >> 16);
			}
			SetWeights(weights);
		}

		/// <summary>
		/// Leaves nothing selected.
		/// </summary>
		public void Clear()
		{
			_mask = null;
			_overlay = null;
			_selection = null;
			_bounds = Rectangle.Empty;
			_view.Invalidate();
		}

		/// <summary>
		/// Grows or shrinks the selection by amount pixels, or feathers its edge with a blur of
		/// radius amount, as style says.
		/// </summary>
		public void ModifySelection(double amount, ModifySelectionStyle style)
		{
			if (_selection == null)
			{
				return;
			}

			int width = _mask.Width;
			int height = _mask.Height;
			byte[] weights;
			if (style == ModifySelectionStyle.Grow || style == ModifySelectionStyle.Shrink)
			{
				int r = (int)amount;
				bool grow = style == ModifySelectionStyle.Grow;
				weights = Extreme(Extreme(_selection, width, height, r, 1, 0, grow), width, height, r, 0, 1, grow);
			}
			else
			{
				ushort[] mask = new ushort[_selection.Length];
				ushort[] blurred = new ushort[_selection.Length];
				for (int i = 0; i < mask.Length; ++i)
				{
					mask[i] = (ushort)(_selection[i] * 257);
				}
				Convolution2D.MakeGaussian(amount).Apply(mask, blurred, _mask.Size, new Rectangle(0, 0, width, height), null);

				weights = new byte[_selection.Length];
				for (int i = 0; i < weights.Length; ++i)
				{
					byte soft = (byte)((blurred[i] + 128) / 257);
					if (style == ModifySelectionStyle.Inside)
					{
						weights[i] = Math.Min(_selection[i], soft);
					}
					else if (style == ModifySelectionStyle.Outside)
					{
						weights[i] = Math.Max(_selection[i], soft);
					}
					else
					{
						weights[i] = soft;
					}
				}
			}

			LockPixels(_mask, ImageLockMode.WriteOnly, weights, 255 << 24);
			SetWeights(weights);
		}

		/// <summary>
		/// The largest (grow) or smallest weight within r pixels of each pixel along one direction,
		/// (dx, dy) being (1, 0) for rows and (0, 1) for columns.
		/// </summary>
		static byte[] Extreme(byte[] source, int width, int height, int r, int dx, int dy, bool grow)
		{
			byte[] result = new byte[source.Length];
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					byte v = source[y * width + x];
					for (int k = -r; k <= r; ++k)
					{
						int sx = x + k * dx;
						int sy = y + k * dy;
						if (sx >= 0 && sx < width && sy >= 0 && sy < height)
						{
							byte s = source[sy * width + sx];
							v = grow ? Math.Max(v, s) : Math.Min(v, s);
						}
					}
					result[y * width + x] = v;
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps the weights, works out Bounds (and with it HasSelection), tints the overlay and
		/// repaints the view.
		/// </summary>
		void SetWeights(byte[] weights)
		{
			int width = _mask.Width;
			int minX = width, minY = _mask.Height, maxX = -1, maxY = -1;
			for (int i = 0; i < weights.Length; ++i)
			{
				if (weights[i] > 0)
				{
					minX = Math.Min(minX, i % width);
					maxX = Math.Max(maxX, i % width);
					minY = Math.Min(minY, i / width);
					maxY = Math.Max(maxY, i / width);
				}
			}

			_selection = weights;
			_bounds = maxX >= 0 ? Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1) : Rectangle.Empty;

			if (_overlay == null || _overlay.Size != _mask.Size)
			{
				_overlay = new Bitmap(width, _mask.Height, PixelFormat.Format32bppArgb);
			}
			byte[] alpha = new byte[weights.Length];
			for (int i = 0; i < alpha.Length; ++i)
			{
				alpha[i] = (byte)(weights[i] / 2);
			}
			LockPixels(_overlay, ImageLockMode.WriteOnly, alpha, 0xFF0000, 24);
			_view.Invalidate();
		}

		/// <summary>
		/// Reads the bitmap's pixels as 0xAARRGGBB when values is null; otherwise writes each
		/// value, shifted left by shift, over the constant pixel baseColor.
		/// </summary>
		static int[] LockPixels(Bitmap bitmap, ImageLockMode mode, byte[] values, int baseColor = 0, int shift = 16)
		{
			BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), mode, PixelFormat.Format32bppArgb);
			int[] pixels = new int[bitmap.Width * bitmap.Height];
			for (int y = 0; y < bitmap.Height; ++y)
			{
				IntPtr row = new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride);
				if (values == null)
				{
					Marshal.Copy(row, pixels, y * bitmap.Width, bitmap.Width);
				}
				else
				{
					for (int x = 0; x < bitmap.Width; ++x)
					{
						pixels[y * bitmap.Width + x] = baseColor | (values[y * bitmap.Width + x] << shift);
					}
					Marshal.Copy(pixels, y * bitmap.Width, row, bitmap.Width);
				}
			}
			bitmap.UnlockBits(data);
			return pixels;
		}

		void view_Paint(object sender, PaintEventArgs e)
		{
			if (HasSelection && _view.Image != null && _view.Image.Size == _overlay.Size)
			{
				e.Graphics.DrawImage(_overlay, _view.GetImageRectangle());
			}
		}
	}
}
