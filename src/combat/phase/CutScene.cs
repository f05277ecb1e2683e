/*
 * Holds a small camera cutscene base with a losing variant, plus the Deploy phase in which the
 * player places mechs. CutScene.init takes the world camera position as a pivot and moves the main
 * camera 20 units forward with a 45° field of view; circleCamera orbits the pivot and moves the
 * camera forward while it is above height 15, and Lose calls it every update. Deploy shows a decal
 * for each map deploy rectangle, points the camera at their centre or at a tutorial target, and
 * turns each accepted input point into a clear ground position. Once it has one position per
 * player mech, or at once in version-1 replays, start drops the mechs in by pod and selects them.
 */
using System.Collections.Generic;

using Engine;
using Engine.audio;
using world;
using UnityEngine;

using world.tutorial;
using units;
using units.states;
using Platform;

namespace combat.phase {
	public class CutScene
	{
		private Vector3 m_cameraLookat;
		
		public CutScene()
		{
		}
		
		public virtual void init() {
			m_cameraLookat = WorldCamera.instance.Position;
			
			Vector3 pos = Camera.main.transform.position;
			Vector3 forward = Camera.main.transform.forward;
			forward *= 20f;
			pos += forward;
			
			Camera.main.transform.position = pos;
			Camera.main.fieldOfView = 45f;
		}
		
		public virtual void update(float time) {
			
		}
		
		public virtual void deinit() {
		}

		protected void circleCamera(float time)
		{
			// The orbit turns at 10 degrees per second around the world up axis.
			Camera.main.transform.RotateAround(m_cameraLookat, Vector3.up, 10f * time);
			if (Camera.main.transform.position.y > 15f)
			{
				// descent beautifully for the first few seconds, then plummet to meet your demise
				float diff = Mathf.Min(2f, Camera.main.transform.position.y - 15f);
				Camera.main.transform.position += Camera.main.transform.forward * time * diff;
			}
		}
	}
	
	
	public class Lose: CutScene
	{
		public Lose() {}
		public override void update(float time) 
		{
			base.update(time);
			circleCamera(time);
		}
	}
	
	
	
	public class Deploy : Phase {
		
		static Vector2 DEFAULT_SCALE = new Vector2(50, 20);
		/// <summary>
		/// Vector3.zero means no input is pending, so update handles a point once and then resets
		/// it; an input exactly at the origin is ignored.
		/// </summary>
		protected Vector3 m_inputPosition;
		protected List<Vector3> m_groundPositions;
		GameObject m_deployVisuals;
		List<GameObject> m_deployDecals;
		Rect[] m_deployRects;
		
		public Deploy() {}
		
		public override void init() {
			
			base.init();
			m_inputPosition = Vector3.zero;
			m_groundPositions = new List<Vector3>();
			m_deployDecals = new List<GameObject>();
			
            Player player = Player.getPlayer(UserSerialization.ELocation.Away);
            
            m_deployRects = settings.TerrainTileTemplate.GetMechDeployRects(player.MapIndex);
			
			Vector3 pos = Vector3.zero;
			foreach (Rect rect in m_deployRects) {
				Vector3 scale = Vector3.one;
				Quaternion quat = Quaternion.identity;
				
				// A tall rectangle gets a decal turned 90° with width and height swapped, so the
				// decal's long side follows the rectangle's; a 20×100 rectangle gives a scale of
				// (2, 1, 1) against the 50×20 default.
				if(rect.height > rect.width) {
					quat = Quaternion.Euler(0.0f, 90.0f, 0.0f);
					scale = new Vector3(rect.height/DEFAULT_SCALE.x, 1.0f, rect.width/DEFAULT_SCALE.y);
				} else {
					scale = new Vector3(rect.width/DEFAULT_SCALE.x, 1.0f, rect.height/DEFAULT_SCALE.y);
				}
				
				Vector3 p = new Vector3(rect.center.x,0.0f,rect.center.y);
				pos += p;
				
				// Each new decal moves the previous one into m_deployDecals, so the last one is
				// held only in m_deployVisuals; dispose destroys both.
				if (m_deployVisuals != null) m_deployDecals.Add(m_deployVisuals);
				m_deployVisuals = (GameObject) GameObject.Instantiate(utils.TemplateCache.getTemplate("UI/Combat/DeployZone"),
										p + Vector3.up*0.01f, quat);
				m_deployVisuals.transform.localScale = scale;
			}
			// pos becomes the average of the rectangle centres; centres (0,0) and (100,40) give
			// (50,0,20).
			pos /= m_deployRects.Length;
			
			// add tutorial objectives into the world here after the mechs are in position
			var initialTarget = settings.Tutorial.getTarget(Player.getPlayer(UserSerialization.ELocation.Home).InitialTargets);
			
			// A tutorial target with a non-zero CameraLookat replaces that average.
			if(initialTarget != null && initialTarget.CameraLookat != Vector3.zero)
			{
				pos = initialTarget.CameraLookat;
			}
			
			addStats(initialTarget);

			WorldCamera.instance.setPosition(pos);
			
			addUI();
			
			AudioManager.Halt();
			AudioManager.Instance.playMusic(CombatState.getMusic());

			if (CombatState.instance.RecordVideo && !RecordVideoManager.Plugin.shouldLaunchImmediately()) {
				RecordVideoManager.Plugin.startRecording(CombatState.instance.RecordAudio);
			}
		}
		
