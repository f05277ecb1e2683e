/*
 * Tutorial action that waits for the first player mech to reach a configured position. Between
 * init and deinit it listens to CombatDispatcher move commands, and onMove marks success when the
 * commanded point lies within TapDistance of the destination. update polls the mech's distance to
 * decide when to finish, and can issue the move itself when Force is set.
 */
using System;
using System.Collections.Generic;
using combat;
using Engine;
using tutorial;
using UnityEngine;

namespace tutorial
{
    public class WaitForMove : Action
    {
        private Vector3 m_destination;
        private float m_clickDistance;
        private float m_tapDistance;
        private float m_closeDistance;
        private float m_dotDistance;
        private bool m_moveSuccess;
        private bool m_force;
        private bool m_dot;
        
        public WaitForMove(Dictionary<string, object> data) : base(data)
	    {
	    }

        public override void init()
        {
            base.init();
            
            m_moveSuccess = false;
            m_destination = settings.SettingsReader.getPossibleVector3(m_data, "Position");
            m_force = settings.SettingsReader.getPossibleBool(m_data, "Force");
            m_dot = settings.SettingsReader.getPossibleBool(m_data, "Dot");

            m_tapDistance = settings.SettingsReader.getPossibleFloat(m_data, "TapDistance");
            m_closeDistance = settings.SettingsReader.getPossibleFloat(m_data, "CloseDistance");
            m_dotDistance = settings.SettingsReader.getPossibleFloat(m_data, "DotDistance");
            //callbacks
            CombatDispatcher.instance.OnMove += onMove;
        }

        public override void deinit()
        {
            CombatDispatcher.instance.OnMove -= onMove;

            base.deinit();
        }

        public override bool update(float time)
        {
            base.update(time);

            if (ObjectManager.instance.PlayerMechs.Count == 0)
            {
                return false;
            }

            GameObject mech = ObjectManager.instance.PlayerMechs[0];
            Vector3 mechPos = mech.transform.position;

            float distToTarget = Vector3.Distance(mech.transform.position, m_destination);
            bool finalize = false;
            // Normal finish: the last commanded point was within TapDistance and the mech is now
            // within CloseDistance.
            if (m_moveSuccess && distToTarget <= m_closeDistance)
            {
                finalize = true;
            }

            if (finalize == false && m_dot && distToTarget < m_dotDistance)
            {
                Vector3 direction = m_destination;
                direction -= mechPos;
                
                // is target not ahead of us
                if (Vector3.Dot(direction, Vector3.forward) < 1.0f)
                {
                    // pretend we clicked on it
                    m_clickDistance = 10.0f;
                    finalize = true;
                }
            }

            if (finalize == true)
            {
                // The 10 set by the Dot path always exceeds 3; a tap-based finish forces the move
                // only when the tap was over 3 units off. Invoking OnMove also reruns this
                // action's onMove, setting m_clickDistance to 0.
                if (m_force && m_clickDistance > 3.0f)
                {
                    CombatDispatcher.instance.OnMove(mech.GetInstanceID(), m_destination);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each command overwrites the result, so a far tap after a near one clears success; a tap
        /// 2 units away with TapDistance 3 sets it.
        /// </summary>
        private void onMove(int id, Vector3 pos)
        {
            m_clickDistance = Vector3.Distance(pos, m_destination);

            if (m_clickDistance <= m_tapDistance)
            {
                m_moveSuccess = true;
            }
            else
            {
                m_moveSuccess = false;
            }
        }
    }
}
