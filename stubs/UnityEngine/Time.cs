// Stand-in for the Unity engine (UnityEngine), not the engine itself: Time, Screen, SystemInfo.
namespace UnityEngine
{
	/// <summary>Game time moves by a fixed step each frame (Engine.FrameTime), so runs repeat.</summary>
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			frameCount++;
			deltaTime = step;
			time += deltaTime;
			unscaledTime += step;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = 0f;
			frameCount = 0;
		}
	}

	/// <summary>The screen in pixels; the host may set its size (Engine stand-in default 480x800, portrait).</summary>
	public static class Screen
	{
		public static int width { get; internal set; } = 480;
		public static int height { get; internal set; } = 800;
	}

	public static class SystemInfo
	{
		/// <summary>In megabytes.</summary>
		public static int systemMemorySize { get { return 2048; } }
	}
}
