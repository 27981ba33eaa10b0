// Stand-in for the Unity engine (UnityEngine), not the engine itself: AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy as an empty device.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// A Java object of an empty device. The only thing it knows is android.os.Environment's external storage folder,
	/// &lt;GAME_DATA&gt;/sdcard (a java.io.File: getCanonicalPath, getAbsolutePath, getPath). Other calls return nothing.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		internal string m_path;

		public AndroidJavaObject(string className, params object[] args) { }
		internal AndroidJavaObject() { }

		public T Call<T>(string methodName, params object[] args)
		{
			if (m_path != null && typeof(T) == typeof(string) && (methodName == "getCanonicalPath" || methodName == "getAbsolutePath" || methodName == "getPath"))
			{
				return (T)(object)m_path;
			}
			return default(T);
		}
		public void Call(string methodName, params object[] args) { }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		private readonly string m_className;

		public AndroidJavaClass(string className) { m_className = className; }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (m_className == "android.os.Environment" && methodName == "getExternalStorageDirectory" && typeof(T) == typeof(AndroidJavaObject))
			{
				string path = Path.Combine(Application.persistentDataPath, "sdcard");
				Directory.CreateDirectory(path);
				return (T)(object)new AndroidJavaObject { m_path = path };
			}
			return default(T);
		}
	}

	/// <summary>A Java interface implemented in C#; the empty device never calls it.</summary>
	public class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface) { }
	}
}
