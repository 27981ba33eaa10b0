/*
 * Copies VK user records into a FriendsStorage, creating a friend for each new id and overwriting
 * names and photo on existing ones, then marks the storage as having received friends.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class VKFriendParser : FriendParser {

  public VKFriendParser() {
  }

  public void SetFriends(FriendsStorage storage, IDictionary<string, VKUserData> users) {
    // A null map leaves the storage unchanged and does not mark friends as received.
    if (users != null) 
    {
      foreach (VKUserData user in users.Values) {
        string id = user.id;
        // Users without an id are skipped.
        if (!string.IsNullOrEmpty(id)) {
          Friend friend = storage.FindFriend(id);
          if (friend == null) {
            friend = storage.CreateAndAddFriend(id);
          }
          friend.firstName = user.first_name;
          friend.lastName  = user.last_name;
          friend.pictureUrl = user.photo;
        }
      }
      storage.SetFriendsReceived();
    }
  }

}
