/*
 * Placeholder for the tool buttons' images: the original art is missing, so each one is a blank
 * 16x16 bitmap. It stands in for a designer-generated resource class.
 */
using System.Drawing;

namespace HeightMapTweak.Properties
{
	internal static class Resources
	{
		/// <summary>
		/// Image of the lasso tool's button; blank.
		/// </summary>
		internal static Bitmap lasso
		{
			get { return new Bitmap(16, 16); }
		}

		/// <summary>
		/// Image of the rectangle select tool's button; blank.
		/// </summary>
		internal static Bitmap select
		{
			get { return new Bitmap(16, 16); }
		}
	}
}
