/*
 * Runs the reward screen shown after combat. setCombatRewards has to run before Start, because it
 * builds the credits, plasma, battle XP and influence data objects and the reward queue from the
 * finished combat's state, and Start then uses them. Start fills the labels and adds InvokeReward
 * to the combat dispatcher's delegate, so each reward that lands is routed to the matching
 * counter. Update advances the counters and the queue each frame until the queue finishes or the
 * player taps. A later tap closes the screen, and OnDestroy takes the handler back off the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace UI.RewardScreen
{
    public class RewardScreenController : MonoBehaviour
    {
        public const float REWARD_SPEED = 0.1f;
        /// <summary>
        /// Set to true by OnSkip. Once it is true, the per-frame progress updates and the queue
        /// stop advancing.
        /// </summary>
        public bool Skip;
        private UIWidget m_fadeObject;
        private Transform m_continueLabel;
        private CreditsRewardData m_creditsRewardData;
        private PlasmaRewardData m_plasmaRewardData;
        private BattleXPRewardData m_battleXPRewardData;
        private InfluenceRewardData m_influenceRewardData;
        private RewardQueueController m_rewardQueueController;
        /// <summary>
        /// Becomes true when the queue finishes or after a skipping tap. From then on, a release
        /// closes the screen.
        /// </summary>
        private bool m_complete;
        private bool m_back;
        /// <summary>
        /// The previous frame's pressed state, used to find the frame where input goes from held to
        /// released.
        /// </summary>
        private bool m_previousInput;
        /// <summary>
        /// Gives the screen the same layer as its root object. Credits and plasma both get the
        /// looted amounts, starting resources and caps. Battle XP gets combat XP plus the
        /// additional battle points, the player's current tier points and the XP cap.
        /// </summary>
        public static void setCombatRewards(GameObject screen)
        {
            utils.UnityUtils.SetLayer(screen, screen.transform.root.gameObject.layer);
            world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            int[] startingResources = combat.CombatState.instance.StartingResources;
            int[] caps = settings.Settings.calculateResourceCaps();
            int[] looted = combat.CombatState.instance.CombatResources.LootedByAttacker;
           
            RewardScreenController component = screen.GetComponent<RewardScreenController>();
            component.m_creditsRewardData = new CreditsRewardData(screen.transform, looted, startingResources, caps);
            component.m_plasmaRewardData = new PlasmaRewardData(screen.transform, looted, startingResources, caps);
            component.m_battleXPRewardData = new BattleXPRewardData(screen.transform, combat.CombatComplete.Xp + combat.CombatComplete.AdditionalBattlePoints, player.Tier.Points, settings.Settings.calculateXpCap());
            component.m_influenceRewardData = new InfluenceRewardData(screen.transform, combat.CombatComplete.TotalMerit);
            component.m_rewardQueueController = new RewardQueueController(screen.transform);
        }
        private void Start()
        {
            m_continueLabel = utils.UnityUtils.getTransform(gameObject, "TapToContinueLabel");
            m_continueLabel.gameObject.SetActive(true);
      
            m_continueLabel.GetComponent<UILabel>().text = Localizer.lookup("ui", "bubbleSkip", null);
            m_fadeObject = utils.UnityUtils.getTransform(gameObject, "3DBackground").GetComponent<UIWidget>();
            utils.NGUIUtils.setLabel(gameObject, "TitleLabel", Localizer.lookup("ui", combat.CombatComplete.Win ? "combatCompleteVictory" : "combatCompleteDefeat", null));
            m_creditsRewardData.InitCredits();
            m_plasmaRewardData.InitPlasma();
            m_rewardQueueController.InitRewardTable();
            // Delegate.Combine appends this handler to whatever is already subscribed. OnDestroy
            // removes it again; without that, reward views would keep calling into a destroyed
            // controller.
            combat.CombatDispatcher.instance.InvokeReward = (combat.CombatDispatcher.OnInvokeReward)Delegate.Combine(combat.CombatDispatcher.instance.InvokeReward, new combat.CombatDispatcher.OnInvokeReward(InvokeReward));
            // The back button only raises m_back, so it is handled exactly like a tap.
            Engine.ProcessManager.setOnBack(onBackButton);
            
        }
        private void Update()
        {
            // m_back counts as a press for this one frame only, because it is cleared on the next
            // line.
            bool pressed = m_back || Input.touchCount > 0 || Input.GetMouseButton(0);
            bool released = false;
            m_back = false;
            if (!Skip && !m_complete)
            {
                m_creditsRewardData.UpdateCreditProgress();
                m_plasmaRewardData.UpdatePhazonProgress();
                m_battleXPRewardData.UpdateXPProgress();
                m_influenceRewardData.UpdateInfluenceProgress();
            }
            // released is true only on the frame input goes from held to released. Holding therefore
            // never skips or closes, and one tap acts once.
            if (pressed != m_previousInput)
            {
                m_previousInput = pressed;
                released = !pressed;
            }
            // The first tap released while rewards are still animating skips straight to the end
            // state instead of closing the screen.
            if (!Skip && !m_complete && released)
            {
                OnSkip();
                m_complete = true;
                m_continueLabel.GetComponent<UILabel>().text = Localizer.lookup("ui", "bubbleSkip", null);
            }
            else
            {
                if (!Skip && !m_complete)
                {
                    // When the queue reports it is done, the background fades from 0.5 to 0 alpha
                    // over 0.5 s, starting after 0.25 s. The screen then waits for a tap to close.
                    bool queueDone = m_rewardQueueController.Update(Time.deltaTime);
                    if (queueDone)
                    {
                        m_continueLabel.GetComponent<UILabel>().text = Localizer.lookup("ui", "bubbleSkip", null);
                        TweenAlpha tweenAlpha = m_fadeObject.gameObject.AddComponent<TweenAlpha>();
                        tweenAlpha.from = 0.5f;
                        tweenAlpha.to = 0f;
                        tweenAlpha.delay = 0.25f;
                        tweenAlpha.duration = 0.5f;
                        m_complete = true;
                        return;
                    }
                }
                else
                {
                    // Reached once the screen is complete or skipped. This release closes the
                    // screen and plays the skip sound.
                    if (m_complete && released)
                    {

                        Engine.audio.AudioManager.Instance.queue("skipVictoryScreen", 0);
                        UIDispatcher.Instance.OnRewardsScreenClosed.Invoke();
                        return;
                    }
                    // If Skip was set from outside without completing, the first frame with no
                    // release marks the screen complete. The next release then closes it.
                    if (!released)
                    {
                        m_complete = true;
                    }
                }
            }
        }
        /// <summary>
        /// Maps the resource type to a counter: -1 battle XP, 0 plasma, 1 credits, 2 influence. Any
        /// other type is ignored.
        /// </summary>
        public void InvokeReward(RewardInfo info)
        {
            switch (info.ResourceType)
            {
                case -1:
                    m_battleXPRewardData.AddAmount(info.Amount);
                    return;
                case 0:
                    m_plasmaRewardData.AddAmount(info.Amount);
                    return;
                case 1:
                    m_creditsRewardData.AddAmount(info.Amount);
                    return;
                case 2:
                    m_influenceRewardData.AddAmount(info.Amount);
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Jumps the queue and all four counters to their end state. The fade object is hidden
        /// outright rather than tweened.
        /// </summary>
        private void OnSkip()
        {
            Skip = true;
            Engine.audio.AudioManager.Instance.queue("skipVictoryScreen", 0);
            m_rewardQueueController.Skip();
            m_fadeObject.gameObject.SetActive(false);
            m_creditsRewardData.OnSkip();
            m_plasmaRewardData.OnSkip();
            m_battleXPRewardData.OnSkip();
            m_influenceRewardData.OnSkip();
        }
        private void OnDestroy()
        {
            m_rewardQueueController.Destroy();
            // Delegate.Remove is skipped when nothing is subscribed at all.
            if (combat.CombatDispatcher.instance.InvokeReward != null)
            {
                combat.CombatDispatcher.instance.InvokeReward = (combat.CombatDispatcher.OnInvokeReward)Delegate.Remove(combat.CombatDispatcher.instance.InvokeReward, new combat.CombatDispatcher.OnInvokeReward(InvokeReward));
            }
        }
        private void onBackButton(object data)
        {
            m_back = true;
        }
    }
}
