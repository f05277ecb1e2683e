/*
 * Animates a single reward item: it slides in from one screen width to the right, pulses in scale,
 * then settles on an anchor. Create instantiates the item prefab and stores the reward info and
 * anchor. Start colours the amount label and adds the tweens. When the first position tween stops,
 * Update calls Invoke once; Invoke passes the reward to the dispatcher's InvokeReward delegate and
 * tweens the item into its anchor, after which OnComplete writes the final label. With Skip set,
 * the item snaps to the anchor and the final label is written at once.
 */
using System;
using UnityEngine;
namespace UI.RewardScreen
{
    public class RewardView : MonoBehaviour
    {
        public string AmountLabel { get; set; }
        public bool Negative { get; set; }
        public GameObject Reward { get; private set; }
        public bool Skip { get; set; }
        private Vector3 m_initialPosition;
        /// <summary>
        /// Guards Invoke so the reward is delivered to the dispatcher only once, even though Update
        /// keeps running after the tween stops.
        /// </summary>
        private bool m_hasInvoked;
        private RewardInfo m_rewardInfo;
        private Transform m_anchor;
        private TweenPosition m_tweenPositon;
        /// <summary>
        /// Returns null if instantiating the template does not yield a GameObject. With skip true,
        /// the item goes straight to its anchor with no animation.
        /// </summary>
        public static RewardView Create(RewardInfo rewardInfo, Transform anchor, bool skip)
        {
            GameObject template = utils.TemplateCache.getTemplate("UI/Prefabs/UIRewardItem");
            GameObject gameObject = UnityEngine.Object.Instantiate(template) as GameObject;
            if (gameObject == null)
            {
                return null;
            }
            RewardView rewardView = gameObject.AddComponent<RewardView>();
            // For example, a 1920-pixel-wide screen gives a start at x = 1920 in local units, to
            // the right of its parent's origin.
            rewardView.m_initialPosition = new Vector3((float)Screen.width, 0f, 0f);
            rewardView.AmountLabel = string.Empty;
            rewardView.m_rewardInfo = rewardInfo;
            rewardView.m_anchor = anchor;
            rewardView.Reward = gameObject;
            rewardView.Skip = skip;
            return rewardView;
        }
        protected void Start()
        {
            if (!Skip)
            {
                UILabel component = transform.FindChild("AmountLabel").GetComponent<UILabel>();
                if (component != null)
                {
                    // NGUI colour codes: red for a negative amount, green otherwise.
                    component.text = (Negative ? "[ff0000]" : "[00ff00]") + AmountLabel;
                }
                transform.localPosition = m_initialPosition;
                m_tweenPositon = gameObject.AddComponent<TweenPosition>();
                m_tweenPositon.from = m_initialPosition;
                m_tweenPositon.method = UITweener.Method.EaseIn;
                // Two scale pulses: after 1 s it grows to 2x over 0.15 s, then at 1.2 s it shrinks
                // from 2x to 0.8x over 0.2 s, so it ends at the same 0.8 scale that OnSkip sets.
                TweenScale tweenScale = gameObject.AddComponent<TweenScale>();
                tweenScale.delay = 1f;
                tweenScale.duration = 0.15f;
                tweenScale.from = Vector3.one;
                tweenScale.to = Vector3.one * 2f;
                tweenScale.method = UITweener.Method.EaseInOut;
                TweenScale tweenScale2 = gameObject.AddComponent<TweenScale>();
                tweenScale2.delay = 1.2f;
                tweenScale2.duration = 0.2f;
                tweenScale2.from = Vector3.one * 2f;
                tweenScale2.to = Vector3.one * 0.8f;
                tweenScale2.method = UITweener.Method.EaseInOut;
                return;
            }
            OnSkip();
        }
        protected void Update()
        {
            // While Skip stays true, the item is snapped to its anchor and relabelled on every
            // frame.
            if (Skip)
            {
                OnSkip();
                return;
            }
            if (!m_tweenPositon.enabled && !m_hasInvoked)
            {
                Invoke();
            }
        }
        private void OnSkip()
        {
            // Scale tweens are disabled so they cannot override the 0.8 scale set below.
            TweenScale[] components = gameObject.GetComponents<TweenScale>();
            TweenScale[] array = components;
            for (int i = 0; i < array.Length; i++)
            {
                TweenScale tweenScale = array[i];
                tweenScale.enabled = false;
            }
            transform.parent = m_anchor;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one * 0.8f;
            OnComplete();
        }
        private void Invoke()
        {
            m_hasInvoked = true;
            if (combat.CombatDispatcher.instance.InvokeReward != null)
            {
                combat.CombatDispatcher.instance.InvokeReward(m_rewardInfo);
            }
            CalculateFinalAnchorPosition();
        }
        /// <summary>
        /// Setting the parent keeps the world position, so the new tween starts where the item
        /// currently is. After 0.3 s it moves to the anchor's origin over 0.4 s, and OnComplete
        /// runs when it finishes.
        /// </summary>
        private void CalculateFinalAnchorPosition()
        {
            transform.parent = m_anchor;
            TweenPosition tweenPosition = gameObject.AddComponent<TweenPosition>();
            tweenPosition.from = transform.localPosition;
            tweenPosition.to = Vector3.zero;
            tweenPosition.delay = 0.3f;
            tweenPosition.duration = 0.4f;
            tweenPosition.onFinished.Add(new EventDelegate(OnComplete));
        }
        /// <summary>
        /// Items are labelled "+N" plus a name, taken from the component templates first and then
        /// from the object templates. "powerCell" switches to its plural name when N exceeds 1.
        /// Resources show XP (type -1) as a formatted number and other types as a resource string.
        /// For example, influence (type 2) with 3 rewards and label "Merit" ends as "…\nMerit x3";
        /// credits and plasma never get the " xN" suffix.
        /// </summary>
        private void OnComplete()
        {
            Transform transform = this.transform.FindChild("AmountLabel");
            UILabel component = transform.GetComponent<UILabel>();
            if (m_rewardInfo.Item != null)
            {
                if (settings.ComponentTemplate.ComponentTemplates.ContainsKey(m_rewardInfo.Item))
                {
                    settings.ComponentTemplate componentTemplate = settings.ComponentTemplate.ComponentTemplates[m_rewardInfo.Item];
                    component.text = string.Concat(new object[]
                    {
                        "[00ff00]+",
                        m_rewardInfo.TotalNumRewards,
                        "[-]\n",
                        componentTemplate.Name
                    });
                }
                else
                {
                    if (settings.ObjectTemplate.Templates.ContainsKey(m_rewardInfo.Item))
                    {
                        settings.ObjectTemplate objectTemplate = settings.ObjectTemplate.Templates[m_rewardInfo.Item];
                        string text;
                        if (m_rewardInfo.TotalNumRewards > 1 && objectTemplate.Id == "powerCell")
                        {
                            text = Localizer.lookup("objects", "powerCell_plural", null);
                        }
                        else
                        {
                            text = objectTemplate.Name;
                        }
                        component.text = "[00ff00]+" + m_rewardInfo.TotalNumRewards + "[-]\n" + text;
                    }
                    else
                    {
                        // An item found in neither template table is logged, and the label keeps
                        // its previous text.
                        Logger.Bomb("item " + m_rewardInfo.Item + " not handled in rewards screen");
                    }
                }
            }
            else
            {
                string amountText = string.Empty;
                if (m_rewardInfo.ResourceType == -1)
                {
                    amountText += Localizer.formatNumber((int)m_rewardInfo.Amount);
                }
                else
                {
                    amountText += utils.TextUtils.getResourceString(m_rewardInfo.ResourceType, m_rewardInfo.Amount);
                }
                component.text = ((!Negative) ? "[00ff00]+" : "[ff0000]") + amountText + "[-]\n" + m_rewardInfo.Label;
                if (m_rewardInfo.TotalNumRewards > 1 && m_rewardInfo.ResourceType != 1 && m_rewardInfo.ResourceType != 0)
                {
                    component.text = component.text + " x" + m_rewardInfo.TotalNumRewards.ToString();
                }
            }
        }
    }
}
