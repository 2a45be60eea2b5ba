/*
 * Serialises a support record as comma-separated integers, with the timestamp first and the user
 * ids after it.
 */
using System;
using System.Collections.Generic;
using System.Text;

public struct SupportVO {

    public int lastTimestamp;
    public List<int> supportUsers;

    /// <summary>
    /// For example, timestamp 100 with users [7, 9] encodes as "100,7,9". A null list encodes as
    /// just "100".
    /// </summary>
    public static string Encode(SupportVO vo) {
        StringBuilder sb = new StringBuilder();
        sb.Append(vo.lastTimestamp);
        if (vo.supportUsers != null) {
            for (int i = 0, n = vo.supportUsers.Count; i < n; i++) {
                sb.Append(",").Append(vo.supportUsers[i]);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reverses Encode. Any field that cannot be parsed becomes 0, and an empty string gives
    /// timestamp 0 with an empty list. The list is created only at field 0, so it is never null
    /// after decoding. A null input throws.
    /// </summary>
    public static SupportVO Decode(string str) {
        SupportVO vo = new SupportVO();
        string[] ss = str.Split(',');
        for (int i = 0, n = ss.Length; i < n; i++) {
            int parseResult = 0;
            int.TryParse(ss[i], out parseResult);
            if (i == 0) {
                vo.lastTimestamp = parseResult;
                vo.supportUsers = new List<int>();
            } else {
                vo.supportUsers.Add(parseResult);
            }
        }
        return vo;
    }
}
