using Engine;
using settings;
using UnityEngine;

namespace combat
{
	/// <summary>
	/// A support power is armed (data: its PowerTemplate; null when it was taken down). The next
	/// press on the ground fires it there (CombatDispatcher.OnPowerTriggered, then the power's
	/// effect) and the layer goes. Another power, an ability or a mech picked instead hands over.
	/// </summary>
	public class PowerActive : Layer
	{
		private PowerTemplate m_template;

		public PowerActive(object data)
		{
			m_template = data as PowerTemplate;
		}

		public override void init()
		{
			base.init();
			world.WorldInput.instance.OnStart += onWorldInputStart;
			CombatDispatcher.instance.OnPowerToggled += onPowerToggled;
			CombatDispatcher.instance.OnAbilityToggled += onAbilityToggled;
			CombatDispatcher.instance.OnCharacterSelect += onCharacterSelect;
			if (m_template != null)
			{
				UI.UIDispatcher.tip(m_template.Tip);
			}
		}

		public override void deinit()
		{
			world.WorldInput.instance.OnStart -= onWorldInputStart;
			CombatDispatcher.instance.OnPowerToggled -= onPowerToggled;
			CombatDispatcher.instance.OnAbilityToggled -= onAbilityToggled;
			CombatDispatcher.instance.OnCharacterSelect -= onCharacterSelect;
			UI.UIDispatcher.tip(null);
			base.deinit();
		}

		public override void update(float time)
		{
			base.update(time);
			if (m_template == null)
			{
				LayerManager.Current.removeLayer(this);
			}
		}

		private void onWorldInputStart(Vector3 pos)
		{
			if (m_template == null)
			{
				return;
			}
			Vector3 ground = utils.GroundUtils.getGroundPosition(pos);
			if (CombatDispatcher.instance.OnPowerTriggered != null)
			{
				CombatDispatcher.instance.OnPowerTriggered(m_template.Id, ground);
			}
			m_template.execute(ground);
			m_template = null;
			LayerManager.Current.removeLayer(this);
		}

		private void onPowerToggled(object data)
		{
			LayerManager.Current.removeLayer(this);
			if (data != null)
			{
				LayerManager.Current.addLayer(new PowerActive(data));
			}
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
