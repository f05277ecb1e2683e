/*
 * Animates collapsing structures as a singleton. Init must run before use. addCollapse shows a
 * structure's "Pristine" child, stops its animation and starts a Collapse, and update advances the
 * collapses each frame. Each Collapse drops the pristine part at an increasing speed while it
 * jitters sideways and tilts, and it raises the "Destroyed" child from below. Once the pristine
 * part falls to Height it is hidden and removed.
 */
using UnityEngine;
using System.Collections.Generic;
using world;

namespace combat
{
    public class StructureCollapseManager
    {
        /// <summary>
        /// Null until Init runs.
        /// </summary>
        public static StructureCollapseManager Instance = null;

        private List<Collapse> m_list;

        StructureCollapseManager()
        {
            m_list = new List<Collapse>();
        }

        public static void Init()
        {
            Instance = new StructureCollapseManager();
        }

        public static void Dispose()
        {
            Instance.dispose();
        }

        void dispose()
        {
            m_list.Clear();
            m_list = null;
        }

        public void update(float time)
        {
            foreach (Collapse collapse in m_list)
            {
                if (collapse.update(time))
                {
                    // Removing from the list inside foreach would break the enumerator, so the
                    // loop stops here. At most one collapse is removed per frame, and collapses
                    // later in the list skip this frame's update.
                    m_list.Remove(collapse);
                    break;
                }
            }
        }

        public void addCollapse(GameObject structure)
        {
            Transform pristine = utils.UnityUtils.getTransform(structure, "Pristine");
            if (pristine != null)
            {
                Engine.ObjectManager.Store factoryStore = Engine.ObjectManager.instance.getStore(structure.GetInstanceID());
                if (factoryStore != null)
                {
                    pristine.gameObject.SetActive(true);
                    utils.UnityUtils.stopAnimation(pristine.gameObject);
                    Collapse newCollapse = new Collapse(structure);
                    newCollapse.Pristine = pristine;
                    // The unit's bounds height, negated, sets how far the pristine part falls; for
                    // example, bounds y 4 gives Height -4.
                    newCollapse.Height = -factoryStore.unitAi.Bounds.y;
                    newCollapse.init();
                    m_list.Add(newCollapse);
                }
            }
        }

        private class Collapse
        {
            public Transform Pristine;
            public Transform Destroyed;
            public float Speed;
            public float Height;
            public float Position;
            Vector2 m_rotation;
            Vector2 m_jitterSpeed;
            Vector3 m_originalPosition;
            float m_jitterAngle;

            public Collapse(GameObject structure)
            {
                // The integer overloads of Random.Range leave out the maximum, so tilt rates are
                // whole degrees per second from -15 to 14, and each jitter factor is -1 or 0.
                m_rotation = new Vector2(Random.Range(-15,15),Random.Range(-15,15));
                m_jitterSpeed = new Vector2(Random.Range(-1,1),Random.Range(-1,1));
                Destroyed = utils.UnityUtils.getTransform(structure,"Destroyed");
            }

            public void init()
            {
                if (Destroyed != null)
                {
                    Vector3 pos = Destroyed.position;
                    // The Destroyed part starts at Height, below the ground, and is moved on the
                    // first update.
                    pos.y = Height;
                    Destroyed.position = pos;
                }
                m_originalPosition = Pristine.position;
            }
            
            public bool update(float time)
            {
                // Speed grows by 3 per second each second and Position starts at 0 and falls;
                // after about 1 s, Speed is near 3 and Position near -1.5.
                Speed += time*3;
                Position -= Speed*time;
                m_jitterAngle += time;
                float JITTER_OFFSET = 0.05f;
                float JITTER_FREQ = 30;
                float offset = Mathf.Sin(m_jitterAngle*JITTER_FREQ) * JITTER_OFFSET;
                // Y is set to Position as an absolute world height, while x and z jitter around
                // the starting point by up to 0.05 times the jitter factor.
                Pristine.position = new Vector3(m_originalPosition.x + offset*m_jitterSpeed.x,Position,m_originalPosition.z + offset*m_jitterSpeed.y);
                Pristine.rotation *= Quaternion.Euler(m_rotation.x*time,0,m_rotation.y*time);
                if (Destroyed != null)
                {
                    Vector3 pos = Destroyed.position;
                    // Tracks the fall: with Height -4, the first update puts y near -1.32, and y
                    // then rises and stays at 0 once Position reaches -1.32 or lower.
                    pos.y = Mathf.Min(0,Height*0.33f - Position);
                    Destroyed.position = pos;
                }
                // Done once Position reaches Height; the pristine part is deactivated and true
                // tells the manager to drop this collapse.
                if (Position <= Height)
                {
                    Pristine.gameObject.SetActive(false);
                    return true;
                }
                return false;
            }




        }

    }
}
