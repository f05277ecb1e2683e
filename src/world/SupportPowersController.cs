/*
 * Base MonoBehaviour for support power screens: it gives store slots and queue entries empty hooks
 * to override and helpers that build the store list. getAvailablePowers goes through every power
 * template, keeps the available ones, and reduces each upgrade chain to one entry with
 * getHighestLevel. It then orders the list by the command rank of each chain's root tier.
 */
using UI;
using Engine;
using settings;
using UnityEngine;
using utils;

namespace world
{
    public class SupportPowersController : MonoBehaviour
    {
        protected virtual void queueChanged()
        {
        }

        public virtual void storeSlotSelected( StorePowerSlot slot )
        {
        }

        public virtual void closeToUpgradeCommandRankScreen()
        {
        }

        /// <summary>
        /// Compares by the required rank of each power's root tier, so all tiers of a chain sort
        /// together. With ranks 2 and 5 the result is -3, and p1 comes first.
        /// </summary>
        protected int sortPower( PowerTemplate p1, PowerTemplate p2 )
        {
            var root1 = UpgradeMatrix.getRoot( p1.Id );
            var root2 = UpgradeMatrix.getRoot( p2.Id );
            var template1 = PowerTemplate.PowerTemplates[ root1 ];
            var template2 = PowerTemplate.PowerTemplates[ root2 ];

            var diff = template1.RequiredCommandRank - template2.RequiredCommandRank;

            return diff;
        }

        /// <summary>
        /// Returns null for any template that is not a root, so each chain is counted once. For a
        /// root it walks forward while the player owns the next tier. With chain A to B to C,
        /// owning B but not C gives B; owning neither gives A.
        /// </summary>
        protected PowerTemplate getHighestLevel( PowerTemplate template )
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );

            var root = UpgradeMatrix.getRoot( template.Id );
            if( root == template.Id )
            {
                //it's the first tier
                var next = UpgradeMatrix.getNext( template.Id );
                if( next != template.Id )
                {
                    //has next tier. check if upgraded
                    while( player.inventoryCount( next ) > 0 )
                    {
                        template = PowerTemplate.PowerTemplates[ next ];

                        var nextnext = UpgradeMatrix.getNext( next );
                        // A tier whose next id is itself is the end of the chain.
                        if( next == nextnext )
                        {
                            //no more upgrades
                            break;
                        }

                        next = nextnext;
                    }
                }

                return template;
            }

            return null;
        }

        /// <summary>
        /// Only templates that pass isAvailable for the home player are considered before the chain
        /// is reduced.
        /// </summary>
        protected System.Collections.Generic.List<PowerTemplate> getAvailablePowers()
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );

            var orderedPowerList = new System.Collections.Generic.List<PowerTemplate>();

            foreach( var kvp in PowerTemplate.PowerTemplates )
            {
                if( kvp.Value.isAvailable(player) )
                {
                    var highestUpgradeName = getHighestLevel(kvp.Value);

                    if( highestUpgradeName != null )
                    {
                        orderedPowerList.Add( highestUpgradeName );
                    }
                }
            }

            orderedPowerList.Sort( sortPower );

            return orderedPowerList;
        }

        protected virtual void onClose()
        {
            Destroy( gameObject );
        }
    }
}
