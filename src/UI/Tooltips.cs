/*
 * Tap-to-toggle tooltips built on NGUI. The Tooltip base ties a button click to a UIPlayTween, and
 * opening one tooltip broadcasts a hide so every other subscribed tooltip closes. Subclasses fill
 * in header and subheader labels. ResourceTooltip refreshes its per-hour rate when the world
 * updates and its cap on each update call; XPTooltip refreshes its cap on each update call.
 */
using UnityEngine;
using utils;
using world;
using settings;

namespace UI
{
    /// <summary>
    /// Overrides init with nothing, so the header label is never written for this tooltip.
    /// </summary>
    public class MechHealthTooltip : Tooltip
    {
        public MechHealthTooltip(Transform parent)
            : base(parent)
        { }
        public override void init()
        {
        }
    }

    public class RatingTooltip : Tooltip
    {
        public RatingTooltip(Transform parent)
            : base(parent)
        {
            // The body text is set once here; the header comes from Header only when init is
            // called.
            NGUIUtils.setLabel(parent.gameObject, "Label Body", Localizer.lookup("ui", "tooltip_rating"));
        }

        protected override string Header
        {
            get { return Localizer.lookup("resources", "rating"); }
        }
    }

    public class ResourceTooltip : Tooltip
    {
        protected override string Header
        {
            get { return TextUtils.getResourceName(m_resource); }
        }

        private UILabel m_rateLabel;
        private UILabel m_capLabel;

        /// <summary>
        /// Resource index used for names, the cap array and m_lastRateAmount. That array has three
        /// slots, so the index must be 0 to 2.
        /// </summary>
        private int m_resource;
        private int m_rateAmount;
        private int m_capAmount;

        public ResourceTooltip(Transform parent , int resource)
            : base(parent)
        {
            m_resource = resource;
            NGUIUtils.setLabel(m_parent, "Subheader 1", Localizer.lookup("ui", "tooltip_resourceRate"));
            Transform root = UnityUtils.getTransform(m_parent, "Subheader 1");
            root = UnityUtils.getTransform(root.gameObject, "Label");
            m_rateLabel = root.GetComponent<UILabel>();

            NGUIUtils.setLabel(m_parent, "Subheader 2", Localizer.lookup("ui", "tooltip_resourceCap"));
            root = UnityUtils.getTransform(m_parent, "Subheader 2");
            root = UnityUtils.getTransform(root.gameObject, "Label");
            m_capLabel = root.GetComponent<UILabel>();

            if (WorldDispatcher.instance != null)
            {
                WorldDispatcher.instance.OnWorldUpdated += onWorldUpdated;
            }

            updateRph();
        }

        public override void dispose()
        {
            if (WorldDispatcher.instance != null)
            {
                WorldDispatcher.instance.OnWorldUpdated -= onWorldUpdated;
            }
            m_parent = null;
            m_rateLabel = null;
            m_capLabel = null;
            base.dispose();
        }

        private void onWorldUpdated()
        {
            updateRph();
        }

        public override void update()
        {
            base.update();
            updateCap();
        }

        /// <summary>
        /// Shared by every ResourceTooltip: the last displayed rate for each resource, used when a
        /// fresh query gives 0. Example: a rate of 12.6 shows 13 and is stored; if the next query
        /// returns 0, or no dispatcher exists, 13 is kept.
        /// </summary>
        private static int[] m_lastRateAmount = new int[3];
        private void updateRph()
        {
            float amount = 0;
            if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnGetResourcesPerHour != null)
            {
                // Starts as a boxed float, so the unboxing cast below succeeds when the callback
                // leaves it unchanged.
                object dummy = 0.0f;
                WorldDispatcher.instance.OnGetResourcesPerHour(m_resource, ref dummy);
                amount = (float)dummy;
            }
            
            if(amount == 0)
            {
                amount = m_lastRateAmount[m_resource];
            }

