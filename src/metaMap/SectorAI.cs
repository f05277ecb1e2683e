/*
 * Runs one map sector through a string-keyed state machine. init stores the sector id, keeps the
 * GameObject hidden and turns its Update off. activate then registers every sector state, each
 * built with the sector id and the keys of the states it may hand over to; it restores the current
 * state from stateData and only then shows and enables the object. Update advances the machine
 * each frame unless the meta map is paused, and clicks reach it only when the camera is zoomed
 * past the detail threshold. OnDestroy disposes it, and init must run before activate because
 * every state captures Id.
 */
using UnityEngine;
using Engine;

namespace metaMap
{
    /// <summary>
    /// Each state constant is the key a state is registered under and also the value other states
    /// receive as their target, so keys must stay distinct for each target to name exactly one
    /// registered state.
    /// </summary>
    public class SectorAI : MonoBehaviour
    {
        /// <summary>
        /// Holds the same text as the name of the private onClicked handler below.
        /// </summary>
        public const string CLICKED = "onClicked";
        public const string STATE_NONE = "n";
        public const string STATE_HOME = "h";
        public const string STATE_ENTRY = "en";
        public const string STATE_REWARDS = "r";
        public const string STATE_NPC = "npc";
        public const string STATE_ARENA_HUB = "ah";
        public const string STATE_ARENA_LOCKED = "al";
        public const string STATE_ARENA_PENDING_UNLOCK = "apu";
        public const string STATE_ARENA = "a";
        public const string STATE_ARENA_SCAN = "as";
        public const string STATE_ARENA_WIN_COOLDOWN = "awcd";
        public const string STATE_ARENA_LOSS_COOLDOWN = "alcd";
        public const string STATE_ARENA_WIN_PENDING_ARENA = "apa";
        public const string STATE_ARENA_LOSS_PENDING_ARENA = "apal";
        public const string STATE_BLACK_MARKET_LOCKED = "bml";
        public const string STATE_BLACK_MARKET_PENDING = "bmp";
        public const string STATE_BLACK_MARKET = "bm";
        public const string STATE_BLACK_MARKET_EMBARK = "bme";
        public const string STATE_BLACK_MARKET_SEARCH = "bms";
        public const string STATE_BLACK_MARKET_PENDING_SEARCH_COMPLETE = "bmpsc";
        public const string STATE_BLACK_MARKET_RETURN = "bmr";
        public const string STATE_BLACK_MARKET_COOLDOWN = "bmcd";
        public const string STATE_BLACK_MARKET_PENDING_COOLDOWN_COMPLETE = "bmpcc";
        public const string STATE_BLACK_MARKET_NONE_PENDING_TARGET = "bmnpt";
        public const string STATE_BLACK_MARKET_NONE_PENDING_CLOSE = "bmnpc";
        public const string STATE_BLACK_MARKET_CLAIMED_PENDING_TARGET = "bmcpt";
        public const string STATE_BLACK_MARKET_CLAIMED_PENDING_CLOSE = "bmcpc";
        public const string STATE_BLACK_MARKET_NPC_PENDING_TARGET = "bmnpcpt";
        public const string STATE_BLACK_MARKET_NPC_PENDING_CLOSE = "bmnpcpc";
        public const string STATE_BLACK_MARKET_NONE_TARGET = "bmnt";
        public const string STATE_BLACK_MARKET_CLAIMED_TARGET = "bmct";
        public const string STATE_BLACK_MARKET_NPC_TARGET = "bmnpct";
        public const string STATE_CHALLENGE_ENTRY = "cen";
        public const string STATE_CHALLENGE_LOCKED = "cl";
        public const string STATE_CHALLENGE_UNLOCKED = "cu";
        public const string STATE_CHALLENGE_COOLDOWN = "ccd";
        public const string STATE_CHALLENGE_TIMOUT = "ct";
        public const string STATE_CHALLENGE_PENDING = "cp";
        public const string STATE_REWARDS_UNKNOWN = "ru";
        public const string STATE_REWARDS_LOCKED = "rl";
        public const string STATE_OPERATION_UPGRADE = "ou";
        public const string STATE_OPERATION_PENDING_UPGRADE = "pou";
        public const string STATE_PENDING_REWARDS = "pr";
        public const string STATE_PENDING_REWARDS_LOCKED = "prl";
        public const string STATE_BOSS = "b";
        public const string STATE_BOSS_LOCKED = "bl";
        public const string STATE_BOSS_UNSCANNED = "bu";
        public const string STATE_UNSCANNED = "u";
        public const string STATE_NPC_UNSCANNED = "unpc";
        public const string STATE_ENEMY = "e";
        public const string STATE_PENDING_ENEMY_TO_UNSCANNED = "peu";
        public const string STATE_CLAIMING = "cg";
        public const string STATE_OPERATION = "o";
        public const string STATE_OPERATION_BATTLE_POINTS = "obp";
        public const string STATE_OPERATION_INFLUENCE = "oi";
        public const string STATE_PENDING_OPERATION = "po";
        public const string STATE_OPERATION_COLLECT = "oc";
        public const string STATE_OPERATION_COOLDOWN = "ocd";
        public const string STATE_PENDING_CLAIM = "pc";
        public const string STATE_CLAIMED = "c";
        public const string STATE_COOLDOWN = "cd";
        public const string STATE_BOSS_COOLDOWN = "bcd";
        public const string STATE_THREAT = "t";
        public const string STATE_REVENGE_ATTACK = "ra";
        public const string STATE_REVENGE_COOLDOWN = "rcl";
        public const string STATE_PREVIEW = "prv";
        public const string STATE_ZONE_WAR = "zw";
        public const string STATE_SCANNING = "ts";
        public const string STATE_BOSS_SCANNING = "bs";
        public const string STATE_FIND_NEW = "tfn";
        public const string STATE_ENEMY_TO_UNSCANNED = "teu";
        public const string STATE_NPC_SCANNING = "tnpcs";
        public const string STATE_NONE_TO_UNSCANNED = "tnu";
        public const string STATE_NPC_TO_UNSCANNED = "tnpcu";
        public const string STATE_PENDING_CLAIM_TO_CLAIMED = "tpcc";
        public const string STATE_BOSS_LOCKED_TO_BOSS = "tblb";
        public const string STATE_ENTRY_TO_CLAIMED = "tec";
        public const string STATE_ENTRY_TO_ENTRY = "see";
        public const string STATE_ENEMY_TO_CLAIMING = "temc";
        public const string STATE_ENEMY_TO_COOLDOWN = "temcl";
        public const string STATE_ENEMY_TO_ENEMY = "temem";
        public const string STATE_ARENA_LOCKED_TO_UNLOCKED = "talu";
        public const string STATE_ARENA_TO_WIN_COOLDOWN = "tawcl";
        public const string STATE_ARENA_TO_LOSS_COOLDOWN = "talcl";
        public const string STATE_ARENA_PENDING_TO_ARENA = "tapa";
        public const string STATE_BOSS_TO_CLAIMING = "tbc";
        public const string STATE_BOSS_TO_COOLDOWN = "tbcl";
        public const string STATE_THREAT_TO_ENEMY = "tte";
        public const string STATE_THREAT_TO_THREAT = "ttt";
        public const string STATE_THREAT_TO_CLAIMED = "ttc";
        public const string STATE_CLAIMED_TO_THREAT = "tct";
        public const string STATE_CLAIMED_TO_REVENGE_ATTACK = "tcra";
        public const string STATE_PENDING_REWARDS_TO_REWARDS = "tprr";
        public const string STATE_PENDING_REWARDS_LOCKED_TO_LOCKED = "tpll";
        public const string STATE_CHALLENGE_TO_CLAIMED = "tcc";
        public const string STATE_CHALLENGE_TO_ENTRY = "tce";
        public const string STATE_CHALLENGE_LOCKED_TO_UNLOCKED = "tcll";
        public const string STATE_CHALLENGE_TO_CLAIMING = "tccg";
        public const string STATE_CHALLENGE_TO_COOLDOWN = "tccl";
        public const string STATE_CHALLENGE_PENDING_TO_CHALLENGE = "tcpc";
        public const string STATE_REVENGE_TO_CLAIMED = "trc";
        public const string STATE_REVENGE_TO_COOLDOWN = "trcl";
        public const string STATE_REVENGE_ATTACK_TO_CLAIMED = "trac";
        public const string STATE_BLACK_MARKET_PENDING_TO_UNLOCKED = "tbpu";
        public const string STATE_BLACK_MARKET_NONE_TO_CLOSED = "tbmnc";
        public const string STATE_BLACK_MARKET_CLAIMED_TO_CLOSED = "tbmcc";
        public const string STATE_BLACK_MARKET_NPC_TO_CLOSED = "tbmnpcc";
        public const string STATE_REWARDS_UNKNOWN_TO_LOCKED = "trul";

