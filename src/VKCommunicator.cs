/*
 * Singleton MonoBehaviour holding the app and viewer ids, a login flag and callback signatures for
 * init, popup flows and user queries. The first instance to run Awake registers itself as Instance
 * and survives scene loads. Start initializes UnityThreadExecutor, which EnsureInitialized later
 * uses to pass the init callback to the update loop after a one-second coroutine delay. Invite,
 * payment and publish availability all mirror isLoggedIn. SendPublish and RequestMyData route
 * through the wall-post and user-request methods with the viewer's id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VKCommunicator : MonoBehaviour
{
	public delegate void VKCallbackInit(bool success, string appId, string viewerId);
	public delegate void VKCallbackPopupFlow(int status, string resultText, string errorText, object customData);
	public delegate void VKCallbackUserData(string type, bool success, Dictionary<string, VKUserData> users, object customData);
	public delegate void VKCallbackUserList(string type, bool success, List<string> ids, object customData);
	
	public const string VERSION = "1.0.8";
	
	public const int CLIENT_POPUP_CANCEL = 0;
	public const int CLIENT_POPUP_FAILED = 1;
	public const int CLIENT_POPUP_OK = 2;
	
	/// <summary>
	/// Collects callbacks added by SubscribeInitCallback; null callbacks are ignored there.
	/// </summary>
	private event VKCallbackInit m_primaryInitEvent;

	public static string APP_ID { get; private set; }
	public static string VIEWER_ID { get; private set; }
	public static VKCommunicator Instance { get; private set; }
	
	public bool isLoggedIn { get; private set; }
	/// <summary>
	/// These three availability flags each just repeat isLoggedIn.
	/// </summary>
	public bool isInviteAvailable { get { return isLoggedIn; } }
	public bool isPaymentAvailable { get { return isLoggedIn; } }
	public bool isPublishAvailable { get { return isLoggedIn; } }
	
	public void SubscribeInitCallback(VKCallbackInit callback)
	{
		if (null != callback)
		{
			m_primaryInitEvent += callback;
		}
	}
	
	public void EnsureInitialized(VKCallbackInit callback)
	{
		if (null != callback)
		{
			// Each call starts its own coroutine, so a callback passed twice fires twice.
			StartCoroutine(CallVKInitCallback(callback));
		}
	}
	
	private IEnumerator CallVKInitCallback(VKCallbackInit callback)
	{
		yield return new WaitForSeconds(1f);
		// The callback is queued on UnityThreadExecutor rather than called directly, and it reads
		// isLoggedIn, APP_ID and VIEWER_ID when it runs, not when it was requested.
		UnityThreadExecutor.instance.AddOnUpdate(
				delegate
				{
					callback(isLoggedIn, APP_ID, VIEWER_ID);
				}
			);
	}
	
	private void Awake()
	{
		// Later instances leave Instance unchanged and are neither destroyed nor made persistent.
		if (null == Instance)
		{
			// GetComponent returns the first VKCommunicator on this GameObject, which is this one
			// unless several are attached.
			Instance = GetComponent<VKCommunicator>();
			Instance.isLoggedIn = false;
			DontDestroyOnLoad(transform.gameObject);
		}
	}
	
	private void Start()
	{
		UnityThreadExecutor.Init();
	}
		
	public void ShowInvitePopup()
	{
	}
	
	public void ShowPaymentPopup(string item, VKCallbackPopupFlow callback, object customData)
	{
	}
	
	public void ShowFriendRequestPopup(string recipientFriendId, string messageText, string requestKey, VKCallbackPopupFlow callback, object customData)
	{
	}
	
	public void SendPublish(string messageText, string[] images, string externalLinkUrl, VKCallbackPopupFlow callback, object customData)
	{
		// Publishing is a wall post addressed to the viewer's own id.
		SendWallPost(VIEWER_ID, messageText, images, externalLinkUrl, callback, customData);
	}
	
	public void SendWallPost(string recipientId, string messageText, string[] images, string externalLinkUrl, VKCallbackPopupFlow callback, object customData)
	{
	}
	
	public void RequestMyData(VKCallbackUserData callback, object customData)
	{
		if (null != callback)
		{
			// Wraps the single viewer id in a list; nothing is requested when callback is null.
			List<string> ids = new List<string>();
			ids.Add(VIEWER_ID);
			RequestUsers(ids, callback, customData);
		}
	}
	
	public void RequestMeAndAppFriends(VKCallbackUserData callback, object customData)
	{
		if (null != callback)
		{
		}
	}
	
	public void RequestUsers(List<string> userIds, VKCallbackUserData callback, object customData)
	{
		if (null != callback)
		{
		}
	}
	
	public void RequestFriends(VKCallbackUserData callback, object customData)
	{
		if (null != callback)
		{
		}
	}
	
	public void RequestFriendList(VKCallbackUserList callback, object customData)
	{
		if (null != callback)
		{
		}
	}
	
	public void RequestAppFriendList(VKCallbackUserList callback, object customData)
	{
		if (null != callback)
		{
		}
	}
}
