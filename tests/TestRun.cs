using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Spectre.Console;
using Spectre.Console.Rendering;
using ValdeNix.ZenmeLioWoWAddonManager.Console;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValdeNix.ZenmeLioWoWAddonManager.Tests;

/// <summary>
/// One run of the program in a folder of its own: a copy of the stand-in server's files served by
/// python3's http.server, a made-up game folder holding _retail_, and settings.json pointing at both.
/// </summary>
public sealed class TestRun : IDisposable
{
	private readonly Process server;

	public TestRun(bool withGameFolder = true)
	{
		Directory.CreateDirectory(WorkFolder);
		Directory.CreateDirectory(ServerFolder);
		foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "server")))
		{
			File.Copy(file, Path.Combine(ServerFolder, Path.GetFileName(file)));
		}
		Directory.CreateDirectory(Path.Combine(GameFolder, "_retail_", "Interface", "AddOns"));

		TcpListener listener = new(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{ServerFolder}\"") { RedirectStandardError = true })!;
		server.BeginErrorReadLine();
		for (int tries = 0; ; tries++)
		{
			try { using TcpClient client = new("127.0.0.1", port); break; }
			catch (SocketException) when (tries < 100) { Thread.Sleep(50); }
		}

		Directory.SetCurrentDirectory(WorkFolder);
		string wowDirectory = withGameFolder ? $"\"WoWDirectory\": \"{GameFolder}\", " : "";
		File.WriteAllText("settings.json", "{ " + wowDirectory + $"\"ServerUrl\": \"http://localhost:{port}/\" }}");
		Settings.Load();
	}

	public string WorkFolder { get; } = Path.Combine(Path.GetTempPath(), "addon-manager-test-" + Guid.NewGuid().ToString("N"));
	public string ServerFolder => Path.Combine(WorkFolder, "server");
	public string GameFolder => Path.Combine(WorkFolder, "wow");

	public string AddonFolder(string version, string addonFolder) => Path.Combine(GameFolder, version, "Interface", "AddOns", addonFolder);

	/// <summary>
	/// Puts an add-on folder in the game folder, with the given version in its version file
	/// (none when null), as an earlier install would have left it.
	/// </summary>
	public string Install(string version, string addonFolder, string? installedVersion)
	{
		string folder = AddonFolder(version, addonFolder);
		Directory.CreateDirectory(folder);
		if (installedVersion != null) { File.WriteAllText(Path.Combine(folder, "AddonManagerVersion.txt"), installedVersion); }
		return folder;
	}

	/// <summary>
	/// Starts the program as Program.Main does, typing the given keys; the run ends when the
	/// program ends or asks for more keys than were given. Returns what it showed, as plain text.
	/// </summary>
	public async Task<string> Start(IEnumerable<ConsoleKeyInfo> keys, params string[] args)
	{
		StringWriter output = new();
		AnsiConsole.Console = new FakeConsole(output, new Queue<ConsoleKeyInfo>(keys));
		try
		{
			await new App(args).Entry();
		}
		catch (OutOfKeysException) { }
		return Regex.Replace(output.ToString(), "\x1b\\[[0-9;?]*[A-Za-z]", "");
	}

	public static IEnumerable<ConsoleKeyInfo> Type(string text)
	{
		foreach (char character in text) { yield return new ConsoleKeyInfo(character, ConsoleKey.NoName, false, false, false); }
		yield return Enter;
	}

	public static ConsoleKeyInfo Enter => new('\r', ConsoleKey.Enter, false, false, false);
	public static ConsoleKeyInfo Down => new('\0', ConsoleKey.DownArrow, false, false, false);

	public void Dispose()
	{
		server.Kill();
		server.WaitForExit();
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Directory.Delete(WorkFolder, true);
	}

	private sealed class OutOfKeysException : Exception { }

	/// <summary>
	/// A console that writes to a StringWriter and reads its keys from a queue.
	/// </summary>
	private sealed class FakeConsole : IAnsiConsole, IAnsiConsoleInput
	{
		private readonly IAnsiConsole console;
		private readonly Queue<ConsoleKeyInfo> keys;

		public FakeConsole(StringWriter output, Queue<ConsoleKeyInfo> keys)
		{
			console = AnsiConsole.Create(new AnsiConsoleSettings
			{
				Ansi = AnsiSupport.Yes,
				ColorSystem = ColorSystemSupport.NoColors,
				Interactive = InteractionSupport.Yes,
				Out = new AnsiConsoleOutput(output),
			});
			console.Profile.Width = 300;
			this.keys = keys;
		}

		public Profile Profile => console.Profile;
		public IAnsiConsoleCursor Cursor => console.Cursor;
		public IAnsiConsoleInput Input => this;
		public IExclusivityMode ExclusivityMode => console.ExclusivityMode;
		public RenderPipeline Pipeline => console.Pipeline;
		public void Clear(bool home) => console.Clear(home);
		public void Write(IRenderable renderable) => console.Write(renderable);

		public bool IsKeyAvailable() => keys.Count > 0;
		public ConsoleKeyInfo? ReadKey(bool intercept) => keys.Count > 0 ? keys.Dequeue() : throw new OutOfKeysException();
		public Task<ConsoleKeyInfo?> ReadKeyAsync(bool intercept, CancellationToken cancellationToken) => Task.FromResult(ReadKey(intercept));
	}
}
