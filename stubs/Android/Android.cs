// Stand-in for the Android activity behind AndroidJavaClass (the Java side of the game, absent here).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>
        /// Unity's Call invokes the named Java method. This stub only passes the name and arguments
        /// to OnCall, which does nothing unless overridden.
        /// </summary>
        public void Call(string methodName, params object[] args) { OnCall(methodName, args ?? new object[0]); }

        public T GetStatic<T>(string fieldName) { return (T)GetStaticField(fieldName); }

        internal virtual void OnCall(string methodName, object[] args) { }

        internal virtual object GetStaticField(string fieldName) { return null; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string _className;

        public AndroidJavaClass(string className) { _className = className; }

        /// <summary>
        /// Unity reads the real Java static field. Here every field is null except
        /// UnityPlayer.currentActivity, so GetStatic of a value type throws on the cast.
        /// </summary>
        internal override object GetStaticField(string fieldName)
        {
            if (_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity") return new AndroidActivity();
            return null;
        }
    }

    // The game's activity: it answers through SDKManager.OnAndroidCall, as UnitySendMessage would, on the next frame.
    class AndroidActivity : AndroidJavaObject
    {
        internal override void OnCall(string methodName, object[] args)
        {
            switch (methodName) {
                case "initISPSdk":
                    string ispType = Environment.GetEnvironmentVariable("ISP_TYPE");
                    string check = Environment.GetEnvironmentVariable("ISP_CHECK_BLACK_PACKAGE");
                    if (string.IsNullOrWhiteSpace(check)) check = "0";
                    NextFrame(() => {
                        if (!string.IsNullOrWhiteSpace(ispType)) Send("ISPBridge&$&SetIspType&$&" + ispType.Trim());
                        Send("ISPBridge&$&SetNeedCheckBlackPackage&$&" + check.Trim());
                    });
                    break;
                case "purchase":
                    // Billing is absent: every purchase is answered unpaid (state 0); nothing makes it pay.
                    string moneyType = args.Length > 0 ? Convert.ToString(args[0]) : "0";
                    Console.WriteLine("[android] purchase " + moneyType);
                    NextFrame(() => Send("ISPBridge&$&OnPurchaseComplete&$&0&$&" + moneyType));
                    break;
                case "showMoreGame":
                    Console.WriteLine("[android] showMoreGame");
                    break;
                case "quit":
                    Console.WriteLine("[android] quit");
                    Application.Quit();
                    break;
            }
        }

        static void Send(string message)
        {
            SDKManager sdk = SDKManager.GetInstance();
            if (sdk == null) Debug.LogWarning("[android] no SDKManager for " + message);
            else sdk.OnAndroidCall(message);
        }

        // Runs once at the next Engine.LateTick; dropped if the engine is reset first.
        static void NextFrame(Action action)
        {
            Action<float> tick = null;
            Action reset = null;
            tick = dt => { Engine.LateTick -= tick; Engine.Resetting -= reset; action(); };
            reset = () => { Engine.LateTick -= tick; Engine.Resetting -= reset; };
            Engine.LateTick += tick;
            Engine.Resetting += reset;
        }
    }
}
