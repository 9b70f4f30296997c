using System;
using System.Media;

namespace Utils
{
	public static class Sound
	{
		/// <summary>
		/// Plays a WAV file without blocking. A machine without a sound device stays silent.
		/// </summary>
		public static void Play(string file)
		{
			try
			{
				new SoundPlayer(file).Play();
			}
			catch (Exception)
			{
			}
		}
	}
}
