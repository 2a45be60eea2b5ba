/*
 * Builds a ranking row from a Hashtable. Each field falls back to a default when its key is
 * missing.
 */
using System.Collections;

public class RankingRowVO {
    public int userId;
    public string userName;
    public int rankingIndex;
    public int bestScoreLevel;
    public int bestScore;
    public int supportNum;
    public int dev;

    /// <summary>
    /// The index comes from the caller, not the table. Numbers go through ToString and int.Parse,
    /// so a present but non-numeric value throws. The defaults are userId -1, empty name, level 1,
    /// score 0, support 0 and dev 3.
    /// </summary>
    public static RankingRowVO GetNew(int index, Hashtable ht) {
        return new RankingRowVO() {
            userId = ht.ContainsKey("userId") ? int.Parse(ht["userId"].ToString()) : -1
            , userName = ht.ContainsKey("userName") ? ht["userName"].ToString() : string.Empty
            , rankingIndex = index
            , bestScoreLevel = ht.ContainsKey("bestScoreLevel") ? int.Parse(ht["bestScoreLevel"].ToString()) : 1
            , bestScore = ht.ContainsKey("bestScore") ? int.Parse(ht["bestScore"].ToString()) : 0
            , supportNum = ht.ContainsKey("supportNum") ? int.Parse(ht["supportNum"].ToString()) : 0
            , dev = ht.ContainsKey("dev") ? int.Parse(ht["dev"].ToString()) : 3
        };
    }

}