        /// <summary>
        /// Prefab path handed only to the two boss transitions; every other
        /// SectorTransitionEnemyToState below gets null in that slot.
        /// </summary>
        private const string BOSS_MODEL = "Meta2/Prefabs/SectorBoss3D";

        /// <summary>
        /// Sector id set by init and passed as the first argument to every state built in activate.
        /// </summary>
        public int Id;

        /// <summary>
        /// Null until activate builds it and again after OnDestroy disposes it; Update checks for
        /// null, so nothing is ticked in either window.
        /// </summary>
        private Statemachine m_stateMachine;

        /// <summary>
        /// Parks the component: with enabled false Unity does not call Update, useGUILayout false
        /// turns off the GUILayout pass, and the inactive GameObject stays hidden until activate
        /// turns both back on.
        /// </summary>
        public void init(int id)
        {
            Id = id;
            enabled = false;
            useGUILayout = false;
            gameObject.SetActive(false);
        }

        public void activate(string stateData)
        {
            // A fresh machine is built on each call, bound to this GameObject.
            m_stateMachine = new Statemachine(gameObject, "SectorAI");

            // unclaimed sectors
            m_stateMachine.addState(STATE_NONE, new SectorNone(Id, STATE_NONE_TO_UNSCANNED, STATE_BLACK_MARKET_NONE_PENDING_TARGET));
            // STATE_NONE above leads either here or into the black-market target chain; this
            // transition settles the sector in STATE_UNSCANNED, where the enemy states below take
            // over.
            m_stateMachine.addState(STATE_NONE_TO_UNSCANNED, new SectorTransitionNoneToUnlocked(Id, STATE_UNSCANNED));
            // Black-market loop for an unclaimed sector: the pending target goes to the target
            // state or straight to pending close, the target state also ends at pending close, and
            // the close transition returns to STATE_NONE.
            m_stateMachine.addState(STATE_BLACK_MARKET_NONE_PENDING_TARGET, new SectorPendingBlackMarketTarget(Id, STATE_BLACK_MARKET_NONE_TARGET, STATE_BLACK_MARKET_NONE_PENDING_CLOSE));
            m_stateMachine.addState(STATE_BLACK_MARKET_NONE_TARGET, new SectorBlackMarketTarget(Id, STATE_BLACK_MARKET_NONE_PENDING_CLOSE));
            m_stateMachine.addState(STATE_BLACK_MARKET_NONE_PENDING_CLOSE, new SectorBlackMarketPendingClose(Id, STATE_BLACK_MARKET_NONE_TO_CLOSED));
            // Passes true here and for the NPC loop, but false for the claimed loop's close
            // transition.
            m_stateMachine.addState(STATE_BLACK_MARKET_NONE_TO_CLOSED, new SectorTransitionBlackMarketToClose(Id, STATE_NONE, true));
            // Home, like the arena hub below, gets only the sector id and names no next state.
            m_stateMachine.addState(STATE_HOME, new SectorHome(Id));

            // arena
            m_stateMachine.addState(STATE_ARENA_HUB, new SectorArenaHub(Id));
            // Arena path: locked, pending unlock, an unlock transition, then STATE_ARENA_SCAN,
            // which leads into STATE_ARENA.
            m_stateMachine.addState(STATE_ARENA_LOCKED, new SectorArenaLocked(Id, STATE_ARENA_PENDING_UNLOCK));
            m_stateMachine.addState(STATE_ARENA_PENDING_UNLOCK, new SectorArenaPendingUnlock(Id, STATE_ARENA_LOCKED_TO_UNLOCKED));
            m_stateMachine.addState(STATE_ARENA_LOCKED_TO_UNLOCKED, new SectorTransitionPendingArenaLockedToUnlocked(Id, STATE_ARENA_SCAN));
            m_stateMachine.addState(STATE_ARENA_SCAN, new SectorArenaScan(Id, STATE_ARENA));
            // The third key is the rescan target: once the arena's start time has run past the
            // timeout, SectorArena.Success returns STATE_ARENA_SCAN instead of the win transition.
            m_stateMachine.addState(STATE_ARENA, new SectorArena(Id, STATE_ARENA_TO_WIN_COOLDOWN, STATE_ARENA_TO_LOSS_COOLDOWN, STATE_ARENA_SCAN));
            // Win and loss run through parallel chains (transition, cooldown, pending arena) that
            // differ only in their keys and the bool, which SectorArenaCooldown keeps to pick the
            // victory model; both chains meet again at STATE_ARENA_PENDING_TO_ARENA.
            m_stateMachine.addState(STATE_ARENA_TO_WIN_COOLDOWN, new SectorTransitionArenaToState(Id, STATE_ARENA_WIN_COOLDOWN, true));
            m_stateMachine.addState(STATE_ARENA_TO_LOSS_COOLDOWN, new SectorTransitionArenaToState(Id, STATE_ARENA_LOSS_COOLDOWN, false));
            m_stateMachine.addState(STATE_ARENA_WIN_COOLDOWN, new SectorArenaCooldown(Id, STATE_ARENA_WIN_PENDING_ARENA, true));
            m_stateMachine.addState(STATE_ARENA_LOSS_COOLDOWN, new SectorArenaCooldown(Id, STATE_ARENA_LOSS_PENDING_ARENA, false));
            m_stateMachine.addState(STATE_ARENA_WIN_PENDING_ARENA, new SectorPendingArena(Id, STATE_ARENA_PENDING_TO_ARENA, true));
            m_stateMachine.addState(STATE_ARENA_LOSS_PENDING_ARENA, new SectorPendingArena(Id, STATE_ARENA_PENDING_TO_ARENA, false));
            // Both pending-arena states end here, so either result leads back through
            // STATE_ARENA_SCAN.
            m_stateMachine.addState(STATE_ARENA_PENDING_TO_ARENA, new SectorTransitionPendingArenaToArena(Id, STATE_ARENA_SCAN));

            // entry
            m_stateMachine.addState(STATE_ENTRY, new SectorEntry(Id, STATE_ENTRY_TO_CLAIMED, STATE_ENTRY_TO_ENTRY));
            // Entry either becomes claimed or reruns itself through a transition back to
            // STATE_ENTRY; the same two transition classes also serve the challenge entry below.
            m_stateMachine.addState(STATE_ENTRY_TO_CLAIMED, new SectorTransitionEntryToClaimed(Id, STATE_CLAIMED, true));
            // Reuses the enemy transition with false and no model to loop back to STATE_ENTRY.
            m_stateMachine.addState(STATE_ENTRY_TO_ENTRY, new SectorTransitionEnemyToState(Id, STATE_ENTRY, false, null));

            // enemies
            m_stateMachine.addState(STATE_UNSCANNED, new SectorUnscanned(Id, STATE_SCANNING));
            // Scanning resolves to STATE_ENEMY or falls back to STATE_UNSCANNED; the
            // STATE_FIND_NEW registration reuses this class with true and STATE_ENEMY for both
            // outcomes.
            m_stateMachine.addState(STATE_SCANNING, new SectorScanning(Id, STATE_ENEMY, STATE_UNSCANNED, false));
            // The timed enemy has four exits: a win transition to STATE_CLAIMING, a loss
            // transition to STATE_COOLDOWN, STATE_FIND_NEW for a rescan, and a transition back to
            // STATE_ENEMY; the cooldown then returns to STATE_ENEMY.
            m_stateMachine.addState(STATE_ENEMY, new SectorTimedEnemy(Id, STATE_ENEMY_TO_CLAIMING, STATE_ENEMY_TO_COOLDOWN, STATE_FIND_NEW, STATE_ENEMY_TO_ENEMY));
            m_stateMachine.addState(STATE_ENEMY_TO_CLAIMING, new SectorTransitionEnemyToState(Id, STATE_CLAIMING, true, null));
            m_stateMachine.addState(STATE_ENEMY_TO_COOLDOWN, new SectorTransitionEnemyToState(Id, STATE_COOLDOWN, false, null));
            m_stateMachine.addState(STATE_ENEMY_TO_ENEMY, new SectorTransitionEnemyToState(Id, STATE_ENEMY, false, null));
            m_stateMachine.addState(STATE_COOLDOWN, new SectorEnemyCooldown(Id, STATE_ENEMY));
            m_stateMachine.addState(STATE_FIND_NEW, new SectorScanning(Id, STATE_ENEMY, STATE_ENEMY, true));
            // None of the constructor targets in this method names
            // STATE_PENDING_ENEMY_TO_UNSCANNED; its own chain ends back at STATE_UNSCANNED.
            m_stateMachine.addState(STATE_PENDING_ENEMY_TO_UNSCANNED, new SectorPendingEnemyToUnscanned(Id, STATE_ENEMY_TO_UNSCANNED));
            m_stateMachine.addState(STATE_ENEMY_TO_UNSCANNED, new SectorTransitionEnemyToUnscanned(Id, STATE_UNSCANNED));

            // npc
            m_stateMachine.addState(STATE_NPC, new SectorNone(Id, STATE_NPC_TO_UNSCANNED, STATE_BLACK_MARKET_NPC_PENDING_TARGET));
            // NPC sectors reuse SectorNone with their own targets, so they follow the same unlock
            // and black-market steps as unclaimed sectors but stay on the NPC keys; NPC scanning
            // then resolves to STATE_ENEMY or back to STATE_NPC_UNSCANNED.
            m_stateMachine.addState(STATE_NPC_TO_UNSCANNED, new SectorTransitionNoneToUnlocked(Id, STATE_NPC_UNSCANNED));
            m_stateMachine.addState(STATE_NPC_UNSCANNED, new SectorUnscanned(Id, STATE_NPC_SCANNING));
            m_stateMachine.addState(STATE_NPC_SCANNING, new SectorNpcScanning(Id, STATE_ENEMY, STATE_NPC_UNSCANNED));
            m_stateMachine.addState(STATE_BLACK_MARKET_NPC_PENDING_TARGET, new SectorPendingBlackMarketTarget(Id, STATE_BLACK_MARKET_NPC_TARGET, STATE_BLACK_MARKET_NPC_PENDING_CLOSE));
            m_stateMachine.addState(STATE_BLACK_MARKET_NPC_TARGET, new SectorBlackMarketTarget(Id, STATE_BLACK_MARKET_NPC_PENDING_CLOSE));
            m_stateMachine.addState(STATE_BLACK_MARKET_NPC_PENDING_CLOSE, new SectorBlackMarketPendingClose(Id, STATE_BLACK_MARKET_NPC_TO_CLOSED));
            // Closing the NPC black-market loop returns to STATE_NPC, not STATE_NONE.
            m_stateMachine.addState(STATE_BLACK_MARKET_NPC_TO_CLOSED, new SectorTransitionBlackMarketToClose(Id, STATE_NPC, true));

            // black market
            m_stateMachine.addState(STATE_BLACK_MARKET_LOCKED, new SectorBlackMarketLocked(Id, STATE_BLACK_MARKET_PENDING));
            // Black-market chain: pending, unlock transition, open market, embark, search, pending
            // search complete, return, cooldown, pending cooldown complete and back to
            // STATE_BLACK_MARKET; embark's second key sends it straight back to the open market.
            m_stateMachine.addState(STATE_BLACK_MARKET_PENDING, new SectorPendingBlackMarket(Id, STATE_BLACK_MARKET_PENDING_TO_UNLOCKED));
            m_stateMachine.addState(STATE_BLACK_MARKET_PENDING_TO_UNLOCKED, new SectorTransitionBlackMarketPendingToUnlocked(Id, STATE_BLACK_MARKET));
            m_stateMachine.addState(STATE_BLACK_MARKET, new SectorBlackMarket(Id, STATE_BLACK_MARKET_EMBARK));
            m_stateMachine.addState(STATE_BLACK_MARKET_EMBARK, new SectorBlackMarketEmbark(Id, STATE_BLACK_MARKET_SEARCH, STATE_BLACK_MARKET));
            m_stateMachine.addState(STATE_BLACK_MARKET_SEARCH, new SectorBlackMarketSearch(Id, STATE_BLACK_MARKET_PENDING_SEARCH_COMPLETE));
            m_stateMachine.addState(STATE_BLACK_MARKET_PENDING_SEARCH_COMPLETE, new SectorPendingBlackMarketSearchComplete(Id, STATE_BLACK_MARKET_RETURN));
            m_stateMachine.addState(STATE_BLACK_MARKET_RETURN, new SectorBlackMarketReturn(Id, STATE_BLACK_MARKET_COOLDOWN));
            m_stateMachine.addState(STATE_BLACK_MARKET_COOLDOWN, new SectorBlackMarketCooldown(Id, STATE_BLACK_MARKET_PENDING_COOLDOWN_COMPLETE));
            m_stateMachine.addState(STATE_BLACK_MARKET_PENDING_COOLDOWN_COMPLETE, new SectorPendingBlackMarketCooldownComplete(Id, STATE_BLACK_MARKET));

            // challenges
            m_stateMachine.addState(STATE_CHALLENGE_ENTRY, new SectorChallengeEntry(Id, STATE_CHALLENGE_TO_CLAIMED, STATE_CHALLENGE_TO_ENTRY));
            // Challenge entry shares the entry transition classes: the true transition moves to
            // STATE_CLAIMED, while the false enemy transition loops back to STATE_CHALLENGE_ENTRY.
            m_stateMachine.addState(STATE_CHALLENGE_TO_CLAIMED, new SectorTransitionEntryToClaimed(Id, STATE_CLAIMED, true));
            m_stateMachine.addState(STATE_CHALLENGE_TO_ENTRY, new SectorTransitionEnemyToState(Id, STATE_CHALLENGE_ENTRY, false, null));
            // Locked challenges unlock into STATE_CHALLENGE_TIMOUT, a SectorClaiming with an empty
            // third argument, then pass through a pending claim and a transition to
            // STATE_CHALLENGE_UNLOCKED.
            m_stateMachine.addState(STATE_CHALLENGE_LOCKED, new SectorChallengeLocked(Id, STATE_CHALLENGE_LOCKED_TO_UNLOCKED));
            m_stateMachine.addState(STATE_CHALLENGE_LOCKED_TO_UNLOCKED, new SectorTransitionChallengeLockedToUnlocked(Id, STATE_CHALLENGE_TIMOUT));
            m_stateMachine.addState(STATE_CHALLENGE_TIMOUT, new SectorClaiming(Id, STATE_CHALLENGE_PENDING, string.Empty));
            m_stateMachine.addState(STATE_CHALLENGE_PENDING, new SectorPendingClaim(Id, STATE_CHALLENGE_PENDING_TO_CHALLENGE));
            m_stateMachine.addState(STATE_CHALLENGE_PENDING_TO_CHALLENGE, new SectorTransitionPendingChallengeToChallenge(Id, STATE_CHALLENGE_UNLOCKED));
            // The unlocked challenge wins through a transition straight to STATE_CLAIMED, rather
            // than the STATE_CLAIMING step that enemies and bosses use. It loses into its own
            // cooldown, which returns to STATE_CHALLENGE_UNLOCKED.
            m_stateMachine.addState(STATE_CHALLENGE_UNLOCKED, new SectorChallenge(Id, STATE_CHALLENGE_TO_CLAIMING, STATE_CHALLENGE_TO_COOLDOWN));
            m_stateMachine.addState(STATE_CHALLENGE_TO_CLAIMING, new SectorTransitionEnemyToState(Id, STATE_CLAIMED, true, null));
            m_stateMachine.addState(STATE_CHALLENGE_TO_COOLDOWN, new SectorTransitionEnemyToState(Id, STATE_CHALLENGE_COOLDOWN, false, null));
            m_stateMachine.addState(STATE_CHALLENGE_COOLDOWN, new SectorEnemyCooldown(Id, STATE_CHALLENGE_UNLOCKED));

            // boss
            m_stateMachine.addState(STATE_BOSS_LOCKED, new SectorBossLocked(Id, STATE_BOSS_LOCKED_TO_BOSS));
            // The boss path mirrors the enemy path: the lock transition leads to an unscanned
            // boss, and boss scanning resolves to STATE_BOSS or back to STATE_BOSS_UNSCANNED.
            m_stateMachine.addState(STATE_BOSS_LOCKED_TO_BOSS, new SectorTransitionBossLockedToBoss(Id, STATE_BOSS_UNSCANNED));
            m_stateMachine.addState(STATE_BOSS_UNSCANNED, new SectorUnscanned(Id, STATE_BOSS_SCANNING));
            m_stateMachine.addState(STATE_BOSS_SCANNING, new SectorBossScanning(Id, STATE_BOSS, STATE_BOSS_UNSCANNED));
            // Boss outcomes use the shared enemy transition with BOSS_MODEL: a win joins the
            // common STATE_CLAIMING chain, and a loss goes to a boss cooldown that returns to
            // STATE_BOSS.
            m_stateMachine.addState(STATE_BOSS, new SectorBoss(Id, STATE_BOSS_TO_CLAIMING, STATE_BOSS_TO_COOLDOWN));
            m_stateMachine.addState(STATE_BOSS_TO_CLAIMING, new SectorTransitionEnemyToState(Id, STATE_CLAIMING, true, BOSS_MODEL));
            m_stateMachine.addState(STATE_BOSS_TO_COOLDOWN, new SectorTransitionEnemyToState(Id, STATE_BOSS_COOLDOWN, false, BOSS_MODEL));
            m_stateMachine.addState(STATE_BOSS_COOLDOWN, new SectorEnemyCooldown(Id, STATE_BOSS));

            // rewards and operations
            m_stateMachine.addState(STATE_REWARDS_UNKNOWN, new SectorRewardsUnknown(Id, STATE_REWARDS_UNKNOWN_TO_LOCKED));
            // Rewards start unknown, become locked, then pending;
            // SectorTransitionRewardsToAvailable is used with true toward STATE_REWARDS and with
            // false toward STATE_REWARDS_LOCKED.
            m_stateMachine.addState(STATE_REWARDS_UNKNOWN_TO_LOCKED, new SectorTransitionRewardsToLocked(Id, STATE_REWARDS_LOCKED));
            m_stateMachine.addState(STATE_REWARDS_LOCKED, new SectorRewardsLocked(Id, STATE_PENDING_REWARDS));
            m_stateMachine.addState(STATE_PENDING_REWARDS, new SectorPendingRewards(Id, STATE_PENDING_REWARDS_TO_REWARDS));
            m_stateMachine.addState(STATE_PENDING_REWARDS_TO_REWARDS, new SectorTransitionRewardsToAvailable(Id, STATE_REWARDS, true));
            // From STATE_REWARDS the sector can start an operation, drop to pending-locked, or
            // upgrade; several operation states also take STATE_PENDING_REWARDS_LOCKED as a second
            // exit.
            m_stateMachine.addState(STATE_REWARDS, new SectorRewards(Id, STATE_OPERATION, STATE_PENDING_REWARDS_LOCKED, STATE_OPERATION_UPGRADE));
            m_stateMachine.addState(STATE_OPERATION, new SectorOperation(Id, STATE_PENDING_OPERATION, STATE_PENDING_REWARDS_LOCKED));
            // No registration here names the battle-points or influence operation as a target;
            // both go on to STATE_OPERATION_COOLDOWN.
            m_stateMachine.addState(STATE_OPERATION_BATTLE_POINTS, new SectorOperationBattlePoints(Id, STATE_OPERATION_COOLDOWN, STATE_PENDING_REWARDS_LOCKED));
            m_stateMachine.addState(STATE_OPERATION_INFLUENCE, new SectorOperationInfluence(Id, STATE_OPERATION_COOLDOWN, STATE_PENDING_REWARDS_LOCKED));
            m_stateMachine.addState(STATE_PENDING_REWARDS_LOCKED, new SectorPendingRewardsLocked(Id, STATE_PENDING_REWARDS_LOCKED_TO_LOCKED));
            m_stateMachine.addState(STATE_PENDING_REWARDS_LOCKED_TO_LOCKED, new SectorTransitionRewardsToAvailable(Id, STATE_REWARDS_LOCKED, false));
            // Operation flow: pending operation, collect, cooldown, which returns to STATE_REWARDS
            // or STATE_REWARDS_LOCKED; an upgrade goes through a pending upgrade back to
            // STATE_REWARDS.
            m_stateMachine.addState(STATE_PENDING_OPERATION, new SectorPendingOperation(Id, STATE_OPERATION_COLLECT, STATE_PENDING_REWARDS_LOCKED));
            m_stateMachine.addState(STATE_OPERATION_COLLECT, new SectorOperationCollect(Id, STATE_OPERATION_COOLDOWN));
            m_stateMachine.addState(STATE_OPERATION_UPGRADE, new SectorOperationUpgrade(Id, STATE_OPERATION_PENDING_UPGRADE));
            m_stateMachine.addState(STATE_OPERATION_PENDING_UPGRADE, new SectorPendingOperationUpgrade(Id, STATE_REWARDS));
            m_stateMachine.addState(STATE_OPERATION_COOLDOWN, new SectorOperationCooldown(Id, STATE_REWARDS, STATE_REWARDS_LOCKED));

            // claiming
            m_stateMachine.addState(STATE_CLAIMING, new SectorClaiming(Id, STATE_PENDING_CLAIM, string.Empty));
            // Shared claim chain entered from enemy and boss wins: claiming, pending claim, then a
            // transition to STATE_CLAIMED.
            m_stateMachine.addState(STATE_PENDING_CLAIM, new SectorPendingClaim(Id, STATE_PENDING_CLAIM_TO_CLAIMED));
            m_stateMachine.addState(STATE_PENDING_CLAIM_TO_CLAIMED, new SectorTransitionPendingClaimToClaimed(Id, STATE_CLAIMED));
            // A claimed sector can turn into a revenge attack or a threat; the revenge transition
            // also receives STATE_CLAIMED as a second target.
            m_stateMachine.addState(STATE_CLAIMED, new SectorClaimed(Id, STATE_CLAIMED_TO_REVENGE_ATTACK, STATE_CLAIMED_TO_THREAT));
            m_stateMachine.addState(STATE_CLAIMED_TO_THREAT, new SectorTransitionClaimedToThreat(Id, STATE_THREAT));
            m_stateMachine.addState(STATE_CLAIMED_TO_REVENGE_ATTACK, new SectorTransitionClaimedToRevengeAttack(Id, STATE_REVENGE_ATTACK, STATE_CLAIMED));
            // Black-market loop for a claimed sector, built like the unclaimed one but closing
            // back to STATE_CLAIMED with false.
            m_stateMachine.addState(STATE_BLACK_MARKET_CLAIMED_PENDING_TARGET, new SectorPendingBlackMarketTarget(Id, STATE_BLACK_MARKET_CLAIMED_TARGET, STATE_BLACK_MARKET_CLAIMED_PENDING_CLOSE));
            m_stateMachine.addState(STATE_BLACK_MARKET_CLAIMED_TARGET, new SectorBlackMarketTarget(Id, STATE_BLACK_MARKET_CLAIMED_PENDING_CLOSE));
            m_stateMachine.addState(STATE_BLACK_MARKET_CLAIMED_PENDING_CLOSE, new SectorBlackMarketPendingClose(Id, STATE_BLACK_MARKET_CLAIMED_TO_CLOSED));
            m_stateMachine.addState(STATE_BLACK_MARKET_CLAIMED_TO_CLOSED, new SectorTransitionBlackMarketToClose(Id, STATE_CLAIMED, false));

            // threats and revenge
            m_stateMachine.addState(STATE_THREAT, new SectorThreat(Id, STATE_THREAT_TO_CLAIMED, STATE_THREAT_TO_ENEMY, STATE_THREAT_TO_THREAT));
            // Threat exits: back to claimed, into STATE_ENEMY, or a rerun of STATE_THREAT, the
            // last two through SectorTransitionThreatToEnemy with true and false.
            m_stateMachine.addState(STATE_THREAT_TO_CLAIMED, new SectorTransitionThreatToState(Id, STATE_CLAIMED, true));
            m_stateMachine.addState(STATE_THREAT_TO_ENEMY, new SectorTransitionThreatToEnemy(Id, STATE_ENEMY, true));
            m_stateMachine.addState(STATE_THREAT_TO_THREAT, new SectorTransitionThreatToEnemy(Id, STATE_THREAT, false));
            // A revenge attack ends claimed or, after a loss transition, in a revenge cooldown
            // whose exits are STATE_ENEMY or the revenge-to-claimed transition.
            m_stateMachine.addState(STATE_REVENGE_ATTACK, new SectorRevengeAttack(Id, STATE_REVENGE_ATTACK_TO_CLAIMED, STATE_REVENGE_TO_COOLDOWN));
            m_stateMachine.addState(STATE_REVENGE_ATTACK_TO_CLAIMED, new SectorTransitionRevengeAttackToClaimed(Id, STATE_CLAIMED));
            m_stateMachine.addState(STATE_REVENGE_TO_COOLDOWN, new SectorTransitionEnemyToState(Id, STATE_REVENGE_COOLDOWN, false, null));
            m_stateMachine.addState(STATE_REVENGE_COOLDOWN, new SectorRevengeAttackCooldown(Id, STATE_ENEMY, STATE_REVENGE_ATTACK_TO_CLAIMED));

            // Preview and zone-war states get only the sector id and name no next state.
            m_stateMachine.addState(STATE_PREVIEW, new SectorPreview(Id));
            m_stateMachine.addState(STATE_ZONE_WAR, new SectorZoneWar(Id));

            // Runs after every addState, so whichever state the data restores is already
            // registered.
            m_stateMachine.deserialize(stateData);

            // The object is shown and enabled only now, so Update never ticks a machine that is
            // still being built.
            gameObject.SetActive(true);
            enabled = true;
        }

        private void OnDestroy()
        {
            // The null check covers a component destroyed before activate; clearing the field
            // afterwards keeps Update from touching the disposed machine.
            if (m_stateMachine != null)
            {
                m_stateMachine.dispose();
                m_stateMachine = null;
            }
        }

        private void Update()
        {
            // Nothing advances while the meta map is paused; the frame time of paused frames is
            // dropped, not saved up.
            if (m_stateMachine != null && !MetaMapInstance.Instance.Paused())
            {
                float deltaTime = Time.deltaTime;
                m_stateMachine.update(deltaTime);
            }
        }

        /// <summary>
        /// Handler whose name CLICKED holds; it forwards the click to the current state.
        /// </summary>
        private void onClicked()
        {
            // Clicks reach the machine only when CurrentZoom is below SECTOR_DETAIL_THRESHOLD; at
            // or above it they are ignored.
            if (MetaCamera.Instance.CurrentZoom < MetaCamera.SECTOR_DETAIL_THRESHOLD)
            {
                m_stateMachine.click();
            }
        }
    }
}
