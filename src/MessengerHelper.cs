/*
 * Survives scene loads and calls Messenger.Cleanup after each one.
 */
using UnityEngine;

public sealed class MessengerHelper : MonoBehaviour
{

    private void Awake()
    {
        Object.DontDestroyOnLoad(gameObject);
    }

    public void OnLevelWasLoaded(int unused)
    {
        Messenger.Cleanup();
    }
    
}
