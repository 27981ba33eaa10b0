// Stand-in for Google Play Games for Unity (its Android helpers), not the library itself: there is no Google API client here.
using System;
using UnityEngine;

namespace GooglePlayGames.Android
{
	/// <summary>
	/// The Google API client of the device. Here it is never connected: direct API calls answer
	/// nothing, and a call with a result callback answers one empty page.
	/// </summary>
	public class AndroidHelper
	{
		/// <summary>The action runs in the next Update of the helper object.</summary>
		public void RunOnUiThread(Action action)
		{
			PlayGamesHelperObject.RunOnGameThread(0f, action);
		}

		public bool IsConnected()
		{
			return false;
		}

		public T CallGmsApi<T>(string className, string fieldName, string methodName, params object[] args)
		{
			Debug.Log("[Play Games] " + className + "." + fieldName + "." + methodName + ": no Google API client here");
			return default(T);
		}

		/// <summary>
		/// Hands the callback's onResult a result without status, buffer or next-page token, as a
		/// query that found nothing answers.
		/// </summary>
		public void CallGmsApiWithResult(string className, string fieldName, string methodName, AndroidJavaProxy callback, params object[] args)
		{
			Debug.Log("[Play Games] " + className + "." + fieldName + "." + methodName + ": answering an empty page");
			AndroidJavaObject result = new AndroidJavaObject("com.google.android.gms.common.api.Result");
			callback.GetType().GetMethod("onResult").Invoke(callback, new object[] { result });
		}
	}

	public static class JavaUtil
	{
		/// <summary>A result without a status object counts as success (0); no result at all as -1.</summary>
		public static int GetStatusCode(AndroidJavaObject result)
		{
			if (result == null)
			{
				return -1;
			}
			AndroidJavaObject status = CallNullSafeObjectMethod(result, "getStatus");
			return status == null ? 0 : status.Call<int>("getStatusCode");
		}

		/// <summary>Null when the object is null or the Java method answers null.</summary>
		public static AndroidJavaObject CallNullSafeObjectMethod(AndroidJavaObject obj, string methodName)
		{
			return obj == null ? null : obj.Call<AndroidJavaObject>(methodName);
		}
	}
}
