/*
 * Static helpers built on one shared generator and plain Unix seconds: random values, a clock that
 * follows a server timestamp once it is assigned, UTC day arithmetic, a numeric code from the
 * application version, and MD5 hex strings.
 */
using System.Text;
using System;
using UnityEngine;

public class Utils
{
    public const int TOTAL_SECONDS_IN_DAY = 24 * 60 * 60;

    static System.Random _random = new System.Random();

    public static int RandomRange(int min, int max)
    {
        // The upper bound is exclusive, so RandomRange(0, 3) returns 0, 1 or 2.
        return _random.Next(min, max);
    }

    public static double RandomRange(double min, double max)
    {
        return _random.NextDouble() * (max - min) + min;
    }

    public static float RandomRange(float min, float max)
    {
        return (float)RandomRange((double)min, (double)max);
    }

    public static T RandomEnum<T>(params T[] options)
    {
        // With no options the index is 0, and indexing the empty array throws.
        int index = RandomRange (0, options.Length);
        return options [index];
    }

    /// <summary>
    /// 同服务器同步的时间戳
    /// </summary>
    static int _syncTimestamp = -1;

    /// <summary>
    /// 初始化时的准确时间
    /// </summary>
    static float _syncRealTime = 0f;

    public static int currentTimestamp
    {
        get{
            // -1 means no server time has been assigned yet, so the local clock is used.
            if (_syncTimestamp == -1)
                return GetTimestamp (DateTime.Now);

            // If the timestamp was set to 1000 at realtime 5.0 and is read at 7.9, this returns
            // 1000 + 2 = 1002.
            return _syncTimestamp + Mathf.FloorToInt(Time.realtimeSinceStartup - _syncRealTime);
        }

        set{
            _syncTimestamp = value;
            _syncRealTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// The Unix epoch in UTC; a DateTime is taken to UTC before it is subtracted, so daylight
    /// saving and offset changes since 1970 do not shift the Unix seconds.
    /// </summary>
    public static readonly DateTime datetime1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static int GetTimestamp(DateTime dt)
    {
        return (int)(dt.ToUniversalTime() - datetime1970).TotalSeconds;
    }

    public static DateTime Timestamp2DateTime(int timestamp){
        return datetime1970.AddSeconds (timestamp).ToLocalTime();
    }

    public static int GetPastSecondsInDay(int timestamp){
        // Days are UTC days counted from the epoch; 90000 gives 3600, so GetLeftSecondsInDay gives
        // 82800, and an exact midnight leaves a full 86400.
        return timestamp % TOTAL_SECONDS_IN_DAY;
    }

    public static int GetLeftSecondsInDay(int timestamp){
        return TOTAL_SECONDS_IN_DAY - GetPastSecondsInDay(timestamp);
    }

    public static bool IsSameDay(int timestamp1, int timestamp2){
        return timestamp1 - GetPastSecondsInDay(timestamp1) == timestamp2 - GetPastSecondsInDay(timestamp2);
    }

    public static int GetDaySpan(int timestamp1, int timestamp2){
        // Compares day starts: 90000 and 3600 start at 86400 and 0, so the span is 1.
        return Mathf.Abs(Mathf.FloorToInt((timestamp1 - GetPastSecondsInDay(timestamp1) 
            - (timestamp2 - GetPastSecondsInDay(timestamp2))) / (float)(TOTAL_SECONDS_IN_DAY)));
    }

    static int _versionCode = 0;
    public static int versionCode {
        get {
            if (0 == _versionCode) {
                string[] array = Application.version.Split ('.');

                StringBuilder sb = new StringBuilder ();
                for (int i=0; i<array.Length; i++) {
                    // Every part after the first is padded to two digits, so 1.2.3 becomes 10203;
                    // a non-numeric part makes int.Parse throw, and a result of 0 is recomputed on
                    // each read.
                    sb.Append (i == 0 ? array [i] : array [i].PadLeft (2, '0'));
                }

                _versionCode = int.Parse (sb.ToString ());
            }

            return _versionCode;
        }
    }

    public static string md5(string originalString)
    {
        byte[] originalBytes = Encoding.UTF8.GetBytes(originalString);
        System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] encodedBytes = md5.ComputeHash(originalBytes);

        // The result is 32 lowercase hex characters with the dashes removed.
        return BitConverter.ToString(encodedBytes).Replace("-", string.Empty).ToLower();
    }
}
