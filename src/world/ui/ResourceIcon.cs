/*
 * Places a collectable-resource marker above a parent object. The constructor picks a marker
 * prefab and its collect child from the index that CostUtils.nonZeroIndex returns for the resource
 * array. It then instantiates the marker under the parent and makes it face the camera; show
 * toggles it and dipose destroys it.
 */
using System;
using UnityEngine;

namespace world.ui
{
	public class ResourceIcon
	{
		private GameObject m_parent;
		private GameObject m_obj;

		public ResourceIcon(int[] resources, GameObject parent, float offset, EventDelegate.Callback func)
		{
			int i = utils.CostUtils.nonZeroIndex(resources);
			UnityEngine.Object template = null;
			string child = null;

			// Index 0 selects plasma, 1 credits and -1 the power cell; any other index falls back
			// to the credits marker.
			if (i == 0)
			{
				template = utils.TemplateCache.getTemplate("misc:Prefabs/PlasmaMarker");
				child = "Collect_Plasma";
			}
			else if (i == 1)
			{
				template = utils.TemplateCache.getTemplate("misc:Prefabs/CreditsMarker");
				child = "Collect_Credits";
			}
			else if (i == -1)
			{
				template = utils.TemplateCache.getTemplate("misc:Prefabs/PowerCellMarker");
				child = "Collect_PowerCell";
			}
			else
			{
				template = utils.TemplateCache.getTemplate("misc:Prefabs/CreditsMarker");
				child = "Collect_Credits";
			}

			// The marker sits at the parent's render height plus offset, e.g. 3.0 plus 0.5 gives
			// local y 3.5; the collect child is then shifted in world space by
			// BUILDING_ICON_OFFSET.
			float y = utils.UnityUtils.renderHeight(parent);
			y += offset;

			m_obj = (GameObject)UnityEngine.Object.Instantiate(template);
			utils.UnityUtils.SetTag(m_obj, "fx");
			rendering.FaceCamera faceCam = m_obj.AddComponent<rendering.FaceCamera>();
			faceCam.RotationParent = parent;
			m_obj.transform.parent = parent.transform;
			m_obj.transform.localPosition = new Vector3(0, y, 0);

			Transform collectTransform = utils.UnityUtils.getTransform(m_obj, child);
			Vector3 newPos = collectTransform.position;
			newPos += settings.ClientSettings.BUILDING_ICON_OFFSET;
			collectTransform.position = newPos;
		}

		public void show(bool val)
		{
			m_obj.SetActive(val);
		}

		/// <summary>
		/// m_obj is null afterwards, so show must not be called after this.
		/// </summary>
		public void dipose()
		{
			UnityEngine.Object.Destroy(m_obj);
			m_obj = null;
		}
	}
}
