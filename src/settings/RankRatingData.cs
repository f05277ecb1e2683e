/*
 * Holds the outcome of a command rank rating: failure and suggestion texts keyed by rating score
 * and a list of scores, all created empty so callers can add entries at once.
 */
using System.Collections.Generic;

namespace settings {
  public class RankRatingData {
    public RankRatingData() {
      Failures = new Dictionary<CommandRankSettings.RatingScore, string>();
      Suggestions = new Dictionary<CommandRankSettings.RatingScore, string>();
      Result = new List<CommandRankSettings.RatingScore>();
    }

    public Dictionary<CommandRankSettings.RatingScore, string> Failures {
      get;
      set;
    }

    public Dictionary<CommandRankSettings.RatingScore, string> Suggestions {
      get;
      set;
    }

    public List<CommandRankSettings.RatingScore> Result {
      get;
      set;
    }
  }
}
