using UnityEngine;
using combat;
using world;

namespace units
{
	/// <summary>
	/// The body of a player mech. A mech goes into battle with the damage it still carries from
	/// earlier fights (kept in the player's mech data, or in the recorded mech during a replay),
	/// so that damage is taken off its health when the battle starts.
	/// </summary>
	public class MechBodyModule : BodyModule
	{
		public Mech Mech;
		/// <summary>
		/// Height of the health bar above the mech's bounds, in pixels; 0 keeps the default.
		/// </summary>
		public int Offset;

		override protected void Start()
		{
			base.Start();
			float damage = carriedDamage();
			if (damage > 0f)
			{
				SyncDamage = Mathf.Min(damage, BaseHealth);
			}
		}

		/// <summary>
		/// The damage the mech brings into this battle.
		/// </summary>
		protected virtual float carriedDamage()
		{
			if (Mech == null)
			{
				return 0f;
			}
			if (CombatState.Mode == CombatState.EMode.Replay)
			{
				return Mech.Damage;
			}
			return Player.getPlayer(UserSerialization.ELocation.Home).MechData.getDamage(Mech.Id);
		}
	}
}
