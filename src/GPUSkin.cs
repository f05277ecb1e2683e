using UnityEngine;

/// <summary>
/// Skins a unit's mesh on the GPU from animation data baked per template (kept on disk by
/// GPUSkinManager under the template's name). A copy made for display turns it off (Active),
/// and then the mesh is left as the animation poses it.
/// </summary>
public class GPUSkin : MonoBehaviour
{
	private bool m_active = true;
	private string m_templateName;

	public bool Active
	{
		get { return m_active; }
		set
		{
			m_active = value;
			enabled = value;
		}
	}

	public string TemplateName
	{
		get { return m_templateName; }
	}

	/// <summary>
	/// The template whose baked animation data this skin uses.
	/// </summary>
	public void SetTemplateName(string templateName)
	{
		m_templateName = templateName;
	}
}
