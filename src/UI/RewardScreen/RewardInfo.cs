/*
 * One reward row in the reward queue. ResourceType is a resource number or a negative special
 * code, Index selects the anchor slot, and Item is set only for item rewards. TotalNumRewards
 * counts merged entries or the item quantity. The constructor sets it to 1.
 */
using System;
using UnityEngine;

namespace UI.RewardScreen
{
    public struct RewardInfo
    {
        public int            ResourceType;
        public float          Amount;
        public string         Label;
        public string         Item;
        public int            Index;
        public int            TotalNumRewards;

        public RewardInfo(int resourceType, float amount, string label, int index)
        {
            ResourceType = resourceType;
            Amount = amount;
            Label = label;
            Item = null;
            Index = index;
            TotalNumRewards = 1;
        }
    }
}
