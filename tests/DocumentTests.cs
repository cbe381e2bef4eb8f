/*
 * Tests of opening and saving height maps, the dirty flag behind the caption, and the slope map
 * that the map settings and View > Slope map show.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace HeightMapTweak
{
	public class DocumentTests
	{
		[Fact]
		public void RawSavedAsRawKeepsEveryByte()
		{
			Document document = TestSupport.OpenRaw(TestSupport.Rough(8, 4), 8);
			string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");

			document.SaveAs(saved);

			Assert.Equal(File.ReadAllBytes(document.FileName), File.ReadAllBytes(saved));
			Assert.Equal(new Size(8, 4), document.Size);
		}

		[Fact]
		public void RawTooSmallForTheSizeIsAnInputError()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");
			File.WriteAllBytes(path, new byte[100]);

			InputErrorException error = Assert.Throws<InputErrorException>(() => Document.FromRaw(path, new Size(64, 64)));
			// Only the start of the message is checked, so any wording after it can change freely.
			Assert.StartsWith("Raw height map file is too small", error.Message);

			// Opening closes the shown map first, so the view must not keep painting its disposed image
			using (MainForm form = new MainForm())
			{
				Document shown = TestSupport.OpenRaw(TestSupport.Rough(8, 8), 8);
				// The members are named by strings, so renaming _document, imageView or
				// CloseDocument in MainForm is not caught by the compiler; these tests fail only
				// when they run.
				TestSupport.Set(form, "_document", shown);
				ImageViewControl view = TestSupport.Get<ImageViewControl>(form, "imageView");
				view.SetImage(shown.HeightImage);

				TestSupport.Call(form, "CloseDocument");
				Assert.Null(view.Image);
			}
		}

		[Theory]
		[InlineData(".png")]
		[InlineData(".bmp")]
		public void ImageSavedAndOpenedKeepsTheHighByteOfEachHeight(string extension)
		{
			ushort[] heights = TestSupport.Rough(16, 16);
			Document document = TestSupport.OpenRaw(heights, 16);
			string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

			document.SaveAs(saved);
			Document opened = Document.FromImage(saved);

			Assert.Equal(new Size(16, 16), opened.Size);
			for (int i = 0; i < heights.Length; ++i)
			{
				// Image formats hold 8 bits per height, so reopening keeps only the high byte, for
				// example 0x1234 comes back as 0x1200.
				Assert.Equal(heights[i] & 0xFF00, opened.Raw[i]);
			}
			// Index 5 is pixel (5, 0) in a map 16 wide, and its red channel is that height's high
			// byte.
			Assert.Equal(heights[5] >> 8, ((Bitmap)opened.HeightImage).GetPixel(5, 0).R);
			Assert.False(opened.IsDirty);
		}

		[Fact]
		public void EditMarksDirtyAndOnlyASaveToAKnownFormatClearsIt()
		{
			Document document = TestSupport.OpenRaw(TestSupport.Rough(8, 8), 8);
			string fileName = document.FileName;
			int changes = 0;
			// Two raises are expected at the end: one when the edit sets the flag and one when the
			// good save clears it, with none from the failed save.
			document.IsDirtyChanged += delegate { ++changes; };

			document.RawChanged(new ushort[64]);
			Assert.True(document.IsDirty);
			Assert.Equal(0, document.Raw[10]);

			string unknown = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			// An unknown extension throws before anything is written, and it leaves the file name
			// and the dirty flag as they were.
			Assert.Throws<InputErrorException>(() => document.SaveAs(unknown));
			Assert.False(File.Exists(unknown));
			Assert.Equal(fileName, document.FileName);
			Assert.True(document.IsDirty);

			// The upper-case extension is accepted, so the format is picked without regard to
			// case.
			string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".RAW");
			document.SaveAs(saved);
			Assert.Equal(saved, document.FileName);
			Assert.False(document.IsDirty);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void MapSettingsColourTheSlopeMapBySlopeAndDepth()
		{
			// A plateau at the left, a cliff, and low ground at the right
			ushort[] heights = new ushort[6 * 3];
			for (int i = 0; i < heights.Length; ++i)
			{
				// Columns 0 to 2 hold 40000 and columns 3 to 5 hold 0, so the drop between columns
				// 2 and 3 is the cliff.
				heights[i] = (ushort)(i % 6 < 3 ? 40000 : 0);
			}
			Document document = TestSupport.OpenRaw(heights, 6);
			Bitmap slope = (Bitmap)document.SlopeImage;
			Color flat = slope.GetPixel(0, 1);
			Assert.True(flat.G > flat.R && flat.G > flat.B);

			SlopeInfoForm form = new SlopeInfoForm();
			SlopeMapSettings settings = new SlopeMapSettings();
			// Height 0 now stands for -100, which is below the default Depth2 of -50, so the right
			// side should take the deepest blue.
			settings.ElevMin = -100;
			settings.ElevMax = 700;
			form.Settings = settings;
			// The settings make the same round trip through the form's fields that the dialog
			// makes.
			document.SlopeSettings = form.Settings;

			// New settings redraw into the same bitmap, so a reference taken earlier, such as one
			// held by the view, shows the new colours.
			Assert.Same(slope, document.SlopeImage);
			Color steep = slope.GetPixel(2, 1);
			Color deep = slope.GetPixel(4, 1);
			Color shallow = slope.GetPixel(4, 0);
			Assert.True(steep.R > steep.G && steep.R > steep.B);
			Assert.True(deep.B > deep.R && deep.B > deep.G);
			// Every fourth pixel along a diagonal shows the slope instead of the depth
			Assert.True(shallow.G > shallow.B);
			Assert.Equal(40, document.SlopeSettings.Opacity);
			// The document keeps the form's freshly parsed object, not the instance that was
			// passed in.
			Assert.NotSame(settings, document.SlopeSettings);
		}

		[Fact]
		public void ViewSlopeMapSwitchesBetweenGreyscaleAndSlopeMap()
		{
			using (MainForm form = new MainForm())
			{
				Document document = TestSupport.OpenRaw(TestSupport.Rough(8, 8), 8);
				TestSupport.Set(form, "_document", document);
				ImageViewControl view = TestSupport.Get<ImageViewControl>(form, "imageView");

				// The handler is called directly with a null sender, and a second call toggles the
				// view back to the greyscale image.
				TestSupport.Call(form, "menuItemViewSlope_Click", null, EventArgs.Empty);
				Assert.Same(document.SlopeImage, view.Image);
				Assert.True(TestSupport.Get<ToolStripMenuItem>(form, "menuItemViewSlope").Checked);

				TestSupport.Call(form, "menuItemViewSlope_Click", null, EventArgs.Empty);
				Assert.Same(document.HeightImage, view.Image);
			}
		}
	}
}
