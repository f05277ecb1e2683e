/*
 * Turns combat results into a timed sequence of reward rows. Init queues merit,
 * additional-resource, XP, rating and item rewards, giving each row a slot index. InitRewardTable
 * creates one anchor per slot and sizes the grid, and it must run before any dequeue because
 * DequeueReward looks anchors up by index. Update waits an initial delay, then reveals one queued
 * reward every REWARD_TIMEOUT by creating a RewardView with an icon. It returns true once the
 * queue is empty and a final delay has passed. Skip marks the shown views and reveals the rest at
 * once.
 */
using System;
using System.Collections.Generic;
using combat;
using Platform;
using settings;
using utils;
using UnityEngine;

namespace UI.RewardScreen
{
    public class RewardQueueController
    {
        /// <summary>
        /// Seconds between two reveals.
        /// </summary>
        private const float REWARD_TIMEOUT = 0.5f;

        private const int RESOURCE_PLASMA = 0;
        private const int RESOURCE_CREDIT = 1;
        private const int RESOURCE_MERIT  = 2;
        /// <summary>
        /// Negative codes share the ResourceType field with resource numbers 0 to 2, so
        /// DequeueReward's switch can tell XP and rating rows apart.
        /// </summary>
        private const int INDEX_XP        = -1;
        private const int INDEX_RATING    = -2;

        private Transform m_parent;
        private Queue<RewardInfo> m_rewardQueue;
        private int m_totalNumRewards;
        /// <summary>
        /// Next free slot index. After Init it equals the row count and serves as both
        /// m_totalNumRewards and the set of anchor keys.
        /// </summary>
        private int m_rewardIndex = 0;
        private List<RewardView> m_enqueuedRewards;
        private Dictionary<int, GameObject> m_rewardAnchors;

        private float m_currentRewardTimeOut = REWARD_TIMEOUT;
        private float m_finalRewardTimeOut = 1.8f;
        private float m_initialTimeOut = 1.0f;

        public RewardQueueController(Transform parent)
        {
            m_parent = parent;
            m_rewardQueue = new Queue<RewardInfo>();
            m_enqueuedRewards = new List<RewardView>();
            Init();
        }

        private void Init()
        {
            float[] resources = new float[3];

            foreach (CombatState.AdditionalResource res in CombatState.instance.AdditionalResources)
            {
                resources[res.ResourceType] += res.Amount;
            }

            // Merit rows are queued first, so they take the lowest slot indices.
            foreach (KeyValuePair<string, float> merit in CombatComplete.Merit)
            {
                QueueReward(RESOURCE_MERIT, merit.Value, merit.Key);
            }

            // Merges additional resources that share a locale and a resource type into one row.
            // Example: two entries of the same locale and type 1, with amounts 50 and 30, give one
            // row of 80 with TotalNumRewards 2. The slot index is taken only when a key is first
            // seen.
            Dictionary<string, RewardInfo> alliancePayout = new Dictionary<string, RewardInfo>();

            foreach (CombatState.AdditionalResource res in CombatState.instance.AdditionalResources)
            {
                string key = res.Locale + "." + res.ResourceType;
                if (!alliancePayout.ContainsKey(key))
                {
                    alliancePayout.Add(key, new RewardInfo(res.ResourceType, res.Amount, Localizer.lookup(res.Locale), m_rewardIndex++));
                }
                else
                {
                    RewardInfo info = alliancePayout[key];
                    info.Amount += res.Amount;
                    info.TotalNumRewards++;
                    alliancePayout[key] = info;
                }
            }

            // Dictionary enumeration order is not specified, but each row carries its own Index,
            // so it still lands in the slot assigned when its key was first seen.
            foreach (var player in alliancePayout.Values)
            {
                QueueReward(player);
            }

            if (CombatComplete.Xp > 0)
            {
                QueueReward(INDEX_XP, CombatComplete.Xp, Localizer.lookup("ui", "victoryXPEarned"));
            }

            // Additional battle points reuse the XP code and are queued whenever they are nonzero,
            // including negative values.
            if (CombatComplete.AdditionalBattlePoints != 0)
            {
                QueueReward(INDEX_XP, CombatComplete.AdditionalBattlePoints, Localizer.lookup("ui", "victoryAdditionalXPEarned"));
            }

            if (CombatComplete.Rating != 0)
            {
                // The sign of the rating chooses between the earned and lost labels.
                QueueReward(INDEX_RATING, CombatComplete.Rating, Localizer.lookup("ui", CombatComplete.Rating > 0 ? "victoryRatingEarned" : "victoryRatingLost"));
            }

            // Item rewards are added only on a win. Here TotalNumRewards holds the item quantity,
            // and because Item is set DequeueReward takes its item branch even though ResourceType
            // is the default 0.
            if (CombatComplete.Win && CombatComplete.Rewards != null)
            {
                foreach (var reward in CombatComplete.Rewards)
                {
                    RewardInfo loot = new RewardInfo();
                    loot.Item = reward.Key;
                    loot.TotalNumRewards = reward.Value;
                    loot.Index = m_rewardIndex++;
                    QueueReward(loot);
                }
            }

            // Each queued row consumed exactly one index, so this is the row count.
            m_totalNumRewards = m_rewardIndex;
        }

