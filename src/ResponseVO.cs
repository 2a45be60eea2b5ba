using System.Collections;
using UnityEngine;

public class ResponseVO : BaseVO
{
    /// <summary>
    /// 0 = success, or any fail number
    /// </summary>
    public int err;

    /// <summary>
    /// fail data:   string
    /// success data: PlayerVO, ListVO, ...etc.
    /// </summary>
    public System.Object data;

    /// <summary>
    /// Returns null when the table is null or lacks err or data. err must parse as an int, or
    /// int.Parse throws. data is kept as parsed.
    /// </summary>
    public static ResponseVO GetNew(Hashtable parsedData)
    {
        if (parsedData == null 
            || !parsedData.ContainsKey("err"))
        {
            Debug.LogError("Cant find field `err`");
            return null;
        }

        if (!parsedData.ContainsKey("data"))
        {
            Debug.LogError("Cant find field `data`");
            return null;
        }

        var vo = new ResponseVO()
        {
            err = int.Parse(parsedData["err"].ToString()),
            data = parsedData["data"] 
        };

        return vo;
    }
}
