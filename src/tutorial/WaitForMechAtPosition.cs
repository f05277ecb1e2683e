/*
 * Tutorial step that ends once the first player mech is close enough to a target point. The target
 * point and the distance come from the step's settings. When the step ends, it orders the mech to
 * move to that exact point.
 */
using System;
using System.Collections.Generic;
using settings;
using combat;
using Engine;
using UnityEngine;

namespace tutorial
{
    public class WaitForMechAtPosition : Action
    {
        UnityEngine.Vector3 m_destination;
        float m_distance;

        public WaitForMechAtPosition(Dictionary<string, object> data) : base(data)
        {
        }

        public override void init()
        {
            base.init();
            // Position and Distance are read from the step data in init, so each run of the step
            // reads them once.
            m_destination = SettingsReader.getPossibleVector3(m_data, "Position");
            m_distance = SettingsReader.getPossibleFloat(m_data, "Distance");
        }

        public override bool update(float time)
        {
            base.update(time);

            // Only the first player mech is checked; the step waits while the list is empty.
            if (ObjectManager.instance.PlayerMechs.Count == 0)
            {
                return false;
            }
            GameObject mech = ObjectManager.instance.PlayerMechs[0];
            Vector3 mechPos = mech.transform.position;
            Vector3 diff = m_destination;
            diff -= mechPos;
            Vector3 zAxis = new Vector3(0.0f, 0.0f, 1.0f);
            // The step finishes when the mech is less than one unit short of the target along z,
            // or already past it, or within Distance in a straight line. For example, a target at
            // z 10 and a mech at z 9.5 give 0.5, which ends the step.
            if ((Vector3.Dot(diff, zAxis) < 1.0f) || (Vector3.Distance(mechPos, m_destination) < m_distance))
            {
                // The move order goes to the exact target point, so the mech finishes at that
                // point even when the step ended early.
                CombatDispatcher.instance.OnMove(mech.GetInstanceID(), m_destination);
                return true;
            }

            return false;
        }
    }
}
