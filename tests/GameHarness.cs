using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Drives the game as the start does: the Main scene, typed commands, a fresh data folder, and
// what the program printed. Settings are given before the scene is built.
public sealed class GameHarness : IDisposable {
	public readonly List<Exception> errors = new List<Exception>();
	public int? quitCode;
	readonly StringWriter _output = new StringWriter();
	readonly TextWriter _console;
	readonly string _dataDir;
	static readonly string[] SETTINGS = { "GAME_SERVER", "ISP_TYPE", "ISP_CHECK_BLACK_PACKAGE" };

	public GameHarness(Dictionary<string, string> settings = null, string dataDir = null) {
		_dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", _dataDir);
		foreach (string key in SETTINGS) {
			Environment.SetEnvironmentVariable(key, settings != null && settings.ContainsKey(key) ? settings[key] : null);
		}
		_console = Console.Out;
		Console.SetOut(_output);
		Engine.Reset();
		Engine.Quit = code => quitCode = code;
		Engine.Error = e => errors.Add(e);
		Engine.RegisterScene("Logo", Player.BuildLogo);
		Engine.RegisterScene("Main", Player.BuildMain);
		Utils.currentTimestamp = Utils.GetTimestamp(DateTime.Now);
		// The carrier type is a static of the game's bridge: a new process starts without it.
		typeof(ISPBridge).GetField("_ispType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
	}

	public string dataDir { get { return _dataDir; } }

	/// <summary>Loads Main as LogoView does and lets GameManager start.</summary>
	public GameHarness StartMain() {
		Engine.LoadScene("Main");
		Engine.Wait(1);
		return this;
	}

	/// <summary>Runs typed commands and returns what they printed.</summary>
	public string Run(params string[] lines) {
		int mark = _output.GetStringBuilder().Length;
		foreach (string line in lines) Player.Execute(line);
		return _output.ToString().Substring(mark);
	}

	public string output { get { return _output.ToString(); } }

	public GameObject Find(string path) { return Engine.Find(path); }

	public bool Shows(string path) { GameObject go = Find(path); return go != null && go.activeInHierarchy; }

	public string Text(string path) { return Find(path).GetComponent<Text>().text; }

	public void Dispose() {
		Engine.Reset();
		Console.SetOut(_console);
		try { Directory.Delete(_dataDir, true); } catch (IOException) { }
		if (errors.Count > 0) throw new Exception("the game threw", errors[0]);
	}
}
