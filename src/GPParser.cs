/*
 * Builds Friend entries from a Java person buffer, keeping id, display name and image URL. Entries
 * build up across calls until CleanUp, and it stops at LIMIT entries in total.
 */
using System.Collections.Generic;
using UnityEngine;

public class GPParser {

	public const int LIMIT = 50;

	private int m_count;

	private bool m_isLimitReached;

	private List<Friend> m_friends = new List<Friend>();

	public GPParser() {
	}

	public int count {
		get { return m_count; }
	}

	public bool isLimitReached {
		get { return m_isLimitReached; }
	}
	
	// called by native wrapper with data from native calls.
	internal void ProcessBuffer(AndroidJavaObject achBuffer) {
		Debug.Log("GPFriendParser: processing person buffer given as Java object.");
		if (achBuffer == null) {
			Debug.Log("GPFriendParser: given buffer was null. Ignoring.");
			return;
		}
		// m_count is the buffer's size, not the number of friends kept; entries without an id are
		// skipped but still counted.
		m_count = achBuffer.Call<int>("getCount");
		
		Debug.Log("GPFriendParser: buffer contains " + m_count + " friends.");
		// Capacity grows by the buffer size because earlier entries are kept.
		m_friends.Capacity += m_count;
		for (int i = 0; i < m_count; ++i) {
			Debug.Log("GPFriendParser: processing person #" + i);
			AndroidJavaObject personBuffer = achBuffer.Call<AndroidJavaObject>("get", i);
			if (personBuffer == null) {
				Debug.Log("person #" + i + " was null. Ignoring.");
				continue;
			}
			// get the ID first.
			string id = personBuffer.Call<string>("getId");
			// An id that is null or empty cannot key a friend, so that person is skipped.
			if (id == null || id.Length <= 0) {
				Debug.Log("friend w/ missing ID received. Ignoring.");
				continue;
			}
			
			// create entry
			Friend friend = new Friend(id);
			
			// get and parse name
			string name = personBuffer.Call<string>("getDisplayName");
			friend.SetDisplayName(name);
			
			// get URL to the face image
			AndroidJavaObject jo = personBuffer.Call<AndroidJavaObject>("getImage");
			if (jo != null) {
				string urlstr = jo.Call<string>("getUrl");
				friend.pictureUrl = urlstr;
			}
			
			// add entry to our bank,
			m_friends.Add(friend);
			// and log it.
			Debug.Log("GPFriendParser: processed: " + friend);
			
			// Counts all kept entries, including those from earlier buffers, so a second buffer
			// can stop at once when 50 are already held.
			if (m_friends.Count >= LIMIT) {
				m_isLimitReached = true;
				break;
			}
		}
		
		Debug.Log("PersonData: bank now contains " + m_friends.Count + " entries.");
	}
	
	public IList<Friend> friends {
		get {
			return m_friends;
		}
	}
	
	public void CleanUp() {
		m_friends.Clear();
		m_isLimitReached = false;
		m_count = 0;
	}
	
}
