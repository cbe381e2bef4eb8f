/*
 * Lets the user drag out a rectangle on the image view and turns it into a selection mask. Connect
 * hooks the view's Paint event and pushes this tool onto its input stack, and Disconnect undoes
 * both. A left press starts the drag, moves update the end point and repaint a dashed outline, and
 * the release writes the rectangle into the shared SelectionArea before raising SelectionFinished.
 * Drag points are kept in view pixels relative to the image origin, and they are scaled into image
 * pixels only when the mask is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HeightMapTweak
{
	class SelectTool : ITool, IInputEventSubscriber
	{
		ImageViewControl _parent;
		SelectionArea _selectionArea;

		/// <summary>
		/// True only between a left button press and its release. _dragStart and _dragEnd are view
		/// pixels with the image origin and scroll offset subtracted, so they stay fixed to the
		/// image while scrolling.
		/// </summary>
		bool _dragging = false;
		Point _dragStart;
		Point _dragEnd;

		ToolStripLabel _statusLabel;

		public event EventHandler SelectionFinished;

		public SelectTool(ImageViewControl parent, SelectionArea selectionArea, ToolStripLabel statusLabel)
		{
			_parent = parent;
			_selectionArea = selectionArea;
			_statusLabel = statusLabel;
		}

		#region ITool Members

		/// <summary>
		/// Must be paired with Disconnect, which reverses both the Paint hook and the subscriber
		/// push.
		/// </summary>
		public void Connect()
		{
			_parent.Paint += new PaintEventHandler(parent_Paint);

			_parent.InputPushSubscriber(this);

			_statusLabel.Text = "Left click and drag to select an area.  Hold SHIFT to add to the selection.  Hold CTRL to subtract from the selection.";
		}

		public void Disconnect()
		{
			// Removing a new delegate instance works because delegates with the same target and
			// method compare equal.
			_parent.Paint -= new PaintEventHandler(parent_Paint);

			_parent.InputPopSubscriber();

			_statusLabel.Text = "Ready";
		}

		void parent_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Point origin = _parent.GetImageOrigin();
			Point scrollOffset = _parent.CustomScrollPosition;

			// Draw the selection accent
			if (_dragging && _dragStart != _dragEnd)
			{
				// Normalising gives a positive size for any drag direction. For example, start
				// (30,10) and end (10,40) give x1=10, y1=10, w=20, h=30.
				int x1 = Math.Min(_dragStart.X, _dragEnd.X);
				int y1 = Math.Min(_dragStart.Y, _dragEnd.Y);
				int w = Math.Max(_dragStart.X, _dragEnd.X) - x1;
				int h = Math.Max(_dragStart.Y, _dragEnd.Y) - y1;

				// Translate client-relative to screen-relative
				x1 += origin.X + scrollOffset.X;
				y1 += origin.Y + scrollOffset.Y;

				// A dashed white pen drawn over a solid WindowText line keeps the outline visible
				// on both light and dark terrain.
				Pen p = new Pen(Color.White, 1.0f);
				p.DashStyle = DashStyle.Dash;

				// draw black rectangle
				e.Graphics.DrawRectangle(SystemPens.WindowText, new Rectangle(x1, y1, w, h));

				e.Graphics.DrawRectangle(p, new Rectangle(x1, y1, w, h));

				p.Dispose();
			}
		}

		/// <summary>
		/// Registers an area of the ImageViewControl's client canvas to be repainted
		/// This is only guaranteed to be the modified area (but might be the entire canvas)
		/// </summary>
		void InvalidateArea()
		{
			// Builds the rectangle from the current _dragStart and _dragEnd, so callers must set
			// those before calling.
			Point origin = _parent.GetImageOrigin();
			Point scrollOffset = _parent.CustomScrollPosition;
			int x1 = Math.Min(_dragStart.X, _dragEnd.X);
			int y1 = Math.Min(_dragStart.Y, _dragEnd.Y);
			int w = Math.Max(_dragStart.X, _dragEnd.X) - x1;
			int h = Math.Max(_dragStart.Y, _dragEnd.Y) - y1;

			// Translate client-relative to screen-relative
			x1 += origin.X + scrollOffset.X;
			y1 += origin.Y + scrollOffset.Y;

			// Inflate rectangle to account for rendering artifacts
			x1 -= 2;
			y1 -= 2;
			w += 4;
			h += 4;

			// Clip to client area
			if (w + x1 > _parent.Width)
			{
				w = _parent.Width - x1;
			}
			if (h + y1 > _parent.Height)
			{
				h = _parent.Height - y1;
			}

			_parent.Invalidate(new Rectangle(x1, y1, w, h));
		}

		#endregion

		#region IInputEventSubscriber Members

		public bool OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				_dragging = true;
				// Capture keeps move and up events arriving even after the cursor leaves the
				// control mid-drag.
				_parent.Capture = true;
				Point origin = _parent.GetImageOrigin();
				Point scrollOffset = _parent.CustomScrollPosition;
				// Both ends start equal, so Paint draws nothing until the mouse actually moves.
				_dragStart = _dragEnd = new Point(e.X - origin.X - scrollOffset.X, e.Y - origin.Y - scrollOffset.Y);
				InvalidateArea();

				return true;
			}

			return false;
		}

		public bool OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (_dragging)
				{
					_parent.Capture = false;

					// A click without movement leaves the existing selection untouched and only
					// clears the accent.
					if (_dragStart != _dragEnd)
					{
						// Make the selection
						MakeSelectionArea();
						
						// Raised only after the mask has been written, so handlers see the new
						// selection.
						if (SelectionFinished != null)
						{
							SelectionFinished(this, EventArgs.Empty);
						}

						// Hide selection drag accents
						_parent.Invalidate();
					}
					else
					{
						_parent.Invalidate();
					}

					_dragging = false;
				}

				// Returns true for every left-button release, even when no drag was in progress.
				return true;
			}

			return false;
		}

		public bool OnMouseEnter(EventArgs e)
		{
			return false;
		}

		public bool OnMouseLeave(EventArgs e)
		{
			return false;
		}

		public bool OnMouseMove(MouseEventArgs e)
		{
			if (_dragging)
			{
				Point origin = _parent.GetImageOrigin();
				Point scrollOffset = _parent.CustomScrollPosition;
				Point newPoint = new Point(e.X - origin.X - scrollOffset.X, e.Y - origin.Y - scrollOffset.Y);

				// Invalidate both points
				InvalidateArea();
				_dragEnd = newPoint;
				InvalidateArea();

				return true;
			}

			return false;
		}

		public bool OnMouseClick(MouseEventArgs e)
		{
			return false;
		}

		public bool OnMouseDoubleClick(EventArgs e)
		{
			return false;
		}

		public bool OnMouseWheel(MouseEventArgs e)
		{
			return false;
		}

		public bool OnKeyDown(KeyEventArgs e)
		{
			return false;
		}

		#endregion

		/// <summary>
		/// Makes the selectionArea in the parent ImageViewControl from the selection defined by dragStart/dragEnd
		/// </summary>
		void MakeSelectionArea()
		{
			Graphics g = _selectionArea.BeginSelect();

			float scale = _parent.ImageScale;

			PointF ds = _dragStart; // drag start
			PointF de = _dragEnd;   // drag end

			// Determine the modification mode
			Keys modifierKeys = Control.ModifierKeys & Keys.Modifiers;

			// Clear the selection area, making it a completely opaque black
			if ((modifierKeys & (Keys.Shift | Keys.Control)) == Keys.None)
			{
				g.Clear(Color.Black);
			}

			Brush brush;
			if ((modifierKeys & Keys.Control) != Keys.None)
			{
				brush = new SolidBrush(Color.Black);
			}
			else
			{
				brush = new SolidBrush(Color.Red);
			}

			// Normalize selection area onto the image size

			// Translate from client-relative to image-relative
			ds = new PointF(ds.X * 100.0f / scale, ds.Y * 100.0f / scale);
			de = new PointF(de.X * 100.0f / scale, de.Y * 100.0f / scale);

			// Calculate rect
			float x = Math.Min(ds.X, de.X);
			float y = Math.Min(ds.Y, de.Y);
			float w = Math.Max(ds.X, de.X) - x;
			float h = Math.Max(ds.Y, de.Y) - y;

			g.FillRectangle(brush, x, y, w, h);
			brush.Dispose();
			
			// Hands back the Graphics obtained from BeginSelect, completing the pair that must
			// wrap every mask edit.
			_selectionArea.EndSelect(g);
		}
	}
}
