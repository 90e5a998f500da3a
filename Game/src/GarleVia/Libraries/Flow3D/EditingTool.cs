namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Path is the default, so the editor places dots and draws paths until another tool is chosen.
	/// </summary>
	public enum EditingTool
	{
		Path = 0,
		Block,
		Bridge,
	}
}
