/*
 * Serves as the Blink ability's drag selector and draws its ground feedback. Under a "BlinkUI"
 * root it places a quad icon and a circle sized to the AOE radius, draws an arc mesh from the
 * owner to the dragged point, and attaches an FX to the owner's spine. Each touch update moves the
 * UI to the validated ground position, turns the icon along the drag direction and rebuilds the
 * arc. Each time update pushes a growing fade value into the line's shader. The base class
 * validates ground positions first, then WorldGrid moves them to a clear spot within the extended
 * range.
 */
using UnityEngine;
using System.Collections.Generic;
using utils.XMLWP8;
using settings;
using Engine;
using units;
using world;

namespace combat
{
	public class BlinkDragSelector : SinglePositionDragSelector
	{
		private Blink m_blink;
		private List<GameObject> m_objectsForHighlight;
		private GameObject m_uiObject;
		private GameObject m_iconObject;
		private GameObject m_lineObject;
		private MeshFilter m_lineMeshFilter;
		private FadeBehaviour m_uiFade;
		private FadeBehaviour m_lineFade;
		private GameObject m_activeFX;
		private float m_fadeValue;

		public BlinkDragSelector(int owner, world.Mech mech, Vector3 anchor, SpecialAbilityTemplate template, Blink blink) : base (owner, mech, anchor, template)
		{
			// The custom arc mesh built below is used in place of the base line renderer.
			DisableLineRenderer();
			m_blink = blink;
			m_objectsForHighlight = new List<GameObject>();
			GameObject obj = ObjectManager.instance.getEntry(m_owner).obj;
			if (obj != null)
			{
				Transform spine = utils.UnityUtils.getTransform(obj,"Spine");
				if (spine != null)
				{
					// The FX is created only when the owner's object has a "Spine" transform;
					// otherwise m_activeFX stays null.
					m_activeFX = (GameObject)GameObject.Instantiate(utils.TemplateCache.getTemplate("fx:prefabs/misc/BlinkFXActive"));
					m_activeFX.transform.parent = spine;
					m_activeFX.transform.localPosition = Vector3.zero;
					m_activeFX.transform.localRotation = Quaternion.identity;
					m_activeFX.transform.localScale = Vector3.one;
				}
			}

			m_uiObject = new GameObject("BlinkUI");
			
			GameObject rangeLimit = new GameObject("BlinkAOEWeaponCircle");
			rangeLimit.transform.parent = m_uiObject.transform;
			rangeLimit.transform.localPosition = Vector3.up*0.1f;
			// Lifted 0.1 above the ground and turned 180 degrees about X.
			rangeLimit.transform.localRotation = Quaternion.AngleAxis(180,Vector3.right);
			
			m_iconObject = new GameObject("BlinkDragicon");
			m_iconObject.transform.parent = m_uiObject.transform;
			
			MeshFilter iconFilter = m_iconObject.AddComponent<MeshFilter>();
			iconFilter.mesh = MeshUtils.CreateQuad(1.5f,1.5f);
			MeshRenderer meshRenderer = m_iconObject.AddComponent<MeshRenderer>();
			meshRenderer.material = (Material)GameObject.Instantiate(utils.MaterialCache.getMaterial("UI/3D/Materials/DronUIHint"));
			
			MeshFilter rangeFilter = rangeLimit.AddComponent<MeshFilter>();
			// The ring's radius follows the template's AOE radius, and the ring is built from 48
			// segments.
			rangeFilter.mesh = MeshUtils.CreateCircle(template.AOERadius,0.25f,48,
			                                          new Vector2(0.5234375f,0),new Vector2(0.7265625f,0.25f),
			                                          new Vector2(0.3125f,0),new Vector2(0.46875f,0.25f));
			
			MeshRenderer rangeRenderer = rangeLimit.AddComponent<MeshRenderer>();
			rangeRenderer.material = utils.MaterialCache.getMaterial("UI/3D/Materials/GenericHint");
			
			m_uiFade = m_uiObject.AddComponent<FadeBehaviour>();
			m_uiFade.Type = FadeBehaviour.FadeType.Color;
			m_uiFade.Speed = 5.0f;
			m_uiFade.Init();
			
			m_lineObject = (GameObject)GameObject.Instantiate(utils.TemplateCache.getTemplate("UI/3D/DroneUILine"));
			m_lineMeshFilter = m_lineObject.GetComponent<MeshFilter>();
			// Each selector gets its own dynamic mesh, because UpdateFlatArc rewrites it on every
			// touch.
			m_lineMeshFilter.mesh = new Mesh();
			m_lineMeshFilter.mesh.MarkDynamic();
			
			m_lineFade = m_lineObject.AddComponent<FadeBehaviour>();
			m_lineFade.Type = FadeBehaviour.FadeType.Alpha;
			m_lineFade.Speed = 5.0f;
			m_lineFade.Init();
			// The line starts fully visible, and the shader's _Fade starts from -0.9.
			m_lineFade.SetValue(1.0f);
			m_fadeValue = -0.9f;
		}
		
