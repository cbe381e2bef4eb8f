/*
 * Lets the user draw a freehand outline on the image view and fills it into the shared selection
 * mask. Connect and Disconnect attach and detach the tool exactly as the rectangle tool does. A
 * left press starts a fresh point list, and each move appends an image-relative point, or replaces
 * the last one when the new point continues a straight line. Releasing with enough points converts
 * them to image pixels by ImageScale and fills the polygon with the same Shift and Ctrl rules.
 * Paint draws the growing outline as dark and dashed white lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HeightMapTweak
{
	/// <summary>
	/// A Selection tool which allows the user to draw a freehand shape and make a selection from that shape.
	/// </summary>
	class LassoTool : ITool, IInputEventSubscriber
	{
		/// <summary>
		/// Outlines with fewer points are discarded. Because collinear points merge, a perfectly
		/// straight drag keeps only 2 points and never selects.
		/// </summary>
		const int MinPointCount = 4;

		ImageViewControl _parent;
		SelectionArea _selectionArea;

		ToolStripLabel _statusLabel;

		/// <summary>
		/// View pixels with the image origin and scroll offset removed, so they stay attached to
		/// the image while scrolling.
		/// </summary>
		List<Point> _points = new List<Point>();

		public LassoTool(ImageViewControl parent, SelectionArea selectionArea, ToolStripLabel statusLabel)
		{
			_parent = parent;
			_selectionArea = selectionArea;
			_statusLabel = statusLabel;
		}

		public event EventHandler SelectionFinished;
		
		bool _dragging = false;
		/// <summary>
		/// _lastTransPoint is image-relative and is compared against new points. _lastClientPoint
		/// is raw client coordinates, used only to bound repaints.
		/// </summary>
		Point _lastTransPoint;
		Point _lastClientPoint;

		#region ITool Members

		public void Connect()
		{
			_parent.Paint += new PaintEventHandler(parent_Paint);

			_parent.InputPushSubscriber(this);

			_statusLabel.Text = "Left click and drag to select an area.  Hold SHIFT to add to the selection.  Hold CTRL to subtract from the selection.";
		}

		public void Disconnect()
		{
			_parent.Paint -= new PaintEventHandler(parent_Paint);

			_parent.InputPopSubscriber();

			_statusLabel.Text = "Ready";
		}

		/// <summary>
		/// Registers an area of the ImageViewControl's client canvas to be repainted
		/// This is only guaranteed to be the modified area (but might be the entire canvas)
		/// </summary>
		void InvalidateArea(Point cp1, Point cp2)
		{
			int x1 = Math.Min(cp1.X, cp2.X);
			int y1 = Math.Min(cp1.Y, cp2.Y);
			int w = Math.Max(cp1.X, cp2.X) - x1;
			int h = Math.Max(cp1.Y, cp2.Y) - y1;

			// Inflate rectangle to account for rendering artifacts
			x1 -= 2;
			y1 -= 2;
			w += 4;
			h += 4;

			// Clip to client area
			if (x1 < 0)
			{
				x1 = 0;
			}
			if (y1 < 0)
			{
				y1 = 0;
			}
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
				_parent.Capture = true;
				// Each press discards any earlier outline, so a lasso is always drawn in one
				// stroke.
				_points.Clear();
				Point origin = _parent.GetImageOrigin();
				Point scrollOffset = _parent.CustomScrollPosition;
				_lastTransPoint = new Point(e.X - origin.X - scrollOffset.X, e.Y - origin.Y - scrollOffset.Y);
				_lastClientPoint = e.Location;
				_points.Add(_lastTransPoint);
				InvalidateArea(_lastClientPoint, _lastClientPoint);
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

					// Make the selection
					if (_points.Count >= MinPointCount)
					{
						MakeSelectionArea();
						if (SelectionFinished != null)
						{
							SelectionFinished(this, EventArgs.Empty);
						}
						_parent.Invalidate();
					}
					else
					{
						// Hide selection drag accents
						_points.Clear();
						_parent.Invalidate();
					}

					_dragging = false;
				}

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
				Point newTransPoint = new Point(e.X - origin.X - scrollOffset.X, e.Y - origin.Y - scrollOffset.Y);

				// Both positions must change, since scrolling can move one without the other.
				if (e.Location != _lastClientPoint && newTransPoint != _lastTransPoint)
				{
					// If our last three points are in a straight line, just edit the 'end' point instead
					// of adding another point in the middle of the line

					bool continuesLine = false;
					// The two segments are collinear when their cross product is zero. With
					// p0=(0,0), p1=(2,2) and a new point (5,5), 2*3 equals 3*2, so p1 is moved to
					// (5,5) instead of adding a point.
					if (_points.Count > 1)
					{
						Point p0 = _points[_points.Count - 2];
						Point p1 = _points[_points.Count - 1];
						int x01 = p1.X - p0.X;
						int x12 = newTransPoint.X - p1.X;
						int y01 = p1.Y - p0.Y;
						int y12 = newTransPoint.Y - p1.Y;
						continuesLine = (x01 * y12 == x12 * y01);
					}

					if (continuesLine)
					{
						_points[_points.Count - 1] = newTransPoint;
					}
					else
					{
						_points.Add(newTransPoint);
					}

					// Invalidate both points
					InvalidateArea(e.Location, _lastClientPoint);
					
					_lastClientPoint = e.Location;
					_lastTransPoint = newTransPoint;
				}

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

		void parent_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Point origin = _parent.GetImageOrigin();
			Point scrollOffset = _parent.CustomScrollPosition;


			// Draw the selection accent
			// A single point has no line to draw, so the accent appears from the second point
			// onwards.
			if (_points.Count > 1)
			{
				// Draw a series of connected lines between all of our points

				GraphicsPath gp = new GraphicsPath();

				// Translate client-relative to screen-relative
				Point[] points = _points.ToArray();
				for (int i = 0; i < points.Length; ++i)
				{
					// Adds back the origin and scroll offset to turn the stored image-relative
					// points into client positions.
					points[i] = new Point(points[i].X + origin.X + scrollOffset.X, points[i].Y + origin.Y + scrollOffset.Y);
				}

				gp.AddLines(points);
				// While dragging the path stays open. Otherwise CloseFigure joins the last point
				// back to the first.
				if (!_dragging)
				{
					gp.CloseFigure();
				}

				e.Graphics.DrawPath(SystemPens.WindowText, gp);

				Pen p = new Pen(Color.White, 1.0f);
				p.DashStyle = DashStyle.Dash;

				e.Graphics.DrawPath(p, gp);

				p.Dispose();
				gp.Dispose();
			}
		}

		/// <summary>
		/// Makes the selectionArea in the parent ImageViewControl from the closed polygon defined by _points[]
		/// </summary>
		void MakeSelectionArea()
		{
			GraphicsPath gp = new GraphicsPath();

			Graphics g = _selectionArea.BeginSelect();

			float scale = _parent.ImageScale;

			PointF[] points = new PointF[_points.Count];
			for (int i = 0; i < points.Length; ++i)
			{
				// Same percentage scaling as the rectangle tool. At a scale of 50, point (10,20)
				// becomes (20,40) in image pixels.
				points[i] = new PointF(_points[i].X * 100.0f / scale, _points[i].Y * 100.0f / scale);
			}

			gp.AddLines(points);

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

			// FillPath treats the open polyline as closed, joining the last point to the first.
			g.FillPath(brush, gp);
			brush.Dispose();

			gp.Dispose();

			_selectionArea.EndSelect(g);
			// Clearing here means Paint draws no outline after a successful selection.
			_points.Clear();
		}
	}
}
