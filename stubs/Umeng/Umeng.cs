// Stand-in for the Umeng game-analytics SDK (Umeng.Analytics, Umeng.GA; Umeng plug-in, absent here).
using System;
using System.Globalization;

namespace Umeng
{
    public class Analytics
    {
        // Every call prints one line "[umeng] <Method> <args>".
        protected static void Log(string method, params object[] args)
        {
            string[] parts = new string[args.Length];
            for (int i = 0; i < args.Length; i++) parts[i] = Convert.ToString(args[i], CultureInfo.InvariantCulture);
            Console.WriteLine("[umeng] " + method + (parts.Length > 0 ? " " + string.Join(" ", parts) : ""));
        }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) { Log("StartWithAppKeyAndChannelId", appKey, channelId); }
    }

    public class GA : Analytics
    {
        // Numbered as in the real SDK; only the values the game names are declared.
        public enum PaySource { AppStore = 1, 移动 = 5, 联通 = 6, 电信 = 7, Source10 = 10, Source11 = 11 }

        public static void StartLevel(string level) { Log("StartLevel", level); }
        public static void FinishLevel(string level) { Log("FinishLevel", level); }
        public static void FailLevel(string level) { Log("FailLevel", level); }
        public static void Buy(string item, int amount, double price) { Log("Buy", item, amount, price); }
        public static void Pay(double cash, PaySource source, double coin) { Log("Pay", cash, source, coin); }
    }
}
