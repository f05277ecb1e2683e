/*
 * Base for intro clips: Play stores the callback, and Finished invokes it once and then clears it,
 * so later calls do nothing.
 */
using UnityEngine;
using System;

namespace loading
{
    public class Intro : MonoBehaviour
    {

        protected Action m_finishedCallback;

        public virtual void Play(Action finishedCallback)
        {
            m_finishedCallback = finishedCallback;
        }

        protected void Finished()
        {
            if (m_finishedCallback != null)
            {
                m_finishedCallback();
                m_finishedCallback = null;
            }
        }

        void OnDestroyed()
        {
            m_finishedCallback = null;
        }
    }
}
