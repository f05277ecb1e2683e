/*
 * Tutorial action that finishes once the home map metadata owns a configured sector, checked on
 * every update.
 */
using System;
using System.Collections.Generic;
using metaMap;
using settings;
using world;

namespace tutorial
{
    public class WaitForMetaSectorUnlock : Action
    {
        private int m_id;

        public WaitForMetaSectorUnlock(Dictionary<string, object> data) : base(data)
        {
        }

        public override void init()
        {
            base.init();
            int zone = SettingsReader.getPossibleInt(m_data, "Zone");
            int sector = SettingsReader.getPossibleInt(m_data, "Sector");
            // Packs zone into the high 16 bits and sector into the low bits to form the id that
            // ownsSector takes; zone 3, sector 2 gives 196610.
            m_id = zone << 16 | sector;
        }

        public override bool update(float time)
        {
            MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
            return metaData.ownsSector(m_id);
        }
    }
}
