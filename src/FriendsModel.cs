/*
 * Keeps friends by id and tracks whether any level data changed since the last ClearFlags. Adding
 * a friend copies the source, or updates an existing entry in place. GetFriendsSorted returns the
 * entries ordered by level, highest first.
 */
using System.Collections.Generic;

public class FriendsModel  {
	
	private IDictionary<string, Friend> m_idFriendDict;
	/// <summary>
	/// Starts true so the first check reports a change before any friends are added.
	/// </summary>
	private bool m_isLevelsChanged = true;
	
	public FriendsModel() {
		m_idFriendDict = new Dictionary<string, Friend>();
	}
	
	public void SetFriends(ICollection<Friend> friends) {
		foreach (Friend f in friends) {
			AddOrUpdate(f);
		}
	}
	
	public bool isLevelsChanged {
		get {
			return m_isLevelsChanged;
		}
	}
	
	public void Clear() {
		m_idFriendDict.Clear();
		ClearFlags();
	}
	
	public void ClearFlags() {
		m_isLevelsChanged = false;
		foreach (Friend f in m_idFriendDict.Values) {
			f.ClearFlags();
		}
	}
	
	public IList<Friend> GetFriendsSorted() {
		List<Friend> friends = new List<Friend>(m_idFriendDict.Values);
		friends.Sort(LevelComparer);
		return friends;
	}
	
	public ICollection<Friend> GetFriends() {
		// Returns the dictionary's live value collection, not a copy.
		return m_idFriendDict.Values;
	}
	
	private int LevelComparer(Friend p1, Friend p2) {
		// The minus sign reverses the order: levels 5 and 2 sort as 5, 2.
		return -p1.levelNum.CompareTo(p2.levelNum);
	}
	
	private Friend GetFriend(string friendId) {
		Friend person = null;
		m_idFriendDict.TryGetValue(friendId, out person);
		return person;
	}
	
	/// <summary>
	/// A new friend always sets the change flag; an existing one sets it only if its own update
	/// reports a level change.
	/// </summary>
	private void AddOrUpdate(Friend friendSrc) {
		if (m_idFriendDict.ContainsKey(friendSrc.id)) {
			Friend friend = GetFriend(friendSrc.id);
			friend.Update(friendSrc);
			if (friend.isModifiedLevel) m_isLevelsChanged = true;
		} else {
			Friend friend = new Friend(friendSrc);
			m_idFriendDict[friend.id] = friend;
			m_isLevelsChanged = true;
		}
	}
	
	
	
	
}
