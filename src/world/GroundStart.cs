/*
 * First layer of a touch on the ground. It records where the touch began and decides between a
 * drag and a tap. Moving far enough replaces it with the pan layer from GroundPanLayer. Ending
 * first falls back to an idle layer chosen by the same rules GroundPan uses. The factory methods
 * are virtual so subclasses can change which layers follow.
 */
using Engine;
using combat;
using UnityEngine;

namespace world
{
    public class GroundStart : Layer
    {
        private Vector3 m_anchor;

        public GroundStart(Vector3 pos)
        {
            m_anchor = pos;
        }

        public override void init()
        {
            base.init();
            WorldInput.instance.OnMove += this.onWorldInputMove;
            WorldInput.instance.OnEnd += this.onWorldInputEnd;
            WorldInput.instance.OnCancel += this.onWorldInputEnd;
        }

        public override void deinit()
        {
            base.deinit();
            WorldInput.instance.OnMove -= this.onWorldInputMove;
            WorldInput.instance.OnEnd -= this.onWorldInputEnd;
            WorldInput.instance.OnCancel -= this.onWorldInputEnd;
        }

        private void onWorldInputMove(Vector3 pos)
        {
            Vector3 screenDistance = pos;
            screenDistance -= m_anchor;
            // The test uses the squared screen distance, so the threshold is a distance of about
            // 0.22: a move of (0.2, 0.1) squares to exactly 0.05 and still counts as a tap.
            if (screenDistance.sqrMagnitude > (0.05f))
            {
                LayerManager.Current.removeLayer(this);
                // The pan layer takes its first ground point from the current position, so the
                // small movement before the threshold is not panned.
                LayerManager.Current.addLayer(GroundPanLayer(m_anchor, pos));
            }
        }

        private void onWorldInputEnd(Vector3 pos)
        {
            // A tap ends the same way as a drag in GroundPan: in combat a layer is added only in
            // scout mode, otherwise STYLE picks the idle layer.
            LayerManager.Current.removeLayer(this);
            if (CombatState.instance != null)
            {
                if (CombatState.ScoutMode())
                {
                    LayerManager.Current.addLayer(CombatIdle());
                }
            }
            else
            {
                if (WallPaintingContextMenu.STYLE == 2)
                {
                    LayerManager.Current.addLayer(new WaitForGroundStart());
                }
                else
                {
                    LayerManager.Current.addLayer(new Idle());
                }
            }
        }

        /// <summary>
        /// Override to start a different pan layer; it receives both the start and current
        /// positions.
        /// </summary>
        protected virtual Layer GroundPanLayer(Vector3 anchor, Vector3 pos)
        {
            return new GroundPan(anchor, pos);
        }

        protected virtual Layer CombatIdle()
        {
            if (CombatState.ScoutMode())
            {
                return new ScoutIdle();
            }
            else
            {
                return new combat.Idle();
            }
        }
    }
}
