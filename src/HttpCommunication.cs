/*
 * Sends HTTP GET and POST requests through Unity's WWW class and hands the finished WWW to a
 * callback. Every Get and Post overload goes through Request, which starts the Send coroutine on
 * this component, so the component must be active. GET query pairs are appended to the URL, while
 * POST fields and binary data go into a WWWForm. The static instance is set in Awake, so
 * GetInstance returns null until an instance has woken and then returns the last one that did.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HttpCommunication : MonoBehaviour
{
    public delegate void Respond(WWW www);

    private static HttpCommunication _instance;

    private void Awake()
    {
        _instance = this;
    }

    public void Get(string url, Respond respondDelegate = null)
    {
        Get(url, null, respondDelegate);
    }

    public void Get(string url, Dictionary<string, string> query, Respond respondDelegate = null)
    {
        Request(url, query, false, null, respondDelegate);
    }

    public void Post(string url, Dictionary<string, string> query, Respond respondDelegate = null)
    {
        Post(url, query, null, respondDelegate);
    }

    public void Post(string url, Dictionary<string, byte[]> datas, Respond respondDelegate = null)
    {
        Post(url, null, datas, respondDelegate);
    }

    public void Post(string url, Dictionary<string, string> query, Dictionary<string, byte[]> datas, Respond respondDelegate = null)
    {
        Request(url, query, true, datas, respondDelegate);
    }

    public void Request(string url, Dictionary<string, string> query, 
        bool isPost, Dictionary<string, byte[]> datas, Respond respondDelegate)
    {
        StartCoroutine(Send(url, query, isPost, datas, respondDelegate));
    }

    protected IEnumerator Send(string url, Dictionary<string, string> query, 
        bool isPost, Dictionary<string, byte[]> datas, Respond respondDelegate)
    {
        WWW www;

        if (isPost)
        {
            WWWForm form = new WWWForm();

            if (query != null && query.Count > 0)
            {
                foreach (var kv in query)
                {
                    form.AddField(kv.Key, kv.Value);
                }
            }

            if (datas != null && datas.Count > 0)
            {
                foreach (var kv in datas)
                {
                    form.AddBinaryData(kv.Key, kv.Value);
                }                 
            }
            
            www = new WWW(url, form);

        }
        else
        {
            // A '?' is used only if the URL has no query yet. For example, "a?x=1" with {y:2}
            // becomes "a?x=1&y=2".
            bool isFirst = url.IndexOf('?') == -1;

            if (query != null && query.Count > 0)
            {
                foreach (var kv in query)
                {
                    url += (isFirst ? '?' : '&') + kv.Key + '=' + kv.Value;
                    isFirst = false;
                }
            }

            www = new WWW(url);
        }


        // For POST the fields are appended only to this logged copy of the URL, so the log shows
        // them although the request carries them in the form.
        string debugUrl = url;
        bool debugIsFirst = url.IndexOf('?') == -1;
        if (isPost && query != null && query.Count > 0)
        {
            foreach (var kv in query)
            {
                debugUrl += (debugIsFirst ? '?' : '&') + kv.Key + '=' + kv.Value;
                debugIsFirst = false;
            }
        }

        Debug.Log("Client Request: " + debugUrl);

        yield return www;

        if (respondDelegate != null)
        {
            respondDelegate(www);    
        }
        
    }

    public static HttpCommunication GetInstance()
    {
        return _instance;
    }
}
