/*
 * Layer active while the ground is being dragged. Every input move pans the camera through move.
 * Input end or cancel removes the layer and adds the next idle layer, chosen by combat state and
 * WallPaintingContextMenu.STYLE.
 */
using Engine;
using combat;
using UnityEngine;

namespace world
{
    public class GroundPan : GroundBaseMove
    {
        public GroundPan(Vector3 anchor, Vector3 pos) : base(anchor, pos)
        {
        }

        public override void init()
        {
            base.init();
            // End and cancel share one handler, so a cancelled drag ends the same way as a
            // released one.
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
            move(pos);
        }

        /// <summary>
        /// In combat a new layer is added only in scout mode; outside scout mode no layer replaces
        /// this one. Outside combat, STYLE 2 waits for the next ground start and anything else
        /// returns to Idle.
        /// </summary>
        private void onWorldInputEnd(Vector3 pos)
        {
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
        /// Overridable so subclasses can supply a different combat idle layer.
        /// </summary>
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