		protected override List<GameObject> objectsForHightlight()
		{
			m_objectsForHighlight.Clear();
			// Nothing is highlighted until the first two targets are more than 1 unit apart; after
			// that, Blink's objects at the second target's position are highlighted.
			if (Vector3.Distance(m_targets[0].position,m_targets[1].position) > 1.0f)
			{
				List<int> list = m_blink.objectsAtLocation(m_targets[1].position);
				foreach(int id in list)
				{
					ObjectManager.Entry entry = ObjectManager.instance.getEntry(id);
					if (entry != null)
					{
						m_objectsForHighlight.Add(entry.obj);
					}
				}
			}
			return m_objectsForHighlight;
		}
		
		public override void updateFromTime(float time)
		{
			base.updateFromTime (time);
			
			// fade wave
			m_fadeValue	+= time*8.0f;	
			m_lineObject.renderer.material.SetFloat("_Fade",m_fadeValue);
		}
		
		public override void updateFromTouch(Vector3 screenPos, Vector3 groundPos)
		{
			base.updateFromTouch(screenPos, groundPos);
			// From here on, the base's validated position is used in place of the raw touch point.
			groundPos = CurrentGroundPos;
			
			ObjectManager.Store store = ObjectManager.instance.getStore(m_owner);
			Vector3 dir = Vector3.Normalize(groundPos - store.position);
			
			m_uiObject.transform.position = groundPos;
			m_uiFade.FadeIn();
			
			Quaternion q = Quaternion.LookRotation(dir,Vector3.up);
			// Faces the icon along the owner-to-target direction, then turns it -90 degrees about
			// up.
			m_iconObject.transform.localRotation = q*Quaternion.AngleAxis(-90,Vector3.up);
			
			// The arc ends 0.3 short of the target along the drag direction, and its object is
			// placed at the owner.
			MeshUtils.UpdateFlatArc(store.position,groundPos - dir*0.3f,ref m_lineMeshFilter);
			m_lineMeshFilter.gameObject.transform.position = store.position;
			
		}
		
		protected override Vector3 validateGroundPos (Vector3 source, Vector3 dest)
		{
			 dest = base.validateGroundPos (source, dest);
			 // Widens the allowed range by the template's AdditionalRange before WorldGrid looks
			 // for a clear spot.
			 dest = WorldGrid.instance.getClearGroundPos(source,dest,AbilityRangePlusRadius+m_template.AdditionalRange);
			return dest;
		}
		
		public override void dispose()
		{
			base.dispose();
			
			m_uiFade.FadeOut();
			m_lineFade.FadeOut();
			// The UI and the line are destroyed after one second so their fade-outs can play; the
			// FX is destroyed at once.
			GameObject.Destroy(m_uiObject,1);
			GameObject.Destroy(m_lineFade.gameObject,1);
			
			GameObject.Destroy(m_activeFX);
		}
	}
}