		public override void dispose() 
		{
			UI.UIDispatcher.tip(null, false);
			utils.UnityUtils.clearObjects(m_deployDecals);
			m_deployDecals = null;
			
			m_groundPositions = null;
			GameObject.Destroy(m_deployVisuals);
			m_deployVisuals = null;
			
			base.dispose();
		}
		
		List<Vector3> getAdditionalAreas()
		{
			List<Vector3> additional = new List<Vector3>();
			foreach (Vector3 d in m_groundPositions) {
				// Each earlier deploy point is packed as x, z and the group distance in the third
				// component before it goes to getClearPos.
				additional.Add(new Vector3(d.x,d.z,settings.Settings.MechGroupDistance));
			}
			return additional;
		}
		
		public override void update(float time, CombatInstance instance) {
			base.update(time, instance);
			
			if(m_inputPosition != Vector3.zero) {
				Vector3 vec = utils.GroundUtils.getGroundPosition(m_inputPosition);
				Vector2 pos = new Vector2(vec.x, vec.z);

				foreach (Rect r in m_deployRects) {
					// A point is kept only if it lies inside a deploy rectangle; the first
					// rectangle that matches is used, and the point is moved to a clear grid
					// position first.
					if(r.Contains(pos)) {
						// position is valid
						vec = WorldGrid.instance.getClearPos(vec, 0, 0, false, true, false, getAdditionalAreas());
						deployPositionAdded(vec);
						break;
					}
				}
			
				m_inputPosition = Vector3.zero;
			}
			//check if we've got enough deploy positions for the current player mechs
			if(ObjectManager.instance.PlayerMechs.Count > 0) {
				// Version-1 replays start as soon as player mechs exist and place them all around
				// the first ground position.
				if(CombatState.Mode == CombatState.EMode.Replay && CombatState.Replay.Version == 1) {
					start(instance, true);
				} else if(m_groundPositions.Count == ObjectManager.instance.PlayerMechs.Count) {
					start(instance, false);
				}
			}
		}
		
		protected virtual void addStats(settings.Tutorial.InitialTarget initialTarget) {
			
		}
		
		protected virtual void deployPositionAdded(Vector3 pos) 
		{
			m_groundPositions.Add(pos);
			AudioManager.Instance.queue("deployPosition");
	
			var hintDecal = GameObject.Instantiate( utils.TemplateCache.getTemplate("UI/3D/DeployHintPrefab"), 
				new Vector3(0, 0.1f, 0) + pos, Quaternion.identity) as GameObject;
			m_deployDecals.Add(hintDecal);
		}
		
		protected virtual void addUI() {
			CombatState.PhaseState = CombatState.EPhaseState.Deploy;
			UI.UIDispatcher.tip("tips:mechDeploy");
		}
		
		protected virtual void active() {
			CombatState.PhaseState = CombatState.EPhaseState.Active;
		}
		
		/// <summary>
		/// Returns the mech with the lowest game id, so start places mechs in game-id order
		/// whatever the list order; on a tie the earlier mech wins, and an empty list returns null.
		/// </summary>
		private GameObject getNextMech(List<GameObject> copy)
		{
			int small = int.MaxValue;
			GameObject mechToReturn = null;
			foreach(GameObject m in copy) {
				int newnum = ObjectManager.instance.getMechGameId(m.GetInstanceID());
				if(newnum < small) {
					small = newnum;
					mechToReturn = m;
				}
			}
			
			return mechToReturn;
		}
		
		protected virtual void start(CombatInstance instance, bool allMechs = false) {
			active();
			List<GameObject> copy = new List<GameObject>(ObjectManager.instance.PlayerMechs);
			
			for (int i = 0; i < ObjectManager.instance.PlayerMechs.Count; ++i) {
				GameObject mech = getNextMech(copy);
				copy.Remove(mech);
				Vector3 pos;
				if(allMechs) {
					// With allMechs, mech i is offset from the first point by
					// MechStartingPositions[i]; the point (10,0,10) with an adjustment of (2,-3)
					// gives (12,0,7).
					Vector2 adjust = settings.Settings.MechStartingPositions[i];
					pos = m_groundPositions[0];
					pos.x += adjust.x;
					pos.z += adjust.y;
				} else {
					pos = m_groundPositions[i];
				}
				mech.transform.position = pos;
				// Each mech is hidden and handed to a drop pod, with the pods 0.5 s apart.
				mech.SetActive(false);
				
				DropPodMech.CreateDropPod(mech, i * 0.5f);
				
				// The first mech clears all layers and becomes the selected character; the others
				// join the group selection.
				if (i == 0) {
					CombatInstance.LayerManager.removeAll();
					CombatInstance.LayerManager.addLayer(new CharacterSelected(mech.GetInstanceID()));
				} else {
					GroupControl.instance.addToSelected(mech.GetInstanceID());
				}
			}
		}
	}
}
