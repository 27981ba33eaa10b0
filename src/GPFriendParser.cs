/*
 * Adds each given Google Play friend to storage and marks friends received.
 */
using System.Collections.Generic;

public class GPFriendParser : FriendParser {

	public void SetPeople(FriendsStorage storage, IList<Friend> friends) {
		if (friends != null) {
			foreach (Friend f in friends) {
				storage.AddFriend(f);
			}
			storage.SetFriendsReceived();
		}
	}
}