        public void InitRewardTable()
        {
            m_rewardAnchors = new Dictionary<int, GameObject>();

            var rewardsTable = m_parent.FindChild("RewardsTable").GetComponent<UIWidget>();
            var grid = m_parent.GetComponentInChildren<UIGrid>();

            // More than 8 rows shrink the cell height from 64 to 56.
            if (m_totalNumRewards <= 8)
            {
                grid.cellHeight = 64;
            }
            else
            {
                grid.cellHeight = 56;
            }    

            for (int i = 0; i < m_totalNumRewards; i++)
            {
                // One empty GameObject per slot index, keyed by that index for GetRewardAnchor.
                GameObject anchor = new GameObject();
                anchor.name = "RewardAnchor" + i;
                anchor.transform.parent = rewardsTable.transform;
                anchor.transform.localPosition = new Vector3(0, 0, 0);
                anchor.transform.localScale = Vector3.one;
                m_rewardAnchors.Add(i, anchor);
            }

            //center the rows and columns
            switch (m_totalNumRewards)
            {
                // Six or nine rows are laid out three per line (2×3 or 3×3). Every other count
                // uses four per line.
                case 6:
                case 9:
                    grid.maxPerLine = 3;
                    break;
                default:
                    grid.maxPerLine = 4;
                    break;
            }

            // Repositions only after maxPerLine is set, so the anchors take the chosen layout.
            rewardsTable.GetComponent<UIGrid>().Reposition();
        }

        /// <summary>
        /// Views already shown are flagged as skipped. The rest are created with skip set, which
        /// empties the queue so Update next counts down only the final delay.
        /// </summary>
        public void Skip()
        {
            
            foreach (var reward in m_enqueuedRewards)
            {
                reward.Skip = true;
            }

            while (m_rewardQueue.Count > 0)
                DequeueReward(true);

        }

        /// <summary>
        /// Timeline: m_currentRewardTimeOut decreases only after the 1.0 s initial delay, so the
        /// first reveal comes at about 1.5 s and the next ones every 0.5 s. About 1.8 s after the
        /// queue empties, Update returns true.
        /// </summary>
        public bool Update(float time)
        {
            m_initialTimeOut -= time;
            if (m_initialTimeOut <= 0)
            {
                m_currentRewardTimeOut -= time;
                // wait for a new reward to be made available if there are any available to queue
                if (m_currentRewardTimeOut <= 0 && m_rewardQueue.Count > 0)
                {
                    m_currentRewardTimeOut = REWARD_TIMEOUT;
                    DequeueReward();
                }

                if (m_rewardQueue.Count == 0)
                {
                    m_finalRewardTimeOut -= time;
                    if (m_finalRewardTimeOut <= 0)
                    {
                        return true;    // indicates that we are done
                    }
                }                    
            }
            return false;
        }

        private void QueueReward(RewardInfo rewardInfo)
        {
            m_rewardQueue.Enqueue(rewardInfo);
        }

        /// <summary>
        /// Gives the new row the next slot index. The RewardInfo overload keeps whatever Index the
        /// caller set.
        /// </summary>
        private void QueueReward(int resourceType, float amount, string label)
        {
            m_rewardQueue.Enqueue(new RewardInfo(resourceType, amount, label, m_rewardIndex++));
        }

        private Transform GetRewardAnchor(int index)
        {
            return m_rewardAnchors[index].transform;
        }

