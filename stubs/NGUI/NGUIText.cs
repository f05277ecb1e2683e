// Stand-in for the NGUI UI library: NGUIText, the text layout settings; here its alignment values.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified
	}
}
