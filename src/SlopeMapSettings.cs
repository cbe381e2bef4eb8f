/*
 * The settings that Document.WriteSlopeImage colours the slope map by: the elevations that heights
 * 0 and 65535 stand for, the slopes in degrees above which a pixel turns yellow or red, the depths
 * below zero that pick its shade of blue, and how opaque the colours are over the greyscale.
 */
namespace HeightMapTweak
{
	class SlopeMapSettings
	{
		/// <summary>
		/// Elevation of height 0, in the map's height units.
		/// </summary>
		public float ElevMin = 0.0f;
		/// <summary>
		/// Elevation of height 65535, in the map's height units.
		/// </summary>
		public float ElevMax = 800.0f;
		/// <summary>
		/// Slope in degrees above which a pixel is coloured yellow.
		/// </summary>
		public float Slope1 = 30.0f;
		/// <summary>
		/// Slope in degrees above which a pixel is coloured red.
		/// </summary>
		public float Slope2 = 45.0f;
		/// <summary>
		/// Depth below which an elevation under zero takes the middle blue.
		/// </summary>
		public float Depth1 = -10.0f;
		/// <summary>
		/// Depth below which an elevation under zero takes the deepest blue.
		/// </summary>
		public float Depth2 = -50.0f;
		/// <summary>
		/// Opacity of the colours over the greyscale, in percent from 0 to 100.
		/// </summary>
		public int Opacity = 40;
	}
}
