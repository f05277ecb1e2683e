// Stand-in for the NGUI UI library: tweens the alpha of the widget on the same object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value { get; set; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			Color c = widget.color;
			c.a = value;
			widget.color = c;
		}
	}
}
