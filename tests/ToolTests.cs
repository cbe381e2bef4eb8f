/*
 * Tests of the Tools menu: the Gaussian convolution, each tool dialog run through its preview and
 * OK within the selection, the selection's blend of the result, and a wrong field and Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HeightMapTweak
{
	public class ToolTests
	{
		[Fact]
		public void GaussianSpreadsASpikeKeepsFlatGroundAndStaysInBounds()
		{
			// A 21 by 21 flat field of 1000 with one spike of 51000 at its centre (10, 10).
			ushort[] source = new ushort[21 * 21];
			for (int i = 0; i < source.Length; ++i)
			{
				source[i] = 1000;
			}
			source[10 * 21 + 10] = 51000;
			ushort[] dest = new ushort[source.Length];

			// The area covers columns 5 to 20 in every row, and the mask is null.
			Convolution2D.MakeGaussian(3).Apply(source, dest, new Size(21, 21), new Rectangle(5, 0, 16, 21), null);

			Assert.InRange(dest[10 * 21 + 10], 1001, 50999);
			Assert.InRange(dest[10 * 21 + 11], 1001, 50999);
			// The far corner stays exactly 1000, so flat ground is kept even at the border.
			Assert.Equal(1000, dest[20 * 21 + 20]);
			Assert.Equal(1000, dest[0 * 21 + 5]);
			// Column 4 lies outside the area, so dest there keeps its initial 0.
			Assert.Equal(0, dest[10 * 21 + 4]);
		}

		static ToolForm MakeTool(string name, Document document, SelectionArea selection)
		{
			// With a Windows Forms context, work the tool posts back to this thread runs when
			// PumpUntil pumps messages.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			Type type = typeof(ToolForm).Assembly.GetType("HeightMapTweak." + name);
			// The tool is found by name in ToolForm's assembly and built with (document,
			// selection).
			return (ToolForm)Activator.CreateInstance(type, document, selection);
		}

		[Theory]
		[InlineData("GaussianBlurForm")]
		[InlineData("TurbulenceForm")]
		[InlineData("NoiseForm")]
		[InlineData("StretchSlopeForm")]
		public void ToolChangesHeightsInsideTheSelectionOnly(string name)
		{
			ushort[] heights = TestSupport.Rough(64, 64);
			Document document = TestSupport.OpenRaw(heights, 64);
			ImageViewControl view = new ImageViewControl();
			view.SetImage(document.HeightImage);
			SelectionArea selection = new SelectionArea(view);
			TestSupport.Select(selection, new Rectangle(16, 16, 32, 32));

			using (ToolForm form = MakeTool(name, document, selection))
			{
				form.Show();
				Button ok = TestSupport.Get<Button>(form, "btnOK");
				// OK only becomes enabled after the preview is ready, so the test waits for it.
				TestSupport.PumpUntil(() => ok.Enabled);
				ok.PerformClick();
				Assert.Equal(DialogResult.OK, form.DialogResult);
			}

			Assert.True(document.IsDirty);
			int changed = 0;
			for (int i = 0; i < heights.Length; ++i)
			{
				// Pixels outside the 32 by 32 selection must be unchanged, and more than 100 of
				// the 1024 inside must differ.
				if (new Rectangle(16, 16, 32, 32).Contains(i % 64, i / 64))
				{
					changed += document.Raw[i] != heights[i] ? 1 : 0;
				}
				else
				{
					Assert.Equal(heights[i], document.Raw[i]);
				}
			}
			Assert.True(changed > 100);
		}

		[Fact]
		public void MaskBlendsTheResultByTheSelectionWeight()
		{
			ushort[] source = { 1000, 1000, 1000 };
			ushort[] preview = { 2020, 2020, 2020 };
			MethodInfo applyMask = typeof(ToolForm).GetMethod("ApplyMask", BindingFlags.Static | BindingFlags.NonPublic);

			// The blend is written into preview: weight 128 gives 1000 + (2020 - 1000) * 128 / 255
			// = 1000 + 512 = 1512, weight 0 keeps the source and 255 keeps the preview.
			applyMask.Invoke(null, new object[] { source, preview, new byte[] { 0, 128, 255 } });

			Assert.Equal(new ushort[] { 1000, 1512, 2020 }, preview);
		}

		[Fact]
		public void WrongFieldDisablesOkAndCancelChangesNothing()
		{
			Document document = TestSupport.OpenRaw(TestSupport.Rough(32, 32), 32);
			// A copy of the heights lets the test show afterwards that Cancel left them untouched.
			ushort[] before = (ushort[])document.Raw.Clone();
			ImageViewControl view = new ImageViewControl();
			view.SetImage(document.HeightImage);

			using (ToolForm form = MakeTool("GaussianBlurForm", document, new SelectionArea(view)))
			{
				form.Show();
				Button ok = TestSupport.Get<Button>(form, "btnOK");
				TestSupport.PumpUntil(() => ok.Enabled);
				TestSupport.Get<TextBox>(form, "txtBlur").Text = "x";
				// A value that does not parse disables OK at once, without pumping.
				Assert.False(ok.Enabled);
				TestSupport.Get<TextBox>(form, "txtBlur").Text = "5";
				// A valid value enables OK again only after a new preview.
				TestSupport.PumpUntil(() => ok.Enabled);
				TestSupport.Get<Button>(form, "btnCancel").PerformClick();
				Assert.Equal(DialogResult.Cancel, form.DialogResult);
			}

			Assert.False(document.IsDirty);
			Assert.Equal(before, document.Raw);
		}
	}
}
