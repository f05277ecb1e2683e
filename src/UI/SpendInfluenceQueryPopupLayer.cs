/*
 * Popup layer for the influence query. It supplies the cost callback and the inf01 template, has a
 * SpendInfluencePopupController created, and keeps that controller so update can refresh its
 * message about four times a second.
 */
using UnityEngine;
using System;
using world.ui.mechbay;
using utils;

namespace UI
{
    public class SpendInfluenceQueryPopupLayer : Engine.PopupLayer
    {
        public RepairUtils.OnGetCost OnGetCost;

        private SpendInfluencePopupController m_infController;

        private float m_timeout;

        public SpendInfluenceQueryPopupLayer(string desc, Engine.PopupLayer.EType type, Engine.PopupLayer.onResult result, object data, RepairUtils.OnGetCost onGetCost)
            : base(desc, type, result, data)
        {
            OnGetCost = onGetCost;
            Template = "inf01";
        }

        public SpendInfluenceQueryPopupLayer(string desc, RepairUtils.OnGetCost onGetCost , Engine.PopupLayer.EType type = EType.Ok)
            : base(desc, type)
        {
            OnGetCost = onGetCost;
            Template = "inf01";
        }

        public override void deinit()
        {
            m_infController = null;
            base.deinit();
        }

        protected override Type ControllerType
        {
            get { return typeof(SpendInfluencePopupController); }
        }

        protected override void initController(Engine.PopupController popupController)
        {
            m_infController = popupController as SpendInfluencePopupController;
            base.initController(popupController);
        }

        /// <summary>
        /// m_timeout starts at 0, so the first update refreshes at once. Adding 0.25 instead of
        /// resetting keeps the average period. With 0.1 s frames the timer goes from -0.1 to 0.15
        /// (refresh), then 0.05, then from -0.05 to 0.2 (refresh).
        /// </summary>
        public override void update(float time)
        {
            base.update(time);
            m_timeout -= time;
            if (m_timeout <= 0)
            {
                m_timeout += .25f;
                m_infController.updateMessage();
            }
        }
    }
}
