/*
 * An input layer that waits, once a reserve mech is armed, for the player's next press on the
 * world. init and deinit add and remove the same five handlers, so deinit must run or the handlers
 * outlive the layer. A press becomes a ground position cleared on the world grid. The mech is
 * asked to deploy there and is then selected. Every other dispatcher event removes this layer and,
 * where it applies, adds the layer for the new choice. An m_id of -1 marks the layer as spent.
 */
using Engine;
using UnityEngine;

namespace combat
{
	/// <summary>
	/// A reserve mech is armed to drop in (its instance id; -1 when disarmed). The next press on
	/// the ground drops it there and selects it, and the layer goes. Another reserve, a power, an
	/// ability or a mech picked instead hands over.
	/// </summary>
	public class ReinforcementActive : Layer
	{
		private int m_id;

		public ReinforcementActive(int id)
		{
			m_id = id;
		}

		public override void init()
		{
			base.init();
			world.WorldInput.instance.OnStart += onWorldInputStart;
			CombatDispatcher.instance.OnCharacterReinforcement += onCharacterReinforcement;
			CombatDispatcher.instance.OnPowerToggled += onPowerToggled;
			CombatDispatcher.instance.OnAbilityToggled += onAbilityToggled;
			CombatDispatcher.instance.OnCharacterSelect += onCharacterSelect;
		}

		public override void deinit()
		{
			world.WorldInput.instance.OnStart -= onWorldInputStart;
			CombatDispatcher.instance.OnCharacterReinforcement -= onCharacterReinforcement;
			CombatDispatcher.instance.OnPowerToggled -= onPowerToggled;
			CombatDispatcher.instance.OnAbilityToggled -= onAbilityToggled;
			CombatDispatcher.instance.OnCharacterSelect -= onCharacterSelect;
			base.deinit();
		}

		public override void update(float time)
		{
			base.update(time);
			// A layer constructed with -1, or spent after a press, removes itself here on its next
			// update.
			if (m_id == -1)
			{
				LayerManager.Current.removeLayer(this);
			}
		}

		private void onWorldInputStart(Vector3 pos)
		{
			// -1 is checked first, so a spent layer never looks up an entry. If the entry is gone,
			// or its AI is not a PlayerAI, the press does nothing.
			ObjectManager.Entry entry = m_id == -1 ? null : ObjectManager.instance.getEntry(m_id);
			PlayerAI ai = entry == null ? null : entry.unitAi as PlayerAI;
			if (ai == null)
			{
				return;
			}
			Vector3 ground = world.WorldGrid.instance.getClearPos(utils.GroundUtils.getGroundPosition(pos), 0, 0, false, true, false, null);
			ai.deployReinforcement(ground);
			LayerManager.Current.removeLayer(this);
			Idle.selectCharacter(null, m_id);
			// Set after the removal, so that update, if it still runs, also sees the layer as done
			// and a repeated press is ignored.
			m_id = -1;
		}

		private void onCharacterReinforcement(object data)
		{
			LayerManager.Current.removeLayer(this);
			// A -1 id only removes this layer. Any other id arms a new layer for that mech, even
			// if it is the same one.
			if ((int)data != -1)
			{
				LayerManager.Current.addLayer(new ReinforcementActive((int)data));
			}
		}

		private void onPowerToggled(object data)
		{
			LayerManager.Current.removeLayer(this);
			LayerManager.Current.addLayer(new PowerActive(data));
		}

		private void onAbilityToggled(int id, object data)
		{
			LayerManager.Current.removeLayer(this);
			LayerManager.Current.addLayer(new AbilityActive(id, data as PlayerAI));
		}

		private void onCharacterSelect(object data)
		{
			LayerManager.Current.removeLayer(this);
			Idle.selectCharacter(null, data);
		}
	}
}
