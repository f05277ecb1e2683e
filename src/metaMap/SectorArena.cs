/*
 * An arena sector state: it extends the enemy state with a green outline, a model chosen from the
 * sector id, and a timeout that redirects it to a rescan. enter subscribes to status updates and
 * exit unsubscribes. Each update compares server time with the saved start time, and once the
 * timeout has passed the next update succeeds with Success naming the rescan key.
 */
using UnityEngine;
using Engine;
using settings;
using entryPoint;
using utils;
using combat;

namespace metaMap
{
    public class SectorArena : SectorEnemy
    {
        private object m_data;
        private long m_startTime;
        private string m_rescanState;
        private bool m_rescan;        

        public SectorArena(int sectorId, string success, string failure, string rescanState)
            : base(sectorId, success, failure, null, null)
        {
            m_rescanState = rescanState;
        }

        public static string arenaModel(int sectorId)
        {
            // Takes the low 16 bits of the id and subtracts one: id 0x00020003 gives index 3 and
            // the path ending SectorArena2.
            int index = (sectorId & 65535);
            return "Meta2/Prefabs/SectorArena" + (index - 1);
        }

        public override void deserialize(string[] data)
        {
            if (data.Length > 0)
            {
                // The first saved field is the start time; with no fields the previous value
                // stays.
                m_startTime = long.Parse(data[0]);
            }

            base.deserialize(data);
        }

        public override State.EResult enter(object data)
        {
            m_data = null;
            m_rescan = false;

            MetaMapDispatcher.Instance.OnStatusUpdated += onStatusUpdated;

            return base.enter(data);
        }

        public override void exit(Statemachine.EExitState exitState)
        {
            if (MetaMapDispatcher.Instance != null)
            {
                MetaMapDispatcher.Instance.OnStatusUpdated -= onStatusUpdated;
            }

            base.exit(exitState);
        }

        protected override CombatState.EType getType()
        {
            return CombatState.EType.Arena;
        }

        protected override bool AllowFindNew
        {
            get
            {
                return false;
            }
        }

        private void onStatusUpdated()
        {
            if (m_startTime > 0)
            {
                // A nonzero BalanceSettings.ARENA_TIMEOUT overrides the map value. Example: start
                // 1000, timeout 600, server time 1700 gives delta 700, which exceeds 600 and sets
                // the rescan flag; a start time of 0 never times out.
                long timeout = MetaMap.ArenaTimeoutSeconds;

                if (BalanceSettings.ARENA_TIMEOUT != 0)
                {
                    timeout = BalanceSettings.ARENA_TIMEOUT;
                }

                long now = TimeUtils.getServerTime();

                long delta = now - m_startTime;

                // check against timeout
                if (delta > timeout)
                {
                    m_rescan = true;
                }
            }
        }

        protected override bool IsArena
        {
            get
            {
                return true;
            }
        }

        protected override string ModelUrl
        {
            get
            {
                return arenaModel(m_sectorId);
            }
        }

        protected override Color getOutlineColor()
        {
	        return Color.green;
        }

        public override State.EResult update(float time)
        {
            if (m_rescan)
            {
                // Clearing the start time stops further timeout checks, and Success now reports
                // the rescan key.
                m_startTime = 0;
                return State.EResult.ESuccess;
            }

            return base.update(time);
        }

        public override object UpdateData
        {
            get
            {
                return m_data;
            }
        }

        public override string Success
        {
            get
            {
                return m_rescan ? m_rescanState : base.Success;
            }
        }

        protected override void ended(bool win, System.Collections.Generic.Dictionary<string, object> data)
        {
            base.ended(win, data);

            // Stored after the base call so UpdateData exposes the result dictionary.
            m_data = data;
        }
    }
}
