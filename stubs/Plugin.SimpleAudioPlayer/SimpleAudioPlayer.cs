// Stand-in for Xam.Plugin.SimpleAudioPlayer: no speaker here, so playing prints what would sound.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
	public interface ISimpleAudioPlayer
	{
		bool Load(Stream audioStream);
		bool Load(string fileName);
		void Play();
		void Stop();
	}

	public static class CrossSimpleAudioPlayer
	{
		public static ISimpleAudioPlayer Current { get; } = new ConsoleAudioPlayer();
	}

	internal sealed class ConsoleAudioPlayer : ISimpleAudioPlayer
	{
		string loaded;

		public bool Load(Stream audioStream)
		{
			if (audioStream == null) return false;
			loaded = "stream of " + audioStream.Length + " bytes";
			return true;
		}

		public bool Load(string fileName)
		{
			loaded = fileName;
			return File.Exists(fileName);
		}

		public void Play() => Console.WriteLine("[sound] playing " + loaded);

		public void Stop() => Console.WriteLine("[sound] stopped");
	}
}
