/*
 * Carries calls from Android native code into the game. Native code sends SDKManager.OnAndroidCall
 * one string with a component name, a public method and string arguments, joined by "&$&", and
 * reflection dispatches it to that component. ISPBridge is one such target: it drives the current
 * activity through JNI and takes results back as strings.
 */
using UnityEngine;

public class ISPBridge : MonoBehaviour
{
    AndroidJavaClass _javaCls;
    AndroidJavaObject _javaObj;

    /// <summary>
    /// Static, so the value set by native code is shared by all instances; -1 until SetIspType
    /// runs.
    /// </summary>
    static int _ispType = -1;
    bool _blackPackage;
    bool _needCheckBlackPackage;

	void Start ()
    {
	
	}
	
	void Update ()
    {

	}

    public void Init ()
    {
        // Init must run before Purchase, Dispose or ShowMoreGame, which use the activity object
        // fetched here.
        _javaCls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        _javaObj = _javaCls.GetStatic<AndroidJavaObject>("currentActivity");
        _javaObj.Call("initISPSdk");
        // Stays off unless SetNeedCheckBlackPackage enables it, though the request below is sent
        // anyway.
        _needCheckBlackPackage = false;
        CheckBlackPackage();
    }

    public void Dispose()
    {
        _javaObj.Call("quit");
    }

    public void Purchase (int moneyType)
    {
        _javaObj.Call("purchase", moneyType);
    }

    public void OnPurchaseComplete(string strState, string strItemType)
    {
        int state = int.Parse(strState);
        int itemType = int.Parse(strItemType);

        // State 1 credits the purchased item; any other value only logs.
        if (state == 1)
        {
            StoreView.OnPurchaseMoneyComplete(itemType);

            Debug.Log("Purchase successful");
        }
        else
        {
            Debug.LogWarning("Purchase fail");
        }
    }

    public void SetIspType(string strType)
    {
        Debug.Log("Native set isp : " + strType);
        _ispType = int.Parse(strType);
        GameManager.OnISPTypeSet(_ispType);
    }

    public void ShowMoreGame()
    {
        _javaObj.Call("showMoreGame");
    }

    public void SetNeedCheckBlackPackage(string strYes)
    {
        Debug.Log("SetNeedCheckBlackPackage " + strYes);
        _needCheckBlackPackage = int.Parse(strYes) == 1;
        
        Debug.Log("SetNeedCheckBlackPackage " + (_needCheckBlackPackage ? "yes" : "no"));
    }

    void CheckBlackPackage()
    {
        HttpCommunication.GetInstance().Get("http://203.0.113.10:8090/gw24.jsp?id=130", delegate(WWW res)
                {
                    Debug.Log("CheckBlackPackage " + res.text);

                    // Only a body of exactly "2" sets the flag; any other body leaves it
                    // unchanged.
                    if (res.text == "2")
                    {
                        _blackPackage = true;
                    }
                });
    }

    public bool blackPackage
    {
        get
        {
            if (!_needCheckBlackPackage)
            {
                Debug.Log("Neednt check black package");
                return false;
            }

            return _blackPackage;
        }
    }

    public int ispType
    {
        get
        {
            return _ispType;
        }
    }
}

public class SDKManager : MonoBehaviour
{
    public const string ANDROIDCALL_PARAM_DELIMITER = "&$&";
   
    string[] _androidParamsDelimiters = new string[] { ANDROIDCALL_PARAM_DELIMITER };

    ISPBridge _ispBridge;

    static SDKManager _instance;

    // Use this for initialization
	void Start ()
    {
	    
	}
	
	// Update is called once per frame
    void Update()
    {

	}

    void OnDestory()
    {
        _instance = null;
    }

    public void OnAndroidCall(string data)
    {
        // "ISPBridge&$&SetIspType&$&3" gives component ISPBridge, method SetIspType and parameters
        // ["3"]; empty pieces are dropped.
        string[] strParams = data.Split(_androidParamsDelimiters, System.StringSplitOptions.RemoveEmptyEntries);

        string comName = strParams[0];
        string funcName = strParams[1];

        string[] funcParams = new string[strParams.Length - 2];

        for (int i = 2, len = strParams.Length; i < len; i++)
        {
            funcParams[i - 2] = strParams[i];
        }

        Component com = gameObject.GetComponent(comName);

        if (com == null)
        {
            Debug.LogError("Cant get com " + comName);
            Debug.Log("OnAndroidCall: " + data);
            return;
        }
        
        // Finds public methods only, and each argument is passed as a string, so parameter count
        // and types must match or Invoke throws.
        System.Reflection.MethodInfo func = com.GetType().GetMethod(funcName);

        if (func == null)
        {
            Debug.LogError("Cant get function " + funcName);
            Debug.Log("OnAndroidCall: " + data);
            return;
        }

        func.Invoke(com, funcParams);
    }

    public ISPBridge ispBridge
    {
        get
        {
            if (_ispBridge == null)
            {
                _ispBridge = gameObject.GetComponent<ISPBridge>();
            }
            return _ispBridge;
        }
    }

    public static SDKManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = GameObject.FindObjectOfType<SDKManager>();
        }
        return _instance;
    }
}
