/*
 * Runtime memory diagnostics: DebugHelper toggles a DetectLeaks overlay on its own GameObject with
 * F1. The overlay shows live object counts per type and has buttons that write texture lists or
 * per-object memory sizes to text files. Counts come from two sources: FindObjectsOfType skips
 * assets and inactive objects, while Resources.FindObjectsOfTypeAll includes them, so the paired
 * "Resource" rows can differ. DumpObjects is static and works without the overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class DetectLeaks : MonoBehaviour
{
    void OnGUI()
    {
        // OnGUI is called for every GUI event, so each label repeats a full object search for as
        // long as the overlay exists.
        GUILayout.BeginArea(new Rect(30, 30, 230, 350), GUI.skin.box);
        GUILayout.Label("All " + FindObjectsOfType(typeof(UnityEngine.Object)).Length);
        GUILayout.Label("Textures " + FindObjectsOfType(typeof(Texture)).Length);
        GUILayout.Label("Resource Textures " + Resources.FindObjectsOfTypeAll(typeof(Texture)).Length);
        GUILayout.Label("AudioClips " + FindObjectsOfType(typeof(AudioClip)).Length);                   
        GUILayout.Label("Meshs " + FindObjectsOfType(typeof(Mesh)).Length);
        GUILayout.Label("Materials " + FindObjectsOfType(typeof(Material)).Length);    
        GUILayout.Label("GameObjects " + FindObjectsOfType(typeof(GameObject)).Length);   
        GUILayout.Label("Resource GameObejcts " + Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length);    
        GUILayout.Label("Components " + FindObjectsOfType(typeof(Component)).Length); 
        GUILayout.Label("Renderer " + FindObjectsOfType(typeof(Renderer)).Length);
        if (GUILayout.Button("Dump Texture"))
        {
            Texture[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];            
            FileStream file = new FileStream("c:/txtout.txt",FileMode.Create);
            StreamWriter sw = new StreamWriter(file);
            // Each texture is logged and written as its name, width and height, separated by pipes
            // and tabs.
            foreach (Texture texture in textures)
            {
                Debug.Log("Texture info:" + texture.name + "|\t" + texture.width + "|\t" + texture.height);
                sw.WriteLine("Texture info:" + texture.name + "|\t" + texture.width + "|\t" + texture.height);
            }
            sw.Close();
            file.Close();
        }
        if (GUILayout.Button("Dump Bundle"))
        {
            AssetBundle[] bundles = Resources.FindObjectsOfTypeAll(typeof(AssetBundle)) as AssetBundle[];
            FileStream file = new FileStream("c:/bundle.txt", FileMode.Create);
            StreamWriter sw = new StreamWriter(file);
            foreach (AssetBundle b in bundles)
            {
                if (b.mainAsset != null)
                {
                    continue;
                }
            }
            sw.Close();
            file.Close();
        }
        if (GUILayout.Button("Dump Object"))
        {
            DumpObjects();
        }
        GUILayout.EndArea();
    }

    public static void DumpObjects()
    {
        // Searching with FindObjectsOfTypeAll makes the dump cover loaded assets and inactive
        // objects as well as the scene.
        UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));

        System.Collections.Generic.Dictionary<System.Type, int> count = new System.Collections.Generic.Dictionary<System.Type, int>();

        FileStream file = new FileStream("c:/profile.txt", FileMode.Create);
        StreamWriter sw = new StreamWriter(file);
        int totalSize = 0;
        // Each distinct runtime type is stored once with value 1, so the dictionary ends up
        // listing types rather than tallying them.
        for (int i = 0; i < objects.Length; i++)
        {
            if (count.ContainsKey(objects[i].GetType()))
                continue;
            count.Add(objects[i].GetType(), 1);
        }

        for (int i = 0; i < objects.Length; i++)
        {
            int size = UnityEngine.Profiler.GetRuntimeMemorySize(objects[i]);
            // Only objects over 1 KB get their own line, but every object's size is added to
            // totalSize.
            if (size > 1024)
            {
                // GetType() equality is exact, so subclasses of Texture2D or AudioClip fall
                // through to the branch without a name.
                if (objects[i].GetType() == typeof(Texture2D))
                {
                    Texture2D tex = objects[i] as Texture2D;
                    sw.WriteLine(objects[i].GetType() + " name:" + tex.name + ":" + size);
                }
                else if (objects[i].GetType() == typeof(AudioClip))
                {
                    AudioClip audio = objects[i] as AudioClip;
                    sw.WriteLine(objects[i].GetType() + " name:" + audio.name + ":" + size);
                }
                else
                {
                    sw.WriteLine(objects[i].GetType() + ":" + size);
                }

            }
            totalSize += size;
        }
        // Passing true runs a collection before the managed heap is measured; both totals use
        // integer division, so 5,000,000 bytes prints as 4882.
        sw.WriteLine("GC(M):" + System.GC.GetTotalMemory(true) / 1024);
        sw.WriteLine("Count(M):" + totalSize / 1024);
        sw.WriteLine("Object:" + objects.Length);
        foreach (KeyValuePair<System.Type, int> c in count)
        {
            sw.WriteLine(c.Key + ":" + c.Value);
        }
        sw.Close();
        file.Close();
    }
}

public class DebugHelper : MonoBehaviour
{
    void Update()
    {
        // F1 adds the overlay when it is absent and destroys it when it is present, so each press
        // flips it.
        if(Input.GetKeyDown(KeyCode.F1))
        {
            DetectLeaks debug = gameObject.GetComponent<DetectLeaks>();
            if(debug == null)
                gameObject.AddComponent<DetectLeaks>();
            else
                Destroy(debug);
        }
    }
}