            int ramount = Mathf.RoundToInt(amount);
            // m_rateAmount starts at 0, so a rate that rounds to 0, with no stored fallback, never
            // writes the label.
            if (m_rateAmount != ramount)
            {
                m_rateAmount = ramount;

                m_lastRateAmount[m_resource] = m_rateAmount;

                m_rateLabel.text = TextUtils.getResourceString(m_resource, m_rateAmount);
            }
        }

        private void updateCap()
        {
            int[] cap = Settings.calculateResourceCaps();
            if (cap[m_resource] != m_capAmount)
            {
                m_capAmount = cap[m_resource];

                m_capLabel.text = TextUtils.getResourceString(m_resource, m_capAmount);
            }
        }
    }

    public class Tooltip
    {
        protected GameObject m_parent;

        private UIPlayTween m_playTween;
        private bool m_state;

        /// <summary>
        /// Looks for the button among the children first, then on parent itself. Without a
        /// UIPlayTween, no click handler or hide subscription is added, and clicks do nothing.
        /// </summary>
        public Tooltip(Transform parent)
        {
            UIButton button = parent.GetComponentInChildren<UIButton>();
            if (button == null)
            {
                button = parent.GetComponent<UIButton>();
            }
            m_parent = parent.gameObject;
            m_playTween = parent.GetComponentInChildren<UIPlayTween>();
            
            if (m_playTween != null)
            {
                NGUIUtils.setClick(button.gameObject, onClicked, true);
                UIDispatcher.Instance.OnHideTooltips += onHideTooltips;
            }
        }

        public virtual void init()
        {
            NGUIUtils.setLabel(m_parent.gameObject, "Label Header", Header);
        }

        public virtual void dispose()
        {
            UIDispatcher.Instance.OnHideTooltips -= onHideTooltips;
            m_playTween = null;
        }

        public virtual void update()
        {
        }

        private void onClicked()
        {
            if (m_state)
            {
                showTooltip(false);//不可见
            }
            else
            {
                showTooltip(true);//可见
                // Broadcasts with this as the data, so every other subscribed tooltip closes while
                // this one ignores the call.
                UIDispatcher.hideTooltips(this);
            }
        }

        /// <summary>
        /// Null data closes this tooltip. Data equal to this tooltip, or to its tween's GameObject,
        /// leaves it as it is.
        /// </summary>
        private void onHideTooltips(object data)
        {
            if (data != null)
            {
                if (data == this)
                {
                    return;
                }
                if (data.Equals(m_playTween.gameObject))
                {
                    return;
                }
            }
            showTooltip(false);
        }

        /// <summary>
        /// Plays the tween only when the state actually changes, so repeated hide broadcasts do not
        /// replay the closing animation.
        /// </summary>
        private void showTooltip(bool show)
        {
            if (m_state != show)
            {
                m_playTween.Play(show);
                m_state = show;
            }
        }

        protected virtual string Header
        {
            get { return string.Empty; }
        }
    }

    public class XPTooltip : Tooltip
    {
        protected override string Header
        {
            get { return Localizer.lookup("resources", "battlexp"); }
        }

        private UILabel m_capLabel;

        private int m_cap;

        public XPTooltip(Transform parent)
            : base(parent)
        {
            NGUIUtils.setLabel(m_parent, "Subheader 1", Localizer.lookup("ui", "tooltip_xpCap"));
            Transform root = UnityUtils.getTransform(m_parent, "Subheader 1");
            root = UnityUtils.getTransform(root.gameObject, "Label");
            m_capLabel = root.GetComponent<UILabel>();
        }

        public override void dispose()
        {
            m_capLabel = null;
            base.dispose();
        }

        public override void update()
        {
            base.update();
            // Polled on every update, but the label is rewritten only when the cap changes.
            // Because m_cap starts at 0, a cap of 0 never writes the label.
            int cap = Settings.calculateXpCap();
            if (cap != m_cap)
            {
                m_cap = cap;

                m_capLabel.text = Localizer.formatNumber(m_cap);
            }
        }


    }
}
