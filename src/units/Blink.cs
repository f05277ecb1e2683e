/*
 * Runs a timed teleport as a state machine. execute records the owner's start position and
 * destination, and each update counts down a timeout; when it expires, the ability moves to the
 * next stage: pre-blink, vanish, arrival, then optionally a bounce back to the start. On arrival,
 * any obstacle within the template radius forces a bounce, and everything within the damage radius
 * is hit. objectsAtLocation fills the obstacle and damage lists that update reads. Live play
 * records the bounce decision into the replay, and in replay mode update waits until
 * onReplayBlinkReturn delivers it.
 */
using System.Collections.Generic;
using Engine;
using combat;
using world;
using UnityEngine;

namespace units
{
	/// <summary>
	/// Blink is a special ability where an entity teleports to a new location in the world,
	/// damaging what is around it on arrival and returning if the location is blocked.
	/// </summary>
	public class Blink : SpecialAbility
	{
		/// <summary>
		/// States advance in order 0 to 2, and continue through 3 to 5 only when the unit bounces
		/// back.
		/// </summary>
		const int STATE_PRE_BLINK = 0;
		const int STATE_BLINK = 1;
		const int STATE_POST_BLINK = 2;
		const int STATE_PRE_RETURN_BLINK = 3;
		const int STATE_RETURN_BLINK = 4;
		const int STATE_POST_RETURN_BLINK = 5;

		/// <summary>
		/// NONE means the replay has not yet delivered the recorded bounce decision for this owner.
		/// </summary>
		const int REPLAY_RETURN_STATE_NONE = 0;
		const int REPLAY_RETURN_STATE_BOUNCE = 1;
		const int REPLAY_RETURN_STATE_STAY = 2;
		
		BlinkSpecialAbilityTemplate m_blinkTemplate;
		/// <summary>
		/// Ids within the template radius of the destination; if any remain at arrival, the unit
		/// bounces back.
		/// </summary>
		List<int> m_obstacles;
		/// <summary>
		/// Ids within the damage radius; these are hit on arrival whether or not the unit bounces.
		/// </summary>
		List<int> m_damageTargets;

		Vector3 m_source;
		Vector3 m_destination;
		/// <summary>
		/// Countdown in the same units as update's time argument; the state changes only on the
		/// update where it crosses zero.
		/// </summary>
		float m_timeout;
		float m_damageRadius;
		int m_state;
		int m_replayReturnState;
		
		int m_lutIndex;

		public Blink (int owner, Mech mech, string template) :
			base(owner, mech, template)
		{
			m_blinkTemplate = Template as BlinkSpecialAbilityTemplate;
			m_obstacles = new List<int>();
			m_damageTargets = new List<int>();
			
			Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
			// Template AOE radius plus a bonus computed from the mech and the home player's mech
			// data, e.g. 3 + 0.5 gives 3.5.
			m_damageRadius = (m_blinkTemplate.AOERadius + ComponentUtils.abilityRadiusAddition(mech, player.MechData));
			
			if(CombatState.Mode == CombatState.EMode.Replay)
			{
				m_replayReturnState = REPLAY_RETURN_STATE_NONE;
				// Only replay mode subscribes, while dispose always unsubscribes.
				CombatDispatcher.instance.OnReplayBlinkReturn += onReplayBlinkReturn;
			}
			
			m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, 3);
		}
		
		public override void dispose()
		{
			// Restoring validation here also covers a blink that ends early or never reaches its
			// final state.
			CombatDispatcher.instance.OnReplayBlinkReturn -= onReplayBlinkReturn;
			
			// Returned back.
			ProjectileManager.SetValidateTarget(Owner, true);
			base.dispose();
		}
		
		public override DragSelector getSelector( Vector3 anchor )
		{
			return new BlinkDragSelector( Owner, m_mech, anchor, m_template, this );	
		}

		public override bool execute()
		{
			base.execute ();
			
			ObjectManager.Store store = ObjectManager.instance.getStore(this.Owner);
			if(store != null)
			{
				// If the owner has no store, m_source keeps its previous value.
				m_source = store.position;
				CombatDispatcher.instance.OnIdle(this.Owner, null);
			}
			
			m_state = STATE_PRE_BLINK;
			m_timeout = m_blinkTemplate.PreTimeout;
			
			m_destination = m_targets[1].position;
			
			CombatInstance.EventQueue.addEvent(new StartBlinkFX(Owner, m_destination, m_blinkTemplate.LUTIndex));
			
			return true;
		}
		
