namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Classic is the default: only the six-sided packs set a category.
	/// </summary>
	public enum PackCategory
	{
		Classic = 0,
		SixSides,
	}
}
