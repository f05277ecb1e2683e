/// <summary>
/// Declares an empty internal class with only a public parameterless constructor.
/// </summary>
internal class EmptyMarker
{
	public EmptyMarker()
	{
	}
}
