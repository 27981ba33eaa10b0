/*
 * Holds the logged-in user's id and all friend entries by id, with flags saying whether friends
 * and scores have arrived. FriendsManager polls these flags to decide when to request again and
 * resets them through Clear on logout.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendsStorage {

	private string m_myId;
	private IDictionary<string, Friend> m_idFriendDict;
	private bool m_isFriendsReceived = false;
	private bool m_isScoresReceived = false;

	public FriendsStorage() {
		m_idFriendDict = new Dictionary<string, Friend>();
	}

	public bool isFriendsReceived {
		get {
			return m_isFriendsReceived;
		}
	}

	public bool isScoresReceived {
		get {
			return m_isScoresReceived;
		}
	}

	public void SetScoreReceived() {
		m_isScoresReceived = true;
	}

	public void SetFriendsReceived() {
		m_isFriendsReceived = true;
	}

	public string myId {
		get {
			return m_myId;
		}
		set {
			m_myId = value;
		}
	}

	/// <summary>
	/// myId is kept; only entries and the received flags reset.
	/// </summary>
	public void Clear() {
		m_idFriendDict.Clear();
		m_isFriendsReceived = false;
		m_isScoresReceived = false;
	}

	public void SetMyScore(int score) {
		Friend f = FindFriend(m_myId);
		// Skipped when the player's own entry is missing or the score is unchanged.
		if (f != null && score != f.score) {
			f.SetScore(score);
		}
	}

	public IList<string> GetFriendIds(bool excludeMe) {
		IList<string> ids = new List<string>(m_idFriendDict.Keys);
		if (excludeMe) {
			// When myId is not in the list, nothing is removed.
			ids.Remove(myId);
		}
		return ids;
	}

	public void AddFriend(Friend friend) {
		// A duplicate id replaces the earlier entry.
		m_idFriendDict[friend.id] = friend;
	}

	public Friend FindFriend(string userId) {
		Friend f = null;
		// A null id returns null instead of being looked up.
		if (userId != null) {
			m_idFriendDict.TryGetValue(userId, out f);
		}
		return f;
	}

	public ICollection<Friend> GetFriendsForFriendsView(bool isAll) {
		if (isAll) {
			// All returns the live value collection; otherwise a new list with only playing
			// friends.
			return m_idFriendDict.Values;
		} else {
			ICollection<Friend> friends = new List<Friend>(m_idFriendDict.Count);
			foreach (KeyValuePair<string, Friend> pair in m_idFriendDict) {
				if (pair.Value.isPlayingFriend) {
					friends.Add(pair.Value);
				}
			}
			return friends;
		}
	}

	public Friend CreateAndAddFriend(string friendId) {
		Friend friend = new Friend(friendId);
		m_idFriendDict[friendId] = friend;
		return friend;
	}
}
