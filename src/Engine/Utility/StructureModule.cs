using UnityEngine;
using settings;
using world;

namespace Engine.Utility
{
	/// <summary>
	/// A structure's footprint on the world grid, at home and on the target's base in a fight: its
	/// template's Size cells, of its PathType, are taken where it stands when it starts and given back
	/// when it goes.
	/// </summary>
	public class StructureModule : MonoBehaviour
	{
		// The template the factory names: an away structure has no stored data to read it from.
		string m_templateName;

		void SetTemplateName(string templateName)
		{
			m_templateName = templateName;
		}

		protected virtual void Start()
		{
			addToWorld(true, transform.position);
		}

		protected virtual void OnDestroy()
		{
			addToWorld(false, transform.position);
		}

		protected virtual void addToWorld(bool add, Vector3 pos)
		{
			// The grid goes with the scene; a structure torn down after it has nothing to give back.
			if (WorldGrid.instance == null)
			{
				return;
			}
			ObjectTemplate template = m_templateName != null ? ObjectTemplate.Templates[m_templateName] : GetComponent<StoredDataModule>().getTemplate();
			if (add)
			{
				WorldGrid.instance.Register(gameObject.GetInstanceID(), (int)pos.x, (int)pos.z, template.Size, template.PathType);
			}
			else
			{
				WorldGrid.instance.Unregister(gameObject.GetInstanceID(), (int)pos.x, (int)pos.z, template.Size, template.PathType);
			}
		}
	}

	/// <summary>
	/// What a ray hit; the structures' files name it and read nothing of it yet.
	/// </summary>
	public struct RayHitInfo
	{
	}
}
