// Test harness: one server stand-in per run, and per test a fresh data folder, the main scene and captured output.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class G
{
	static Process server;
	static string url;
	public static StringBuilder Log = new StringBuilder();
	public static string Data;

	class Tee : TextWriter
	{
		public override Encoding Encoding { get { return Encoding.UTF8; } }
		public override void Write(char _c) { lock (Log) Log.Append(_c); }
		public override void Write(string _s) { lock (Log) Log.Append(_s); }
	}

	public static string ServerUrl
	{
		get
		{
			if (server != null)
				return url;
			// The stand-ins wait for network answers on pool threads: keep threads to spare.
			System.Threading.ThreadPool.SetMinThreads(64, 64);
			// The stand-in serves HTTP and NTP on one port number: take one that is free for TCP and UDP, and try again if it exits.
			string content = Path.Combine(Root(), "stubs", "Server", "content");
			for (int attempt = 0; attempt < 5; attempt++)
			{
				int port = ClosedPort();
				try
				{
					new UdpClient(new IPEndPoint(IPAddress.Loopback, port)).Dispose();
				}
				catch (SocketException)
				{
					continue;
				}
				var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
				psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
				psi.ArgumentList.Add(port.ToString());
				psi.ArgumentList.Add(content);
				server = Process.Start(psi);
				server.OutputDataReceived += (s, e) => { };
				server.ErrorDataReceived += (s, e) => { };
				server.BeginOutputReadLine();
				server.BeginErrorReadLine();
				url = "http://127.0.0.1:" + port;
				for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 30 && !server.HasExited; System.Threading.Thread.Sleep(100))
					try { using (var c = new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { }
				System.Threading.Thread.Sleep(200);
				if (!server.HasExited)
					break;
			}
			Process running = server;
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { running.Kill(true); } catch { } };
			return url;
		}
	}

	/// A port that nothing listens on (for TCP): the server stand-in not started, or about to be.
	static int ClosedPort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static bool exitHook;
	static readonly System.Collections.Generic.List<string> folders = new System.Collections.Generic.List<string>();

	/// A fresh data folder, deleted when the run ends.
	public static string NewFolder()
	{
		if (exitHook == false)
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { foreach (string f in folders) try { Directory.Delete(f, true); } catch { } };
		exitHook = true;
		string dir = Directory.CreateTempSubdirectory("game-test-").FullName;
		folders.Add(dir);
		return dir;
	}

	static string Root([CallerFilePath] string _here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_here), "..", ".."));
	}

	/// Starts the game as a fresh process would: a new (or the given) data folder, the settings (offline: the servers on a closed port), the main scene.
	public static void Launch(bool _online = true, string _platform = null, string _fb_link = null, string _data = null, Action<SaveLoadData> _edit = null)
	{
		string servers = ServerUrl;
		if (_data == null)
		{
			foreach (string f in folders)
				try { Directory.Delete(f, true); } catch (IOException) { }
			folders.Clear();
		}
		Data = _data ?? NewFolder();
		Environment.SetEnvironmentVariable("GAME_DATA", Data);
		Environment.SetEnvironmentVariable("GAME_SERVERS", _online ? servers : "http://127.0.0.1:" + ClosedPort());
		Environment.SetEnvironmentVariable("UNITY_PLATFORM", _platform);
		Environment.SetEnvironmentVariable("FB_APP_LINK", _fb_link);
		Scene(null);
		BookLoadSolver.LastRecoveringTime = -1f;
		BookLoadSolver.RecoveringWasActivated = false;
		if (_edit != null)
		{
			SaveLoadData d = JsonConvert.DeserializeObject<SaveLoadData>(PlayerPrefs.GetString("SaveData"));
			_edit(d);
			PlayerPrefs.SetString("SaveData", JsonConvert.SerializeObject(d));
		}
		Player.Load(MainScene.Build);
	}

	/// A fresh engine with output captured, and _build as its scene (null: none yet).
	public static void Scene(Action _build)
	{
		lock (Log) Log.Clear();
		Console.SetOut(new Tee());
		Console.SetError(new Tee());
		Player.Reset();
		if (_build != null)
			Player.Load(_build);
	}

	/// The save as written to the data folder.
	public static SaveLoadData Saved()
	{
		var prefs = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Data, "prefs.json")));
		return JsonConvert.DeserializeObject<SaveLoadData>((string)prefs["SaveData"]);
	}

	public static string Out { get { lock (Log) return Log.ToString(); } }
	public static string Screen() { return Player.Command("screen"); }
	public static string Do(string _command) { return Player.Command(_command); }

	/// Steps frames until _cond holds. Game time may run ahead of real time, but at most three times as fast: the
	/// internet check gives up after 4 s of game time while its NTP answer comes in real time.
	public static bool Until(Func<bool> _cond, float _seconds = 30f)
	{
		var clock = Stopwatch.StartNew();
		float start = Time.time;
		while (!_cond() && clock.Elapsed.TotalSeconds < _seconds)
		{
			if (Time.time - start > 0.5 + 3 * clock.Elapsed.TotalSeconds)
				System.Threading.Thread.Sleep(2);
			else
				Player.Frame();
		}
		return _cond();
	}

	public static void Shows(string _text, float _seconds = 30f)
	{
		Assert.True(Until(() => Screen().Contains(_text), _seconds), "not on screen: " + _text + "\n" + Screen() + "\n---\n" + Tail());
	}

	public static void Prints(string _text, float _seconds = 30f)
	{
		Assert.True(Until(() => Out.Contains(_text), _seconds), "not printed: " + _text + "\n" + Tail());
	}

	public static string Tail() { string o = Out; return o.Substring(Math.Max(0, o.Length - 3000)); }

	/// A launch up to the menu, the gender question answered.
	public static void ToMenu(string _data = null, Action<SaveLoadData> _edit = null, string _platform = null)
	{
		Launch(_data: _data, _edit: _edit, _platform: _platform);
		Shows("Progress \"");
		if (Screen().Contains("AskGenderWindow"))
			Do("tap Canvas/AskGenderWindow/MaleButton");
	}

	/// A launch (first by default) up to the first chapter of Paradise_1 started (name and look accepted).
	public static void ToBook(string _data = null, Action<SaveLoadData> _edit = null, string _platform = null)
	{
		Launch(_data: _data, _edit: _edit, _platform: _platform);
		Shows("FantasyButton");
		Do("tap Canvas/GameLoadingScreen/ChooseFirstStoryWindow/FantasyButton");
		Shows("TypeYourName");
		Do("tap TypeYourName/AcceptButton");
		Shows("ChooseYourLook");
		Do("tap ChooseYourLook/AcceptButton");
		Prints("saved chapter snapshot");
	}

	/// Reads on as a player: taps the phrase, or at each choice the next option of _choices (then the first), until _until shows.
	public static void Read(string _until, params int[] _choices)
	{
		int next = 0;
		for (int step = 0; step < 150; step++)
		{
			string s = Screen();
			if (s.Contains(_until))
				return;
			if (s.Contains("PhraseText"))
				Do("tap ChoiceBlock/" + (next < _choices.Length ? _choices[next++] : 0) + "/Background");
			else
				Do("tap ContinueHandlerWrapper");
			Do("wait 1.5");
		}
		Assert.Fail("never reached " + _until + "\n" + Screen() + "\n---\n" + Tail());
	}

	public static GameController GC { get { return GameController.instance; } }
}
