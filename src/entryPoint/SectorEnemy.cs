using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using metaMap;
using settings;
using utils;

namespace entryPoint
{
	/// <summary>
	/// A sector held by an enemy the player can attack. Its fields are the time the enemy was found
	/// and the enemy's player id ("key,time,duration,enemyId", the duration unused). The menu offers the attack (and a search for
	/// another enemy where allowed); the battle itself runs in the combat scene, and its result comes
	/// back as the stored state: the success key for a win, the failure key for a loss. ended then
	/// sends the state on with the battle's data as UpdateData.
	/// </summary>
	public class SectorEnemy : SectorState
	{
		public const string ENEMY_MODEL = "Meta2/Prefabs/SectorEnemy3D";

		protected int m_enemyId = -1;
		protected long m_enemyTime;

		private string m_findNew;
		private string m_reenter;
		private string m_choice;
		private Dictionary<string, object> m_battleData;
		private State.EResult m_result;

		public SectorEnemy(int sectorId, string success, string failure, string findNew, string reenter)
			: base(sectorId, success, failure)
		{
			m_findNew = findNew;
			m_reenter = reenter;
		}

		public override void deserialize(string[] data)
		{
			base.deserialize(data);
			m_enemyTime = readLong(data, 0, now());
			m_enemyId = readInt(data, 2, m_enemyId);
		}

		public override string serialize()
		{
			return m_enemyTime + ",0," + m_enemyId;
		}

		public override State.EResult enter(object data)
		{
			m_choice = null;
			m_battleData = null;
			m_result = State.EResult.EContinue;
			return base.enter(data);
		}

		protected virtual CombatState.EType getType()
		{
			return CombatState.EType.Default;
		}

		protected virtual bool AllowFindNew
		{
			get
			{
				return m_findNew != null;
			}
		}

		protected virtual bool IsArena
		{
			get
			{
				return false;
			}
		}

		protected override string ModelUrl
		{
			get
			{
				return ENEMY_MODEL;
			}
		}

		protected override Color getOutlineColor()
		{
			return ENEMY_OUTLINE;
		}

		public override State.EResult update(float time)
		{
			if (m_result == State.EResult.EContinue)
			{
				string key = pollStored(time);
				if (key != null)
				{
					if (key == base.Success || key == Failure)
					{
						// The battle's result, stored when the battle ended.
						Dictionary<string, object> data = new Dictionary<string, object>();
						data["eid"] = m_enemyId;
						data["ts"] = now();
						ended(key == base.Success, data);
					}
					else if (key == m_reenter || key == m_findNew)
					{
						handOver(StoredFields);
						choose(key);
					}
				}
			}

			State.EResult result = m_result;
			m_result = State.EResult.EContinue;
			if (result != State.EResult.EContinue)
			{
				return result;
			}

			// The answer to the search for a new enemy; a refused search leaves the enemy.
			result = serverResult(time);
			if (result == State.EResult.EFailure)
			{
				m_choice = null;
				return State.EResult.EContinue;
			}
			return result;
		}

		public override object UpdateData
		{
			get
			{
				return m_battleData != null ? m_battleData : base.UpdateData;
			}
		}

		/// <summary>
		/// The state chosen besides the battle's result (a new search, or the enemy state again).
		/// </summary>
		public override string Success
		{
			get
			{
				return m_choice != null ? m_choice : base.Success;
			}
		}

		public override void click()
		{
			SectorOptions options = createOptions(null);
			options.SubHeader = enemyName();
			options.ButtonLabels[0] = text(IsArena ? "sectorArena_attack" : "sectorEnemy_attack");
			if (!IsArena)
			{
				options.ButtonCosts[0] = MetaMap.getAttackCost(world.Player.getPlayer(world.UserSerialization.ELocation.Home).CommandRank);
			}
			options.OnButton1 = attack;

			if (AllowFindNew)
			{
				options.ButtonLabels[1] = text("sectorEnemy_findNew");
				options.OnButton2 = findNew;
			}
			options.TargetUserId = m_enemyId;
		}

		/// <summary>
		/// Called with the battle's result. The data goes on to the next state.
		/// </summary>
		protected virtual void ended(bool win, Dictionary<string, object> data)
		{
			m_battleData = data;
			m_result = win ? State.EResult.ESuccess : State.EResult.EFailure;
		}

		protected string enemyName()
		{
			metaMap.MetaMapPlayer player = metaData().getPlayer(m_enemyId);
			return player != null ? player.Name : text("unknownPlayer");
		}

		protected virtual void attack()
		{
			CombatState.SectorResults = new string[] { base.Success, Failure };
			MetaMapDispatcher.Instance.OnAttack(m_enemyId, m_sectorId, getType());
		}

		/// <summary>
		/// Starts the scan for another enemy (the state m_findNew).
		/// </summary>
		protected void findNew()
		{
			if (m_choice == null)
			{
				m_choice = m_findNew;
				long time = now();
				string state = next(m_findNew, time, sector().ScanTime, m_enemyId);
				send(rpc.Meta.scan(m_sectorId, state, m_enemyId, time, true));
			}
		}

		private void choose(string key)
		{
			m_choice = key;
			m_result = State.EResult.ESuccess;
		}
	}
}
