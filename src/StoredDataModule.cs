using UnityEngine;

using settings;

/// <summary>
/// Carried by every structure of a base: the id of the template it was built from, which the world
/// serializer saves and the structure's states and menus look up.
/// </summary>
public class StoredDataModule : MonoBehaviour
{
	public string Template = null;

	/// <summary>
	/// The template of the structure; null while no template is set or when the config has none
	/// of that id.
	/// </summary>
	public ObjectTemplate getTemplate()
	{
		if (Template == null || !ObjectTemplate.Templates.ContainsKey(Template))
		{
			return null;
		}

		return ObjectTemplate.Templates[Template];
	}
}
