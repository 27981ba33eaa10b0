// Stand-in for the Facebook SDK for Unity, not the library itself: it initialises, and login and Graph calls fail.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	/// <summary>The answer of a call: Error is set when it failed.</summary>
	public class FBResult
	{
		internal FBResult(string error)
		{
			Error = error;
		}

		public string Error { get; private set; }

		public string Text { get; private set; }
	}

	/// <summary>
	/// Facebook can't be reached here: Init answers at once with nobody logged in, Login and every
	/// Graph call answer with an error.
	/// </summary>
	public static class FB
	{
		const string NOT_AVAILABLE = "Facebook is not available here";

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static string UserId
		{
			get { return string.Empty; }
		}

		public static string AppId
		{
			get { return string.Empty; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			Debug.Log("[Facebook] Init: not logged in");
			onInitComplete();
		}

		public static void Login(string scope, FacebookDelegate callback)
		{
			Debug.Log("[Facebook] Login: " + NOT_AVAILABLE);
			callback(new FBResult(NOT_AVAILABLE));
		}

		public static void Logout()
		{
			Debug.Log("[Facebook] Logout");
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback)
		{
			API(query, method, callback, null);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
		{
			Debug.Log("[Facebook] " + method + " " + query + ": " + NOT_AVAILABLE);
			callback(new FBResult(NOT_AVAILABLE));
		}
	}
}
