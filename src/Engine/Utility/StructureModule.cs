using UnityEngine;
using settings;
using world;

namespace Engine.Utility
{
	/// <summary>
	/// A structure's footprint on the world grid: its template's Size cells, of its PathType, are
	/// taken where it stands when it starts and given back when it goes.
	/// </summary>
	public class StructureModule : MonoBehaviour
	{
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
			ObjectTemplate template = GetComponent<StoredDataModule>().getTemplate();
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