		public override float decalRadius ()
		{
			return 1.5f;
		}

		public override bool ClearStartOnActivate
		{
			get { return false; }
		}
		
		public override bool update( float time )
		{
			// A timeout already at or below zero makes update return false without advancing.
			if(m_timeout > 0)
			{
				m_timeout -= time;
				if(m_timeout <= 0)
				{
					if(m_state == STATE_PRE_BLINK)
					{
						
						// Validation is turned off before the owner is moved away and stays off
						// until the final state or dispose.
						ProjectileManager.SetValidateTarget(Owner, false);
						
						// disable unit render add this event to queue then head into vanish state
						CombatInstance.EventQueue.addEvent(new SetPosition(Owner, Vector3.one * 999));
						m_state = STATE_BLINK;
						m_timeout = m_blinkTemplate.BlinkTimeout;
					}
					else if(m_state == STATE_BLINK)
					{
						CombatInstance.EventQueue.addEvent(new SetPosition(Owner, m_destination));
						CombatInstance.EventQueue.addEvent(new EndBlinkFX(Owner));
						m_state = STATE_POST_BLINK;
						m_timeout = m_blinkTemplate.PostTimeout;
					}
					else if(m_state == STATE_POST_BLINK)
					{
						// Uses the obstacle list as last filled by objectsAtLocation.
						bool returnBlink = m_obstacles.Count > 0;

						if(CombatState.Mode == CombatState.EMode.Replay)
						{
							if(m_replayReturnState == REPLAY_RETURN_STATE_NONE)
							{
								// Epsilon makes the very next update expire again, so the ability
								// polls each frame until the recorded decision arrives.
								m_timeout = float.Epsilon;
								return false;
							}
							
							returnBlink = (m_replayReturnState == REPLAY_RETURN_STATE_BOUNCE);
							ObjectManager.Store store = ObjectManager.instance.getStore(this.Owner);
							if(store != null)
							{
								// Refills both lists at the owner's current position so replayed
								// damage hits the same area.
								objectsAtLocation(store.position);
							}
						}
						else
						{
							// Records the live decision so a replay can reproduce it.
							CombatState.Replay.addEvent(new combat.replay.BlinkReturn(this.Owner, returnBlink));
						}
						
						if(returnBlink)
						{
							if(m_blinkTemplate.SelfDamage != 0)
							{
								// unit will do self damage.
								CombatInstance.EventQueue.addEvent(new DoDamage(this.Owner, Owner, m_blinkTemplate.SelfDamage, null));
							}
							
							// unit will return back, show GFX
							CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_blinkTemplate.DestFX, m_destination, Quaternion.identity, 0));
							
							m_state = STATE_PRE_RETURN_BLINK;
							m_timeout = m_blinkTemplate.BlinkTimeout;
						}
						
						// Damage is dealt on arrival in both outcomes, after any self damage.
						doDamageToTargets();
						
						if(!returnBlink)
						{
							// we will return from here.
							return true;
						}
					}
					else if(m_state == STATE_PRE_RETURN_BLINK)
					{
						CombatInstance.EventQueue.addEvent(new StartBlinkFX(Owner, m_source, m_blinkTemplate.LUTIndex));
						// The return vanish lasts half again as long, e.g. 0.4 becomes 0.6.
						m_timeout = m_blinkTemplate.BlinkTimeout * 1.5f;
						m_state = STATE_RETURN_BLINK;
					}
					else if(m_state == STATE_RETURN_BLINK)
					{
						// return back to source location.
						CombatInstance.EventQueue.addEvent(new SetPosition(Owner, m_source));
						CombatInstance.EventQueue.addEvent(new PlaySound("blinkTeleport", 1));
						CombatInstance.EventQueue.addEvent(new EndBlinkFX(Owner));
						m_state = STATE_POST_RETURN_BLINK;
						m_timeout = m_blinkTemplate.PostTimeout;
					}
					else if(m_state == STATE_POST_RETURN_BLINK)
					{
						ProjectileManager.SetValidateTarget(Owner, true);
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Scans a square of grid cells around pos with half-width (int)max(template radius, damage
		/// radius), e.g. 2.7 gives 2 and a 5x5 area. It skips cells off the grid and files
		/// obstruction ids by XZ distance into each list. It returns the reused obstacle field, not
		/// a copy.
		/// </summary>
		public List<int> objectsAtLocation(Vector3 pos)
		{
			m_obstacles.Clear();
			m_damageTargets.Clear();
			
			Vector2 source = new Vector2(pos.x, pos.z);
			
			
			float size = Mathf.Max(m_blinkTemplate.Radius, m_damageRadius);
			int areaSize = (int)size;
			WorldGrid wg = WorldGrid.instance;
			Vector2 temp = Vector2.zero;
			for(int zz = -areaSize; zz <= areaSize; zz++)
			{
				for(int xx = -areaSize; xx <= areaSize; xx++)
				{
					temp.Set(pos.x + xx, pos.z + zz);
					if(temp.x < 0 || temp.x >= wg.Size.x || temp.y < 0 || temp.y >= wg.Size.y)
						continue;
					
					int id = wg.getAt((int)temp.x, (int)temp.y);
					if(id != 0 && wg.isObstruction(id))
					{
						float dist = Vector2.Distance(temp, source);
						if(dist <= m_damageRadius)
						{
							if(!m_damageTargets.Contains(id))
							{
								m_damageTargets.Add(id);
							}						
						}

						if(dist <= m_blinkTemplate.Radius)
						{
							if(!m_obstacles.Contains(id))
							{
								m_obstacles.Add(id);
							}						
						}
					}
				}
			}
			
			// we want to account for units on the blink target.
			addUnits(pos, m_blinkTemplate.Radius, m_obstacles);
			// Unit pass for the damage list, using the larger AOE radius.
			addUnits(pos, m_damageRadius, m_damageTargets);
				
			return m_obstacles;
		}
		
		void addUnits(Vector3 pos, float radius, List<int> list)
		{
			List<int> idList = ObjectManager.instance.getObjectsInCircle(pos, radius, false);
			foreach(int id in idList)
			{
				// Skips ids already found, objects without a store, and enemy structures.
				if(list.Contains(id))
					continue;
				
				ObjectManager.Store store = ObjectManager.instance.getStore(id);
				if(store == null || store.unitAi is EnemyStructureAI)
					continue;
				
				list.Add(id);
			}
		}
		
		void onReplayBlinkReturn(int id, object data)
		{
			if(id == Owner)
			{
				bool returnBlink = (bool)data;
				m_replayReturnState = returnBlink ? REPLAY_RETURN_STATE_BOUNCE : REPLAY_RETURN_STATE_STAY;
			}
		}
		
		void doDamageToTargets ()
		{
			foreach (int id in m_damageTargets) {
				ObjectManager.Store store = ObjectManager.instance.getStore (id);
				if (store == null)
					continue;

				// Damage is looked up per target template id.
				float damage = Template.getDamage (store.unitAi.Template.Id);
				DoDamage damageEvent = new DoDamage (Owner, id, damage, null);
				damageEvent.Crit = m_crit;
				CombatInstance.EventQueue.addEvent (damageEvent);
			}
			
			foreach (int id in m_damageTargets) {
				// The damage events above were all queued before this check, so a full queue drops
				// only hit effects.
				if(CombatInstance.EventQueue.full())
					break;
				
				ObjectManager.Store store = ObjectManager.instance.getStore (id);
				if (store == null)
					continue;
				
				// Walls and units get the small hit effect; anything else gets the large one.
				if(store.unitAi is EnemyWallAI || store.unitAi is UnitAI)
				{
					CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_blinkTemplate.SmallTargetHitFX, store.position + Vector3.up, Quaternion.identity, m_lutIndex));
				}
				else
				{
					CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_blinkTemplate.LargeTargetHitFX, store.position + Vector3.up, Quaternion.identity, m_lutIndex));					
				}
			}
		}
	}
}
