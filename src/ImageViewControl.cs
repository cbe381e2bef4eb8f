/*
 * Shows one image scaled by ImageScale percent, centred when it is smaller than the control and
 * scrollable when it is larger. The image is painted first and the Paint event is raised after it,
 * so the tools and the selection draw on top. Mouse and key events go to the subscriber on top of
 * a stack, which is how the active tool receives its input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HeightMapTweak
{
	public class ImageViewControl : ScrollableControl
	{
		Image _image = null;
		int _imageScale = 100;
		Stack<IInputEventSubscriber> _subscribers = new Stack<IInputEventSubscriber>();

		public ImageViewControl()
		{
			this.AutoScroll = true;
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
		}

		/// <summary>
		/// The image shown, or null when none is.
		/// </summary>
		public Image Image
		{
			get { return _image; }
		}

		/// <summary>
		/// Size at which the image is shown, in percent of its own size.
		/// </summary>
		public int ImageScale
		{
			get { return _imageScale; }
			set
			{
				_imageScale = value;
				UpdateScrollSize();
			}
		}

		/// <summary>
		/// The scroll offset to add to the image origin; zero or negative, like AutoScrollPosition.
		/// </summary>
		public Point CustomScrollPosition
		{
			get { return this.AutoScrollPosition; }
		}

		/// <summary>
		/// Shows the given image, or none for null.
		/// </summary>
		public void SetImage(Image image)
		{
			_image = image;
			UpdateScrollSize();
		}

		/// <summary>
		/// The image's size on the screen, after scaling.
		/// </summary>
		Size ScaledImageSize
		{
			get
			{
				if (_image == null)
				{
					return Size.Empty;
				}
				return new Size(_image.Width * _imageScale / 100, _image.Height * _imageScale / 100);
			}
		}

		/// <summary>
		/// Where the image's top-left corner is drawn in client coordinates, before scrolling.
		/// </summary>
		public Point GetImageOrigin()
		{
			Size scaled = this.ScaledImageSize;
			Size client = this.ClientSize;
			return new Point(Math.Max(0, (client.Width - scaled.Width) / 2), Math.Max(0, (client.Height - scaled.Height) / 2));
		}

		/// <summary>
		/// The control's client rectangle that the image covers, scroll position included.
		/// </summary>
		public Rectangle GetImageRectangle()
		{
			Point origin = GetImageOrigin();
			Point scroll = this.CustomScrollPosition;
			return new Rectangle(new Point(origin.X + scroll.X, origin.Y + scroll.Y), this.ScaledImageSize);
		}

		public void InputPushSubscriber(IInputEventSubscriber subscriber)
		{
			_subscribers.Push(subscriber);
		}

		public void InputPopSubscriber()
		{
			_subscribers.Pop();
		}

		void UpdateScrollSize()
		{
			this.AutoScrollMinSize = this.ScaledImageSize;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (_image != null)
			{
				e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				e.Graphics.DrawImage(_image, GetImageRectangle());
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// The subscriber that receives input, or null when the stack is empty.
		/// </summary>
		IInputEventSubscriber Subscriber
		{
			get { return _subscribers.Count > 0 ? _subscribers.Peek() : null; }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			if (Subscriber != null)
			{
				Subscriber.OnMouseDown(e);
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseUp(e);
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseEnter(e);
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseLeave(e);
			}
			base.OnMouseLeave(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseMove(e);
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseClick(e);
			}
			base.OnMouseClick(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseDoubleClick(e);
			}
			base.OnMouseDoubleClick(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnMouseWheel(e);
			}
			base.OnMouseWheel(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (Subscriber != null)
			{
				Subscriber.OnKeyDown(e);
			}
			base.OnKeyDown(e);
		}
	}
}
