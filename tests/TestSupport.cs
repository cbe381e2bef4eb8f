/*
 * What the tests share: raw files written from heights, a view whose mouse events a test can
 * raise, reflection on the forms' private parts, and a message pump for the tool previews.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeightMapTweak
{
	static class TestSupport
	{
		/// <summary>
		/// Writes the heights as a raw file and opens it as a document of the given width.
		/// </summary>
		public static Document OpenRaw(ushort[] heights, int width)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");
			byte[] bytes = new byte[heights.Length * 2];
			Buffer.BlockCopy(heights, 0, bytes, 0, bytes.Length);
			File.WriteAllBytes(path, bytes);
			return Document.FromRaw(path, new Size(width, heights.Length / width));
		}

		/// <summary>
		/// Heights that vary from pixel to pixel, so that every tool changes them.
		/// </summary>
		public static ushort[] Rough(int width, int height)
		{
			ushort[] heights = new ushort[width * height];
			for (int i = 0; i < heights.Length; ++i)
			{
				heights[i] = (ushort)((i % width) * 997 % 30000 + (i / width) * 131 % 20000 + 5000);
			}
			return heights;
		}

		/// <summary>
		/// Selects the area as the tools do, by painting it red on the mask.
		/// </summary>
		public static void Select(SelectionArea selection, Rectangle area)
		{
			Graphics g = selection.BeginSelect();
			g.FillRectangle(Brushes.Red, area);
			selection.EndSelect(g);
		}

		static FieldInfo Field(object target, string name)
		{
			Type t = target.GetType();
			while (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
			{
				t = t.BaseType;
			}
			return t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
		}

		public static T Get<T>(object target, string name)
		{
			return (T)Field(target, name).GetValue(target);
		}

		public static void Set(object target, string name, object value)
		{
			Field(target, name).SetValue(target, value);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}

		/// <summary>
		/// Runs the message loop until done holds, for at most 30 seconds.
		/// </summary>
		public static void PumpUntil(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			Assert.True(done());
		}
	}

	/// <summary>
	/// An image view whose mouse events a test raises as the window system would.
	/// </summary>
	public class TestView : ImageViewControl
	{
		public TestView(int imageSize, int scale)
		{
			Size = new Size(400, 400);
			ImageScale = scale;
			SetImage(new Bitmap(imageSize, imageSize));
		}

		public void Drag(params Point[] points)
		{
			OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, points[0].X, points[0].Y, 0));
			for (int i = 1; i < points.Length; ++i)
			{
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, points[i].X, points[i].Y, 0));
			}
			Point last = points[points.Length - 1];
			OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, last.X, last.Y, 0));
		}
	}
}
