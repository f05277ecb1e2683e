/*
 * Picks items whose required command rank, not their required level, equals the new level.
 */
using settings;

namespace world.ui
{
    public class CommandRankLevelupItems : LevelupItems
    {
        protected override bool validItem(ObjectTemplate template, int level) {
            return template.RequiredCommandRank == level;
        }

    }
}
