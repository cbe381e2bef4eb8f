namespace HeightMapTweak
{
	/// <summary>
	/// Specifies the method of modifying the selection area
	/// </summary>
	public enum ModifySelectionStyle
	{
		/// <summary>
		/// Modify all values inside or touching the selection area.
		/// </summary>
		Inside,
		/// <summary>
		/// Modify all values outside or touching the selection area.
		/// </summary>
		Outside,
		/// <summary>
		/// Modify all values inside the selection area (including touching values) by a positive amount,
		/// and modify all values outside the area by a negative amount.
		/// </summary>
		HalfAndHalf,
		/// <summary>
		/// Modify all values inside or touching the selection area, but limit the minumum value to be the
		/// minimum value inside the area.
		/// </summary>
		Grow,
		/// <summary>
		/// Modify all values inside or touching the selection area, but limit the maximum value to be the
		/// maximum value inside the area.
		/// </summary>
		Shrink
	}

}