        private void DequeueReward(bool skip = false)
        {
            // Dequeue throws if the queue is empty. Both callers check Count before calling.
            RewardInfo info = m_rewardQueue.Dequeue();
            RewardView rewardView = RewardView.Create(info, GetRewardAnchor(info.Index), skip);
            // After creation the view is parented under m_parent at local origin with unit scale.
            rewardView.transform.SetParent(m_parent);
            rewardView.transform.localPosition = Vector3.zero;
            rewardView.transform.localScale = Vector3.one;
            m_enqueuedRewards.Add(rewardView);

            //bleh, need 3D models
            GameObject icon = null;
            GameObject resource = null;
            // Item rows show their quantity as the label. Component templates get a fixed tilt and
            // modifyModel, and other ids are looked up in ObjectTemplate.Templates.
            if (info.Item != null)
            {
                rewardView.AmountLabel = "+" + info.TotalNumRewards;
                ObjectTemplate item;
                Quaternion qo = Quaternion.identity;
                if (ComponentTemplate.ComponentTemplates.ContainsKey(info.Item))
                {
                    var ct = ComponentTemplate.ComponentTemplates[info.Item];
                    item = ct;
                    qo = Quaternion.Euler(10, 120, 0);
                }
                else
                {
                    item = ObjectTemplate.Templates[info.Item];
                }
                resource = TemplateCache.getTemplate(item.getModelTemplate());
                icon = (GameObject)UnityEngine.Object.Instantiate(resource);
                icon.transform.parent = rewardView.Reward.transform;
                icon.transform.localScale = Vector3.one * item.DisplayScale * .8f;
                icon.transform.localPosition = new Vector3(-21, 0, -50);
                // Ids beginning with "challenge" get their own rotation, which overrides the
                // component tilt.
                if (item.Id.StartsWith("challenge"))
                {
                    icon.transform.localRotation = Quaternion.Euler(24, 115, -47);
                }
                else
                {
                    icon.transform.localRotation = qo;
                }


                if (item is ComponentTemplate)
                {
                    (item as ComponentTemplate).modifyModel(icon);
                }

            }
            else
            {
                // Default label for resource rows. The XP and rating cases overwrite it with plain
                // number formatting.
                rewardView.AmountLabel = "+" + TextUtils.getResourceString(info.ResourceType, info.Amount);

                // Codes not listed here, such as a type above 2, get a label but no icon.
                switch (info.ResourceType)
                {
                    case RESOURCE_CREDIT:
                        resource = TemplateCache.getTemplate("Resources/Prefabs/UICredit");
                        icon = (GameObject)UnityEngine.Object.Instantiate(resource);
                        icon.transform.parent = rewardView.Reward.transform;
                        icon.transform.localScale = Vector3.one * 1.5f;
                        icon.transform.localPosition = new Vector3(0, 0, 0);
                        break;

                    case RESOURCE_PLASMA:
                        resource = TemplateCache.getTemplate("Resources/Prefabs/UIPhazon");
                        icon = (GameObject)UnityEngine.Object.Instantiate(resource);
                        icon.transform.parent = rewardView.Reward.transform;
                        icon.transform.localScale = Vector3.one * 1.5f;
                        icon.transform.localPosition = Vector3.zero;
                        break;

                    case INDEX_XP:
                        resource = TemplateCache.getTemplate("Resources/Prefabs/UIXP");
                        icon = (GameObject)UnityEngine.Object.Instantiate(resource);
                        icon.transform.parent = rewardView.Reward.transform;
                        icon.transform.localScale = Vector3.one * 1.5f;
                        icon.transform.localPosition = new Vector3(-7, 6, -20);
                        rewardView.AmountLabel = "+" + Localizer.formatNumber((int)info.Amount);
                        break;

                    case RESOURCE_MERIT:
                        resource = TemplateCache.getTemplate("Resources/Prefabs/UIInfluence");
                        icon = (GameObject)UnityEngine.Object.Instantiate(resource);
                        icon.transform.parent = rewardView.Reward.transform;
                        icon.transform.localScale = Vector3.one * 1.5f;
                        icon.transform.localPosition = new Vector3(-4, 0, -20);
                        break;

                    case INDEX_RATING:
                        resource = TemplateCache.getTemplate("Resources/Prefabs/UIRating");
                        icon = (GameObject)UnityEngine.Object.Instantiate(resource);
                        icon.transform.parent = rewardView.Reward.transform;
                        icon.transform.localScale = Vector3.one * 100f;
                        icon.transform.localPosition = new Vector3(-7, 6, -20);
                        // For a negative rating no "+" is added, since the formatted number
                        // already carries the minus sign.
                        rewardView.Negative = info.Amount < 0;
                        rewardView.AmountLabel = (rewardView.Negative ? string.Empty : "+") + Localizer.formatNumber((int)info.Amount);
                        break;
                }
            }

            // Puts the reward object on the same layer as m_parent, so the newly created icon is
            // drawn with the rest of the screen.
            UnityUtils.SetLayer(rewardView.Reward, m_parent.gameObject.layer);
        }

        /// <summary>
        /// Only drops references. The anchors and reward views already created remain in the scene.
        /// </summary>
        public void Destroy()
        {
            m_enqueuedRewards = null;
            m_rewardAnchors = null;
            m_rewardQueue = null;
            m_parent = null;
        }
    }
}
