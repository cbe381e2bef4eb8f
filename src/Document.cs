/*
 * Holds one height map as a row-major array of 16-bit heights, which is the data every view and
 * save is derived from. FromImage and FromRaw build a document and render the greyscale preview
 * with MakeImage. RawChanged copies edited heights back in, marks the document dirty and rebuilds
 * both the greyscale and slope bitmaps. WriteSlopeImage colours each pixel by its steepest
 * downhill drop to a neighbour, or by depth below zero, blended over the greyscale height. SaveAs
 * writes raw little-endian words or an RGB image, then clears the dirty flag.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace HeightMapTweak
{
	class Document : IDisposable
	{
		public const string RawFormatExtension = ".raw";
		public const string BitmapFormatExtension = ".bmp";
		public const string PngFormatExtension = ".png";

		/// <summary>
		/// Weights the four diagonal neighbours, at the odd indices of coords, lower than the
		/// direct ones.
		/// </summary>
		const float DIAG_CONST = 0.707106781187f;

		Size _size;
		string _fileName;

		bool _dirty = false;
		Bitmap _image = null;
		/// <summary>
		/// The authoritative heights, width*height entries indexed y*width+x. _image and
		/// _slopeImage are rebuilt from it.
		/// </summary>
		ushort[] _raw = null;

		Bitmap _slopeImage = null;
		SlopeMapSettings _slopeSettings = new SlopeMapSettings();

		Document()
		{
		}

		public Size Size
		{
			get { return _size; }
		}

		public string FileName
		{
			get { return _fileName; }
		}

		public bool IsDirty
		{
			get { return _dirty; }
		}

		public event EventHandler IsDirtyChanged;

		/// <summary>
		/// Either generates the image from the _raw, or synchronizes _raw with _image
		/// </summary>
		public void MakeImage()
		{
			// Creates the preview bitmap once and then always overwrites it from _raw. Data never
			// flows from the image back into _raw here.
			if (_image == null)
			{
				_image = new Bitmap(_size.Width, _size.Height, PixelFormat.Format32bppPArgb);
			}

			CopyRawIntoImage(_raw, _size.Width, new Rectangle(0, 0, _size.Width, _size.Height), _image, new Point(0, 0));
		}

		public Image HeightImage
		{
			get { return _image; }
		}

		public Image SlopeImage
		{
			get
			{
				// Made on first use when no settings were set since the document was opened.
				if (_slopeImage == null)
				{
					MakeSlopeImage();
				}
				return _slopeImage;
			}
		}

		public SlopeMapSettings SlopeSettings
		{
			get { return _slopeSettings; }
			set 
            {
                // Setting new settings regenerates the slope bitmap immediately.
                _slopeSettings = value; MakeSlopeImage();
            }
		}

		public ushort[] Raw
		{
			// Returns the live array. Writing through it changes the document without setting the
			// dirty flag or refreshing the bitmaps, which RawChanged does.
			get { return _raw; }
		}

		/// <summary>
		/// Copies the data stored in source into dest, starting at 
		/// destPoint.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="sourceBitsWidth"></param>
		/// <param name="sourceRect"></param>
		/// <param name="dest"></param>
		/// <param name="destPoint"></param>
		public unsafe static void CopyRawIntoImage(ushort[] source, int sourceBitsWidth, Rectangle sourceRect, Bitmap dest, Point destPoint)
		{
			// Copy all pixel data over
			Size size = dest.Size;

			BitmapData data;

			// Locks the whole bitmap, so sourceRect shifted by destPoint must lie inside dest and
			// inside source.
			data = dest.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);

			byte* bits = (byte*)data.Scan0.ToPointer();

			fixed (ushort* s = source)
			{
				int right = sourceRect.Left + sourceRect.Width;
				int bottom = sourceRect.Top + sourceRect.Height;
				for (int y = sourceRect.Top; y < bottom; ++y)
				{
					for (int x = sourceRect.Left; x < right; ++x)
					{
						int ssi = (y * sourceBitsWidth) + x;
						int dsy = (y + destPoint.Y);
						int dsx = (x + destPoint.X);
						int dsi = dsy * data.Stride + dsx * 4;

						ushort t = s[ssi];

						// Keeps only the high byte as a grey level. For example, 0xABCD becomes
						// 0xAB in blue, green and red with full alpha.
						byte b = (byte)(t >> 8);

						bits[dsi + 0] = b;
						bits[dsi + 1] = b;
						bits[dsi + 2] = b;
						bits[dsi + 3] = 255;

					}
				}
			}

			dest.UnlockBits(data);
		}

		public unsafe static void CopyImageIntoRaw(Bitmap source, Rectangle sourceRect, ushort[] dest, int destBitsWidth, Point destPoint)
		{
			// Copy all pixel data over
			Size size = source.Size;

			BitmapData data;

			data = source.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);

			byte* bits = (byte*)data.Scan0.ToPointer();

			fixed (ushort* d = dest)
			{
				int right = sourceRect.Left + sourceRect.Width;
				int bottom = sourceRect.Top + sourceRect.Height;
				for (int y = sourceRect.Top; y < bottom; ++y)
				{
					for (int x = sourceRect.Left; x < right; ++x)
					{
						int ssi = y * data.Stride + x * 4;
						int dsi = (y + destPoint.Y) * destBitsWidth + (x + destPoint.X);

						// Reads only the blue byte and shifts it to the high byte, so 0xAB becomes
						// 0xAB00. Heights round-tripped through an image keep only their top 8
						// bits.
						byte t = bits[ssi];

						dest[dsi] = (ushort)(t << 8);
					}
				}
			}

			source.UnlockBits(data);
		}

		/// <summary>
		/// Copies a changelist of ushorts into the document, regenerating all derivates of the raw data
		/// </summary>
		/// <param name="changes"></param>
		public void RawChanged(ushort[] changes)
		{
			// Synchronize the saved _raw data
			Array.Copy(changes, _raw, changes.Length);
			SetDirty(true);

			// Both bitmaps are rebuilt after _raw is updated, so they always match the new
			// heights.
			MakeImage();
			MakeSlopeImage();
		}

		void MakeSlopeImage()
		{
			if (_slopeImage == null)
			{
				_slopeImage = new Bitmap(_size.Width, _size.Height, PixelFormat.Format32bppPArgb);
			}

			WriteSlopeImage(_slopeImage, _raw, _slopeSettings);
		}

		public unsafe static void WriteSlopeImage(Bitmap dest, ushort[] heightValues, SlopeMapSettings settings)
		{
			Color mainColor = Color.FromArgb(0x00, 0xFF, 0x00);
			Color slope1Color = Color.FromArgb(0xFF, 0xFF, 0x00);
			Color slope2Color = Color.FromArgb(0xFF, 0x00, 0x00);
			Color depth1Color = Color.FromArgb(0xC0, 0xC0, 0xFF);
			Color depth2Color = Color.FromArgb(0x80, 0x80, 0xFF);
			Color depth3Color = Color.FromArgb(0x00, 0x00, 0xFF);

			Size size = dest.Size;
			BitmapData data = 
				dest.LockBits(
					new Rectangle(0, 0, size.Width, size.Height),
					ImageLockMode.WriteOnly,
					PixelFormat.Format32bppPArgb);

			byte* bits = (byte*)data.Scan0.ToPointer();

			fixed (ushort* hv = heightValues)
			{
				int width = dest.Width;
				int height = dest.Height;
				
				// Calculate all slopes / curvatures
				float elevRange = settings.ElevMax - settings.ElevMin;
				// Weights for the neighbour offsets in coords at the same index.
				float[] factors = new float[] { 1, 
											    DIAG_CONST,
											    1,
											    DIAG_CONST,
											    1,
											    DIAG_CONST,
											    1,
											    DIAG_CONST };

				// Offsets into the flat array, counterclockwise from the right: 0 right, 1
				// up-right, 2 up, 3 up-left, 4 left, 5 down-left, 6 down, 7 down-right.
				int[] coords = new int[] {      1,
												+1 - width,
												 - width,
											   - 1 - width,
											   - 1,
											   - 1 + width,
												 + width,
											     + 1 + width };

				float maxElevDelta;
				float elev;
				int x, y, i, j, end;
				for (x = 0; x < width; ++x)
				{
					for (y = 0; y < height; ++y)
					{
						// Describes the range of the neighboring pixels we need to consider
						// (0, 8) is the range typically, but along the edges we will use slightly
						// smaller ranges so we stay within bounds
						i = 0;
						end = 8;

						if (x == 0)
						{
							if (y == 0)
							{
								i = 6;
								end = 3;
							}
							else if (y == height - 1)
							{
								i = 0;
								end = 3;
							}
							else
							{
								i = 6;
								end = 5;
							}
						}
						else if (x == width - 1)
						{
							if (y == 0)
							{
								i = 4;
								end = 3;
							}
							else if (y == height - 1)
							{
								i = 2;
								end = 3;
							}
							else
							{
								i = 2;
								end = 5;
							}
						}
						else if (y == 0)
						{
							i = 4;
							end = 5;
						}
						else if (y == height - 1)
						{
							i = 0;
							end = 5;
						}

						int index = y * width + x;

						elev = hv[index] / 65535.0f;

						maxElevDelta = 0.0f;

						for (j = i; j < (i + end); ++j)
						{
							float neighborElev = hv[index + coords[j & 7]] / 65535.0f;
							// The delta is positive only when the neighbour is lower, so
							// maxElevDelta is the steepest drop. It stays 0 at a flat pixel or a
							// pit.
							float elevDelta = elev - neighborElev;
							elevDelta *= factors[j & 7];
							if (elevDelta > maxElevDelta)
							{
								maxElevDelta = elevDelta;
							}
						}

						// Scales the normalised drop by the elevation range and divides by 8
						// before converting to degrees. For example, elevRange 800 and
						// maxElevDelta 0.01 give atan(1), which is 45 degrees.
						float slope = (float)(Math.Atan((elevRange * maxElevDelta) / 8.0f) * 180.0 / Math.PI);

						// The grey part fades as Opacity rises. With height 0x8000 and Opacity 40,
						// it is 128*60/100=76. With Opacity between 0 and 100, grey plus colour
						// never exceeds 255.
						int heightOffset = (hv[index] >> 8) * (100 - settings.Opacity) / 100;

						int cr = heightOffset;
						int cg = heightOffset;
						int cb = heightOffset;

						// De-normalize the elevation value
						elev = elev * elevRange + settings.ElevMin;

						Color c;
						if (elev < 0.0f                 // Negative elevations are measured as depth
							&& ((x + y) & 3) != 0)  // Display depths in 3 out of 4 pixels
						{
							c = depth1Color;
							// Depth2 is tested first, so a value below both thresholds gets
							// depth3Color.
							if (elev < settings.Depth2)
							{
								c = depth3Color;
							}
							else if (elev < settings.Depth1)
							{
								c = depth2Color;
							}
						}
						else     // Otherwise we use slope ranges!:
						{
							c = mainColor;
							if (slope > settings.Slope2)
							{
								c = slope2Color;
							}
							else if (slope > settings.Slope1)
							{
								c = slope1Color;
							}
						}

						cr += c.R * settings.Opacity / 100;
						cg += c.G * settings.Opacity / 100;
						cb += c.B * settings.Opacity / 100;

						// Reuses index as a byte offset into the locked bitmap. Bytes are in blue,
						// green, red, alpha order, and full alpha makes premultiplication a no-op.
						index = y * data.Stride + x * 4;

						bits[index + 0] = (byte)cb;
						bits[index + 1] = (byte)cg;
						bits[index + 2] = (byte)cr;
						bits[index + 3] = 255;
					}
				}

			}
			dest.UnlockBits(data);
		}

		/// <summary>
		/// Opens a new document object, loading the height map data from an image
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static Document FromImage(string fileName)
		{
			Image img = Image.FromFile(fileName);

			Document d = new Document();
			d._size = img.Size;

			Bitmap bitmap = (Bitmap)img;

			d._raw = new ushort[bitmap.Width * bitmap.Height];
			// Heights come from the blue channel's top byte only, so an image loaded here has
			// zeros in every low byte.
			CopyImageIntoRaw(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), d._raw, bitmap.Width, new Point(0, 0));
			// Released once its heights are copied, so the file can be saved over.
			img.Dispose();
			d._fileName = fileName;
			d.MakeImage();
			// Set after MakeImage so a freshly opened file never starts dirty.
			d._dirty = false;
			return d;
		}

		/// <summary>
		/// Opens a new document object, loading the height map data from a raw file
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="rawImageSize"></param>
		/// <returns></returns>
		public static Document FromRaw(string fileName, Size rawImageSize)
		{
			Document d = new Document();

			d._size = rawImageSize;

			FileStream fs = File.OpenRead(fileName);

			try
			{
				// Make sure this .raw file is of the size we expect
				long expectedSize = (long)rawImageSize.Width * rawImageSize.Height * 2;
				if (fs.Length < expectedSize)
				{
					throw new InputErrorException("Raw height map file is too small for the specified resolution");
				}

				// Read in the .raw file
				d._raw = new ushort[rawImageSize.Width * rawImageSize.Height];

				const int BufSize = 30000;
				byte[] buf = new byte[BufSize];
				int nr = 0;
				int i = 0;
				do
				{
					nr = fs.Read(buf, 0, (int)Math.Min(expectedSize, buf.Length));

					// Write to our little buffer
					for (int j = 0; j < nr / 2; ++j)
					{
						// BitConverter uses machine byte order, which is little-endian on Windows
						// and matches the low-byte-first order SaveAs writes.
						d._raw[j + i] = BitConverter.ToUInt16(buf, j * 2);
					}

					expectedSize -= nr;
					i += nr / 2;
				} while (expectedSize > 0 && nr > 0);

				// A stream that ends early leaves expectedSize positive, so a short read is
				// reported instead of returning zero-filled heights.
				if (expectedSize > 0)
				{
					throw new IOException("Unexpected end of file");
				}
			}
			finally
			{
				fs.Dispose();
			}

			d._dirty = false;
			d._fileName = fileName;
			d.MakeImage();

			return d;
		}

		void SetDirty(bool dirty)
		{
			// The event fires only on a real change, so repeated edits raise it once.
			if (dirty != _dirty)
			{
				_dirty = dirty;
				if (IsDirtyChanged != null)
				{
					IsDirtyChanged(this, EventArgs.Empty);
				}
			}
		}

		public void SaveAs(string fileName)
		{
			string ext = Path.GetExtension(fileName);

			// The extension match ignores case, so ".RAW" also writes raw data.
			if (String.Compare(ext, RawFormatExtension, true) == 0)
			{
				FileStream fs = File.Create(fileName);
				try
				{
					const int BufSize = 30000;
					byte[] buf = new byte[BufSize];
					int i = 0;
					while (i < _raw.Length)
					{
						// Each pass packs up to 15000 samples, half the 30000-byte buffer, with
						// the final pass taking only what is left.
						int cnt = Math.Min(buf.Length >> 1, _raw.Length - i);

						for (int j = 0; j < cnt; ++j)
						{
							ushort v = _raw[i + j];
							buf[(j << 1) + 0] = (byte)(v & 0xFF);
							buf[(j << 1) + 1] = (byte)(v >> 8);
						}
												                                             
						fs.Write(buf, 0, cnt * 2);

						i += buf.Length >> 1;
					}
				}
				finally
				{
					fs.Dispose();
				}
			}
			else
			{
				MakeImage();

				// Drawing onto a 24-bit bitmap drops the alpha channel before saving.
				Bitmap temp = new Bitmap(_size.Width, _size.Height, PixelFormat.Format24bppRgb);
				Graphics tempGraphics = Graphics.FromImage(temp);
				tempGraphics.DrawImage(_image, new Rectangle(0, 0, _size.Width, _size.Height));
				tempGraphics.Dispose();

				ImageFormat imgFormat = null;
				if (String.Compare(ext, BitmapFormatExtension, true) == 0)
				{
					imgFormat = ImageFormat.Bmp;
				}
				else if (String.Compare(ext, PngFormatExtension, true) == 0)
				{
					imgFormat = ImageFormat.Png;
				}
				else
				{
					// Throwing here happens before _fileName and the dirty flag are updated, so a
					// failed save leaves both unchanged.
					temp.Dispose();
					throw new InputErrorException("Could not save height map because the destination image format could not be determined");
				}

				try
				{
					temp.Save(fileName, imgFormat);
				}
				finally
				{
					temp.Dispose();
				}
			}

			_fileName = fileName;
			SetDirty(false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Releases only the two bitmaps. _raw stays, and MakeImage would recreate _image if
			// called again.
			if (_image != null)
			{
				_image.Dispose();
			}
			if (_slopeImage != null)
			{
				_slopeImage.Dispose();
			}
			_image = null;
			_slopeImage = null;
		}

		#endregion

	}
}
