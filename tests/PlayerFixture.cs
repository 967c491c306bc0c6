using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// Runs the stand-in player (stubs/player, built beside the tests) on a free port of 127.0.0.1
	/// with data/scene.wrl; Dispose kills it.
	/// </summary>
	public class PlayerFixture : IDisposable
	{
		private Process process_;

		public int Port { get; private set; }

		public PlayerFixture()
		{
			ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "player.dll"));
			info.ArgumentList.Add("0");
			info.ArgumentList.Add(TestData.Path("scene.wrl"));
			// stdin stays open: the player stops when it closes.
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			process_ = Process.Start(info);
			// First line: "listening on 127.0.0.1:PORT".
			Task<string> line = process_.StandardOutput.ReadLineAsync();
			if (!line.Wait(TimeSpan.FromSeconds(30)) || line.Result == null)
			{
				Dispose();
				throw new TimeoutException("the player did not start");
			}
			Port = int.Parse(line.Result.Substring(line.Result.LastIndexOf(':') + 1));
		}

		public void Dispose()
		{
			process_.Kill();
			process_.WaitForExit();
			process_.Dispose();
		}
	}
}
