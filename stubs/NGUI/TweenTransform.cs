// Stand-in for the NGUI UI library: TweenTransform, which moves its object from one transform's place
// and rotation to another's.
using UnityEngine;

public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null)
		{
			return;
		}
		Vector3 p = from != null ? from.position : transform.position;
		Quaternion r = from != null ? from.rotation : transform.rotation;
		transform.position = Vector3.Lerp(p, to.position, factor);
		transform.rotation = Quaternion.Slerp(r, to.rotation, factor);
	}
}
