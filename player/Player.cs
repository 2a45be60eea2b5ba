// The start: does the engine's part (builds the scenes, runs frames, reads typed commands), as a Unity player would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Player {
    // No real screen here: a tap lands in the middle of a 720x1280 portrait screen.
    const float SCREEN_WIDTH = 720f, SCREEN_HEIGHT = 1280f;

    /// <summary>
    /// Track names under _musicContainer. "_bgMusicOff" gets a Toggle in the group but no
    /// AudioSource, so selecting it enables no track.
    /// </summary>
    static readonly string[] MUSIC = { "_loginBgMusic", "_commonBattleBgMusic", "_bossBattleBgMusic", "_bossWarningBgMusic",
        "_vectoryBgMusic", "_failureBgMusic", "_bgMusicOff" };
    /// <summary>
    /// Names of the effect sources under _soundEffectsContainer. Each is made with playOnAwake off,
    /// and only _readyGoSound is given a clip.
    /// </summary>
    static readonly string[] EFFECTS = { "_readyGoSound", "_burstCellSound", "_goodSound", "_greatSound", "_perfectSound",
        "_unbelievableSound", "_yahooSound", "_warningSound", "_vortexSound", "_bombSound", "_clockSound", "_btnSound1",
        "_btnSound2", "_goodluck", "_bonusOnceMore", "_bonusDontCancel" };

    /// <summary>
    /// Registers both scene builders before loading "Logo", then runs one command per line of
    /// standard input until input ends or a line trims to exactly "quit". That break skips
    /// Engine.Quit, so only a differently cased line such as "Quit" reaches Execute's quit command.
    /// </summary>
    public static void Main(string[] args) {
        Engine.RegisterScene("Logo", BuildLogo);
        Engine.RegisterScene("Main", BuildMain);
        Engine.LoadScene("Logo");
        string line;
        while ((line = Console.ReadLine()) != null) {
            if (line.Trim() == "quit") break;
            Execute(line);
        }
    }

    #region scenes
    /// <summary>The logo scene: the logo fades, the intro animation plays, then it loads "Main".</summary>
    public static void BuildLogo() {
        GameObject canvas = Make("Canvas", null, typeof(Canvas));
        GameObject logoView = Make("LogoView", canvas.transform, typeof(LogoView));
        Make("_logo", logoView.transform, typeof(Image));
        // The intro is configured before it is deactivated, so its loop, length and animation name
        // are already set whenever the object is switched on.
        SkeletonAnimation intro = Make("_intoAnim", logoView.transform, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        intro.loop = false;
        intro.animationLength = 2.5f;
        intro.AnimationName = "animation";
        intro.gameObject.SetActive(false);
        // The editor's references: each serialized field still null gets the descendant named like it.
        Prefabs.Wire(canvas);
    }

    /// <summary>The main scene. Roots wake in order, so the managers are awake before GameManager starts.</summary>
    public static void BuildMain() {
        Make("Canvas", null, typeof(Canvas));
        Make("ViewManager", null, typeof(ViewManager));
        Make("DataService", null, typeof(DataService));
        BuildSoundManager();
        Make("HttpCommunication", null, typeof(HttpCommunication));
        // ISPBridge shares the SDKManager object, and the Android stub sends its replies through
        // that SDKManager's OnAndroidCall.
        Make("SDKManager", null, typeof(SDKManager), typeof(ISPBridge));
        Make("MessengerHelper", null, typeof(MessengerHelper));
        Make("Main Camera", null, typeof(Camera));
        GameObject clickEffect = Make("ScreenClickEffect", null, typeof(ScreenClickEffect));
        // The particle object is kept inactive and made a child of ScreenClickEffect, so the Wire
        // call below can match it by name to a null serialized field.
        Make("_burstParticlePrefab", clickEffect.transform, typeof(ParticleSystem)).SetActive(false);
        Prefabs.Wire(clickEffect);
        Make("DebugHelper", null, typeof(DebugHelper));

        GameObject gameManager = Make("GameManager", null, typeof(GameManager));
        GameObject prompt = Make("_txtPrompt", gameManager.transform, typeof(TextPrompt));
        // The name _txt matches TextPrompt's serialized field, so Wire gives the prompt its Text.
        // The prompt stays hidden until TextPrompt.Show activates it.
        Make("_txt", prompt.transform, typeof(Text));
        prompt.SetActive(false);
        Prefabs.Wire(gameManager);
    }

    // Music: one Toggle per track in one ToggleGroup, each enabling the AudioSource beside it, which plays on awake
    // (so the track on plays again when the music container is switched back on). Effects: one AudioSource per sound.
    static void BuildSoundManager() {
        GameObject root = Make("SoundManager", null, typeof(SoundManager));
        GameObject music = Make("_musicContainer", root.transform, typeof(ToggleGroup));
        ToggleGroup group = music.GetComponent<ToggleGroup>();
        foreach (string name in MUSIC) {
            Toggle toggle = Make(name, music.transform, typeof(Toggle)).GetComponent<Toggle>();
            toggle.group = group;
            // The off track keeps its Toggle in the group, so selecting it still switches the
            // others off, but it has no source to enable.
            if (name == "_bgMusicOff") continue;
            AudioSource source = toggle.gameObject.AddComponent<AudioSource>();
            source.enabled = false;
            // Each source starts disabled. The lambda captures this iteration's source (a foreach
            // variable is fresh per iteration), so each toggle drives only its own AudioSource.
            toggle.onValueChanged.AddListener(on => source.enabled = on);
        }
        GameObject effects = Make("_soundEffectsContainer", root.transform);
        foreach (string name in EFFECTS) Make(name, effects.transform, typeof(AudioSource)).GetComponent<AudioSource>().playOnAwake = false;
        // Only the ready-go effect gets a clip, 1.5 seconds long; every other effect source has
        // none.
        AudioClip readyGo = new AudioClip();
        readyGo.name = "readyGo";
        readyGo.length = 1.5f;
        // Find relies on EFFECTS containing "_readyGoSound"; if that name were missing,
        // GetComponent would run on null and throw.
        effects.transform.Find("_readyGoSound").GetComponent<AudioSource>().clip = readyGo;
        Prefabs.Wire(root);
    }

    /// <summary>
    /// Creates the object and keeps local coordinates when parenting (worldPositionStays false),
    /// then adds the components in the order given. With a null parent the object stays a root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components) {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    #endregion

    #region typed commands
    /// <summary>Runs one typed command; every command but show and quit then runs one frame.</summary>
    public static void Execute(string line) {
        // A null line becomes empty. Blank lines and lines starting with # return before any frame
        // runs.
        line = line == null ? "" : line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        // The split keeps at most three words, so the third holds the rest of the line: "type
        // Login/Name hello world" gives words[2] = "hello world".
        string[] words = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string command = words[0].ToLowerInvariant();
        try {
            GameObject go = null;
            // Commands that name an object resolve it first. Only show may target an inactive
            // object; show with no path skips this and lists every active root.
            if (command == "click" || command == "drag" || command == "type" || (command == "show" && words.Length > 1)) {
                if (words.Length < 2) { Usage(); return; }
                go = Engine.Find(words[1]);
                if (go == null) { Console.WriteLine("no object " + words[1]); return; }
                if (command != "show" && !go.activeInHierarchy) { Console.WriteLine("inactive " + words[1]); return; }
            }
            switch (command) {
            case "wait":
                float seconds;
                if (words.Length < 2 || !Number(words[1], out seconds)) { Usage(); return; }
                Engine.Wait(seconds);
                break;
            case "click":
                Engine.Click(go);
                break;
            case "drag":
                // drag splits the line again without the three-word limit, because otherwise DX
                // and DY would arrive joined in words[2]. "drag Board 10 -5" gives d[2] = "10" and
                // d[3] = "-5".
                string[] d = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                float dx, dy;
                if (d.Length < 4 || !Number(d[2], out dx) || !Number(d[3], out dy)) { Usage(); return; }
                Engine.Drag(go, dx, dy);
                break;
            case "key":
                KeyCode key;
                // Parsing ignores case, so "space" matches KeyCode.Space. Enum.TryParse also
                // accepts a numeric string.
                if (words.Length < 2 || !Enum.TryParse(words[1], true, out key)) { Console.WriteLine("no key " + (words.Length < 2 ? "" : words[1])); return; }
                Engine.Key(key);
                break;
            case "tap":
                Engine.Tap(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2);
                break;
            case "type":
                InputField field = go.GetComponent<InputField>();
                if (field == null) { Console.WriteLine("no input field on " + words[1]); return; }
                // type with no text clears the field.
                field.text = words.Length > 2 ? words[2] : "";
                break;
            case "show":
                if (go != null) Show(go, 0);
                else foreach (GameObject root in Engine.Roots) if (root.activeInHierarchy) Show(root, 0);
                // The immediate-mode overlay drawn in the last frame (DebugHelper's, on F1).
                if (go == null) foreach (string label in GUILayout.Labels) Console.WriteLine("[gui] " + label);
                return;
            case "quit":
                // Like show, quit returns before Engine.Step, so no frame follows.
                Engine.Quit(0);
                return;
            default:
                Usage();
                return;
            }
            Engine.Step();
        } catch (Exception e) {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string trace = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Console.WriteLine("[error] " + e.GetType().Name + ": " + e.Message + " " + trace);
        }
    }

    static void Usage() {
        Console.WriteLine("commands: wait SECONDS | click PATH | drag PATH DX DY | key KEYCODE | tap | type PATH TEXT | show [PATH] | quit");
    }

    /// <summary>
    /// Invariant culture with NumberStyles.Float means "0.5" and "1e-1" parse in any locale, while
    /// "0,5" and thousands separators fail, so the caller prints usage.
    /// </summary>
    static bool Number(string s, out float value) {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    // One line per active object, two spaces per depth, with what it shows in brackets.
    static void Show(GameObject go, int depth) {
        // An inactive object appears, marked "(inactive)", only when it is passed in directly,
        // because children are entered only when active. So "show Popup" on a hidden popup prints
        // that single line.
        Console.WriteLine(new string(' ', depth * 2) + go.name + Describe(go) + (go.activeInHierarchy ? "" : " (inactive)"));
        for (int i = 0; i < go.transform.childCount; i++) {
            GameObject child = go.transform.GetChild(i).gameObject;
            if (child.activeInHierarchy) Show(child, depth + 1);
        }
    }

    /// <summary>
    /// Builds one part per component found, in a fixed order: text (newlines escaped as \n), toggle
    /// state, input text, image, sprite, animation. Disabled Text, Image and SkeletonAnimation are
    /// left out, but Toggle and InputField are listed even when disabled. For example, text "Hi" on
    /// a toggle that is on gives ` ["Hi", on]`, and an object with no parts gets no brackets.
    /// </summary>
    static string Describe(GameObject go) {
        List<string> parts = new List<string>();
        Text text = go.GetComponent<Text>();
        if (text != null && text.enabled) parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null) parts.Add(toggle.isOn ? "on" : "off");
        InputField field = go.GetComponent<InputField>();
        if (field != null) parts.Add("input \"" + field.text + "\"");
        Image image = go.GetComponent<Image>();
        if (image != null && image.enabled) {
            Sprite sprite = image.overrideSprite;
            // A sprite the engine's wiring gave the Image itself is a blank one, not art.
            parts.Add(sprite != null && !string.IsNullOrEmpty(sprite.name) && sprite.name != "m_Sprite" ? "image " + sprite.name : "image");
        }
        SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
        // A SpriteRenderer is listed only when its sprite is set and is not the blank "m_Sprite".
        if (spriteRenderer != null && spriteRenderer.sprite != null && spriteRenderer.sprite.name != "m_Sprite") parts.Add("sprite " + spriteRenderer.sprite.name);
        SkeletonAnimation anim = go.GetComponent<SkeletonAnimation>();
        if (anim != null && anim.enabled && !string.IsNullOrEmpty(anim.AnimationName)) parts.Add("anim " + anim.AnimationName);
        return parts.Count == 0 ? "" : " [" + string.Join(", ", parts) + "]";
    }
    #endregion
}
