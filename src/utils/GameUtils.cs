using System.Collections.Generic;
using UnityEngine;
using settings;

namespace utils
{
	/// <summary>
	/// Helpers of the game's own: range rings on the ground, the portraits of the rigs a component
	/// is limited to, and showing a structure of the base.
	/// </summary>
	public class GameUtils
	{
		private const string CIRCLE_MATERIAL = "UI/3D/Materials/GenericHint";
		private const string LIMIT_PORTRAIT = "UI/Prefabs/LimitPortrait";
		private const float CIRCLE_HEIGHT = 0.05f;

		/// <summary>
		/// A thin ring of that radius on the ground under the parent.
		/// </summary>
		public static GameObject CreateCircle(Transform parent, float radius)
		{
			return CreateCircle(parent, radius, 0.2f, 0, 1, 64, CIRCLE_MATERIAL);
		}

		/// <summary>
		/// A ring of that radius and width on the ground under the parent, made of segments
		/// quads, with the material of that URL (its render queue moved by renderQueueOffset) and
		/// its texture repeated uvTiles times around the ring.
		/// </summary>
		public static GameObject CreateCircle(Transform parent, float radius, float width, int renderQueueOffset, int uvTiles, int segments, string material)
		{
			segments = Mathf.Max(3, segments);
			float inner = Mathf.Max(0f, radius - width * 0.5f);
			float outer = radius + width * 0.5f;

			Vector3[] vertices = new Vector3[(segments + 1) * 2];
			Vector2[] uv = new Vector2[vertices.Length];
			int[] indices = new int[segments * 6];
			for (int i = 0; i <= segments; ++i)
			{
				float angle = (float)i / segments * Mathf.PI * 2f;
				Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
				vertices[i * 2] = direction * inner;
				vertices[i * 2 + 1] = direction * outer;
				float u = (float)i / segments * uvTiles;
				uv[i * 2] = new Vector2(u, 0f);
				uv[i * 2 + 1] = new Vector2(u, 1f);
				if (i < segments)
				{
					int v = i * 2;
					int t = i * 6;
					indices[t] = v;
					indices[t + 1] = v + 1;
					indices[t + 2] = v + 3;
					indices[t + 3] = v;
					indices[t + 4] = v + 3;
					indices[t + 5] = v + 2;
				}
			}
			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.SetIndices(indices, MeshTopology.Triangles, 0);

			GameObject circle = new GameObject("Circle");
			circle.transform.parent = parent;
			circle.transform.localPosition = new Vector3(0f, CIRCLE_HEIGHT, 0f);
			circle.transform.localRotation = Quaternion.identity;
			circle.AddComponent<MeshFilter>().mesh = mesh;
			MeshRenderer renderer = circle.AddComponent<MeshRenderer>();
			Material shared = MaterialCache.getMaterial(material);
			if (shared != null)
			{
				Material own = new Material(shared);
				own.renderQueue += renderQueueOffset;
				renderer.material = own;
			}
			return circle;
		}

		/// <summary>
		/// Fills the table with a portrait for each rig the component is limited to (LimitUse);
		/// a component for every rig leaves the table empty and hidden.
		/// </summary>
		public static void addLimitPortraits(Transform table, ComponentTemplate template)
		{
			for (int i = table.childCount - 1; i >= 0; --i)
			{
				Object.Destroy(table.GetChild(i).gameObject);
			}
			bool limited = template != null && template.LimitUse != null && template.LimitUse.Length > 0;
			table.gameObject.SetActive(limited);
			if (!limited)
			{
				return;
			}
			GameObject prefab = TemplateCache.getTemplate(LIMIT_PORTRAIT);
			foreach (string mechId in template.LimitUse)
			{
				MechTemplate mech;
				if (prefab == null || !MechTemplate.Templates.TryGetValue(mechId, out mech))
				{
					continue;
				}
				GameObject portrait = NGUITools.AddChild(table.gameObject, prefab);
				portrait.name = mechId;
				UISprite sprite = portrait.GetComponentInChildren<UISprite>();
				if (sprite != null)
				{
					sprite.spriteName = mech.Icon;
				}
			}
			UITable uiTable = table.GetComponent<UITable>();
			if (uiTable != null)
			{
				uiTable.Reposition();
			}
		}

		/// <summary>
		/// Points at the player's structure of that template (or of its upgrade chain) in the base:
		/// selects it (OnObjectSelected's data: selecting) and opens its menu as a tap does, which
		/// offers the action named by menu; false when the base has none.
		/// </summary>
		public static bool showObject(ObjectTemplate template, string menu)
		{
			if (template == null)
			{
				return false;
			}
			GameObject obj = Engine.ObjectManager.instance.getObject(template.Id, true);
			if (obj == null || world.WorldDispatcher.instance == null || world.WorldDispatcher.instance.OnObjectSelected == null)
			{
				return false;
			}
			world.WorldDispatcher.instance.OnObjectSelected(obj.GetInstanceID(), true);
			obj.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			return true;
		}
	}
}
