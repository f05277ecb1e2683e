/*
 * Converts between experience points and levels, and gives the point value for each command-rank
 * cap, using curves from settings. Level thresholds grow by level × start × multiplier at each
 * step, while cap points grow geometrically.
 */
using UnityEngine;

namespace utils
{
	public class XPUtils
	{
		// Points for current level
		public static int getPointsForLevel(int uiLevel)
		{
			return pointsForLevel(uiLevel, settings.Settings.StartingLevelPoints, settings.Settings.PointsMultiplierPerLevel);
		}
		// Player level for this points value
		public static int getLevelFromPoints(int points)
		{
			// Walks the same curve as pointsForLevel. With start 100 and multiplier 0.5 the
			// thresholds are 100, 200 and 350, so 150 points gives level 2 and 50 gives level 1.
			// Returns -1 past the loop limit.
			float curStart = settings.Settings.StartingLevelPoints;
			float curMult = settings.Settings.PointsMultiplierPerLevel;
			float curPoints = curStart;
			int curLevel = 1;
			int curIndivLevel = 2;

			while (curIndivLevel < 100)
			{
				if (points < curPoints)
				{
					return curLevel;
				}
				curPoints += curIndivLevel * curStart * curMult;
				curIndivLevel++;
				curLevel++;
			}

			return -1;
		}

		// Points for current level cap
		public static int getPointsForCap(int commandRank)
		{
			float curStart = settings.Settings.CapLevelPoints;
			float curMult = settings.Settings.CapPointsMultiplierPerLevel;
			// Rank 1 gets the start value and each later rank multiplies it. For example, start
			// 1000 with multiplier 1.5 gives 2250 for rank 3. Ranks outside 1–99 give -1.
			for (int level = 1; level < 100; ++level)
			{
				if (level == commandRank)
				{
					return Mathf.RoundToInt(curStart);
				}
				else
				{
					curStart = curStart * curMult;
				}
			}

			return -1;
		}

		private static int pointsForLevel(int uiLevel, float start, float mult)
		{
			float curStart = start;
			int curLevel = 2;

			// Level 1 and below need no points.
			if (uiLevel < curLevel)
			{
				return 0;
			}

			while (curLevel < 100)
			{
				if (curLevel == uiLevel)
				{
					return (int)curStart;
				}
				curStart += curLevel * start * mult;
				curLevel++;
			}

			return -1;
		}

		public static float percentageToNextLevel(int level, int points)
		{
			int ptsForCurLevel = getPointsForLevel(level);
			int ptsForNextLevel = getPointsForLevel(level + 1);
			float pointsNeeded = ptsForNextLevel - ptsForCurLevel;
			float pointsHave = points - ptsForCurLevel;
			// Fraction of the way from this level's threshold to the next. With the curve above,
			// level 2 with 150 points gives 50 / 100 = 0.5.
			return pointsHave / pointsNeeded;
		}
	}
}
