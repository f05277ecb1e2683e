/*
 * A timed cooldown that follows an arena result: it shows the victory model after a win or the
 * arena model after a loss, with the cooldown material and a grey outline. Its mature time comes
 * from the second saved field and feeds the remaining-time popup text. Completion is reported to
 * the home MetaData under this state's Success key.
 */
using UnityEngine;
using Engine;
using settings;
using combat;
using metaMap;
using utils;
using entryPoint;

namespace metaMap
{
    public class SectorArenaCooldown : SectorTimed
    {
        private long m_matureTime;

        private bool m_win;

        public SectorArenaCooldown(int sectorId, string success, bool win) : base(sectorId, success, null)
        {
            m_win = win;
        }        

        public override void exit(Statemachine.EExitState exitState)
        {
            // The model is cleared only when leaving for another state.
            if (exitState == Statemachine.EExitState.EFromState)
            {
                clearModel();
            }

            base.exit(exitState);
        }

        public override void deserialize(string[] data)
        {
            base.deserialize(data);

            // Expects at least two saved fields; only the second is read here.
            m_matureTime = long.Parse(data[1]);
        }


        public override void click()
        {
            showSelection();

            SectorOptions options = SectorOptions.CreateSectorOptions(m_sectorId);
            options.Header = MetaMap.getSectorName(m_sectorId);
            options.OnBodyText = getBodyText;
        }

        protected override long getMatureTime()
        {
            return m_matureTime;
        }

        protected override Color getOutlineColor()
        {
            return Color.grey;
        }

        protected override string ModelUrl
        {
            get
            {
                return m_win ? "Meta2/Prefabs/SectorArenaVictory3D" : SectorArena.arenaModel(m_sectorId);
            }
        }

        protected override void onModelLoaded(GameObject model)
        {
            base.onModelLoaded(model);

            setCooldownMaterial(model);
        }

        /// <summary>
        /// Queues the completion with the home MetaData and reports success; the bribe flag is not
        /// used.
        /// </summary>
        protected override bool complete(long currentTime, bool bribe)
        {
            MetaData metaData = MetaData.getMetaData(world.UserSerialization.ELocation.Home);
            metaData.pendingArenaCooldownComplete(m_sectorId, Success, currentTime);
            return true;
        }

        private string getBodyText()
        {
            long time = TimeUtils.getServerTime();
            long endTime = getMatureTime();
            // The popup text shows the time left between now and the mature time, formatted by
            // TimeUtils.
            long delta = Timer.delta(time, endTime);
            return Localizer.lookup("meta", "arenaPopupCooldown", Localizer.sub("value", TimeUtils.format(delta)));
        }
    }
}
