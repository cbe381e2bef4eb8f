/*
 * Tests of the selection: the rectangle and lasso tools as the view hands them the mouse, Grow,
 * Shrink and the three kinds of feathering, and Clear and opening another map in the main window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace HeightMapTweak
{
	public class SelectionTests
	{
		/// <summary>
		/// Builds a selection on the view and paints a filled square of side size with its top-left
		/// at (left, left), through the same BeginSelect/EndSelect path the tools use.
		/// </summary>
		static SelectionArea SelectSquare(ImageViewControl view, int left, int size)
		{
			SelectionArea selection = new SelectionArea(view);
			TestSupport.Select(selection, new Rectangle(left, left, size, size));
			return selection;
		}

		/// <summary>
		/// Reads the mask with a row stride of 100, so it only fits the 100 pixel wide images these
		/// tests use; 0 means unselected and 255 fully selected.
		/// </summary>
		static byte Weight(SelectionArea selection, int x, int y)
		{
			return selection.Selection[y * 100 + x];
		}

		[Fact]
		public void SelectToolSelectsTheDraggedRectangleInImagePixels()
		{
			// A 100 pixel image shown at 200% is centred in the 400 pixel view at (100, 100)
			TestView view = new TestView(100, 200);
			SelectionArea selection = new SelectionArea(view);
			SelectTool tool = new SelectTool(view, selection, new ToolStripStatusLabel());
			bool finished = false;
			// The flag proves the tool raised SelectionFinished once the mouse came up.
			tool.SelectionFinished += delegate { finished = true; };
			// Connect comes before the drag so the tool is listening when the view raises its
			// events.
			tool.Connect();

			// The drag runs up and to the left: (160, 200) maps to image (30, 50) and (120, 140)
			// to (10, 20), so the selection is the normalised 20 by 30 rectangle at (10, 20).
			view.Drag(new Point(160, 200), new Point(140, 170), new Point(120, 140));

			Assert.True(finished);
			Assert.True(selection.HasSelection);
			Assert.Equal(new Rectangle(10, 20, 20, 30), selection.Bounds);
			Assert.Equal(255, Weight(selection, 10, 20));
			// The right edge at x = 30 is exclusive, so that column stays unselected.
			Assert.Equal(0, Weight(selection, 30, 20));
		}

		[Fact]
		public void LassoToolSelectsTheDrawnOutline()
		{
			TestView view = new TestView(100, 100);
			SelectionArea selection = new SelectionArea(view);
			LassoTool tool = new LassoTool(view, selection, new ToolStripStatusLabel());
			bool finished = false;
			tool.SelectionFinished += delegate { finished = true; };
			tool.Connect();

			// The image's origin is (150, 150); the triangle is (10, 10), (90, 10), (10, 90)
			view.Drag(new Point(160, 160), new Point(200, 160), new Point(240, 160), new Point(160, 240), new Point(160, 162));

			Assert.True(finished);
			// The hypotenuse is the line x + y = 100, so (20, 20) and (60, 30) fall inside and
			// (60, 60) outside.
			Assert.Equal(255, Weight(selection, 20, 20));
			Assert.Equal(255, Weight(selection, 60, 30));
			Assert.Equal(0, Weight(selection, 60, 60));
		}

		[Fact]
		public void GrowAndShrinkMoveTheEdgeByTheAmount()
		{
			SelectionArea grown = SelectSquare(new TestView(100, 100), 40, 20);
			// The 20 pixel square from 40 to 60 grows by 5 on every side to span 35 to 65.
			grown.ModifySelection(5, ModifySelectionStyle.Grow);
			Assert.Equal(new Rectangle(35, 35, 30, 30), grown.Bounds);
			// (35, 64) is the grown square's bottom-left corner, and it is fully selected.
			Assert.Equal(255, Weight(grown, 35, 64));

			SelectionArea shrunk = SelectSquare(new TestView(100, 100), 40, 20);
			shrunk.ModifySelection(5, ModifySelectionStyle.Shrink);
			// Shrinking by 5 leaves 45 to 55; (45, 54) is again a corner pixel that stays fully
			// selected.
			Assert.Equal(new Rectangle(45, 45, 10, 10), shrunk.Bounds);
			Assert.Equal(255, Weight(shrunk, 45, 54));
		}

		[Fact]
		public void FeatherSoftensTheEdgeInsideOutsideOrAcrossIt()
		{
			SelectionArea inside = SelectSquare(new TestView(100, 100), 40, 20);
			inside.ModifySelection(4, ModifySelectionStyle.Inside);
			// Inside feathering softens the square's own edge column at x = 40 but leaves the
			// column outside at 0.
			Assert.InRange(Weight(inside, 40, 50), 1, 254);
			Assert.Equal(0, Weight(inside, 39, 50));
			Assert.Equal(255, Weight(inside, 50, 50));

			SelectionArea outside = SelectSquare(new TestView(100, 100), 40, 20);
			outside.ModifySelection(4, ModifySelectionStyle.Outside);
			// Outside feathering adds a soft band beyond the edge while the square's edge stays at
			// 255.
			Assert.InRange(Weight(outside, 39, 50), 1, 254);
			Assert.Equal(255, Weight(outside, 40, 50));

			SelectionArea half = SelectSquare(new TestView(100, 100), 40, 20);
			half.ModifySelection(4, ModifySelectionStyle.HalfAndHalf);
			// HalfAndHalf softens both sides, so the pixels just outside and just inside are both
			// partial.
			Assert.InRange(Weight(half, 39, 50), 1, 254);
			Assert.InRange(Weight(half, 40, 50), 1, 254);
		}

		[Fact]
		public void ClearAndOpeningAnotherMapLeaveNothingSelected()
		{
			using (MainForm form = new MainForm())
			{
				SelectionArea selection = TestSupport.Get<SelectionArea>(form, "_selectionArea");
				// The view needs an image before the selection mask has a size to paint into.
				TestSupport.Get<ImageViewControl>(form, "imageView").SetImage(new Bitmap(100, 100));
				TestSupport.Select(selection, new Rectangle(0, 0, 10, 10));
				// The menu's enabled states are refreshed here, so Clear is checked only after
				// this call.
				TestSupport.Call(form, "UpdateMenuStrip");
				ToolStripMenuItem clear = TestSupport.Get<ToolStripMenuItem>(form, "menuItemSelectionClear");
				Assert.True(clear.Enabled);

				// The click handler is invoked directly, with a null sender.
				TestSupport.Call(form, "menuItemSelectionClear_Click", null, EventArgs.Empty);
				Assert.False(selection.HasSelection);
				Assert.False(clear.Enabled);

				TestSupport.Select(selection, new Rectangle(0, 0, 10, 10));
				// After a fresh selection, closing the document must drop it as well.
				TestSupport.Call(form, "CloseDocument");
				Assert.False(selection.HasSelection);
			}
		}
	}
}
