/*
 * Fills a FriendsStorage from JSON: a friend list with ids, names and picture URLs, a picture-only
 * refresh, and a score list. Each public entry point deserializes with MiniJSON and logs any
 * exception instead of throwing it. The list and score paths add friends missing from the storage
 * and then mark friends or scores as received; the picture path changes only friends already
 * stored. Scores go through UpdateFriendScore from FriendParser, which splits them into level and
 * stars.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class FBFriendParser : FriendParser
{
  // json data
  const string FRIEND_FB_DATA_KEY = "data";
  const string SCORE_FB_DATA_KEY = "data";
  const string SCORE_FB_USER_KEY = "user";
  const string SCORE_FB_ID_KEY = "id";
  const string SCORE_FB_NAME_KEY = "name";
  const string SCORE_FB_KEY = "score";

  // user profile keys

  const string FRIEND_FB_ID_KEY = "uid";
  const string FRIEND_FB_FIRST_NAME_KEY = "first_name";
  const string FRIEND_FB_LAST_NAME_KEY = "last_name";
  const string FRIEND_FB_PICTURE_URL_KEY = "pic_square";



//   feed friends

  public void SetFriendsFromJson(FriendsStorage storage, string json)
  {
    try
    {
      // A top-level value that is not an object becomes null here, which is handled as an empty
      // list but still marks friends received.
      SetFriendsFromJsonData(storage, Json.Deserialize(json) as IDictionary<string, object>);
    }
    catch (Exception e)
    {
      // An exception thrown inside the loop skips SetFriendsReceived, so friends stay not
      // received.
      Debug.LogException(e);
    }
  }


  void SetFriendsFromJsonData(FriendsStorage storage, IDictionary<string, object> jsonData)
  {
    IList<object> userDataObjects = GetUserDataObjects(jsonData);
    if (userDataObjects != null)
    {
      foreach (object userDataObject in userDataObjects)
      {
        IDictionary<string, object> userObject = userDataObject as IDictionary<string, object>;
        string uid = DecodeUserID(userObject);
        // Entries without an id are skipped; a non-empty id also means userObject is not null,
        // which the name and picture decoders need.
        if (uid.Length > 0)
        {
          Friend friend = storage.FindFriend(uid);
          if (friend == null)
          {
            // Unknown ids are added, so this list can grow the storage.
            friend = storage.CreateAndAddFriend(uid);
          }

          friend.firstName = DecodeFirstName(userObject);
          friend.lastName = DecodeLastName(userObject);
          friend.pictureUrl = DecodePictureUrl(userObject);
        }
      }
    }

    storage.SetFriendsReceived();
  }


  public void UpdatePicturesFromJson(FriendsStorage storage, string json)
  {
    try
    {
      UpdatePicturesFromJsonData(storage, Json.Deserialize(json) as IDictionary<string, object>);
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
  }


  void UpdatePicturesFromJsonData(FriendsStorage storage, IDictionary<string, object> jsonData)
  {
    IList<object> userDataObjects = GetUserDataObjects(jsonData);
    if (userDataObjects != null)
    {
      foreach (object userDataObject in userDataObjects)
      {
        IDictionary<string, object> userObject = userDataObject as IDictionary<string, object>;
        string uid = DecodeUserID(userObject);
        if (uid.Length > 0)
        {
          Friend friend = storage.FindFriend(uid);
          // Unknown ids are ignored, and no received flag is set on this path.
          if (friend != null)
          {
            friend.pictureUrl = DecodePictureUrl(userObject);
          }
        }
      }
    }
  }


  //   scores

  public void UpdateScoresFromJson(FriendsStorage storage, string json)
  {
    try
    {
      UpdateScoresFromJsonData(storage, Json.Deserialize(json) as IDictionary<string, object>);
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
  }


  void UpdateScoresFromJsonData(FriendsStorage storage, IDictionary<string, object> fbJsonData)
  {
    if (fbJsonData != null && fbJsonData.ContainsKey(FRIEND_FB_DATA_KEY))
    {
      IList<object> protoScores = fbJsonData[FRIEND_FB_DATA_KEY] as IList<object>;
      if (protoScores != null)
      {
        string myId = storage.myId;

        foreach (object protoScore in protoScores)
        {
          IDictionary<string, object> jsonObject = protoScore as IDictionary<string, object>;
          if (jsonObject != null && jsonObject.ContainsKey(SCORE_FB_USER_KEY))
          {
            // The user value is an object holding the friend's id and name; one without an id
            // gives a null uid, which is passed to FindFriend and CreateAndAddFriend unchanged.
            IDictionary<string, object> user = jsonObject[SCORE_FB_USER_KEY] as IDictionary<string, object>;
            string uid = (user != null && user.ContainsKey(SCORE_FB_ID_KEY)) ? user[SCORE_FB_ID_KEY].ToString() : null;
            Friend friend = storage.FindFriend(uid);
            if (friend == null)
            {
              // Unlike ScoresFromScoreData, an unknown id here creates a friend.
              friend = storage.CreateAndAddFriend(uid);
            }

            // A missing score stays 0, which decodes to level 0 and no stars.
            int nScore = 0;
            if (jsonObject.ContainsKey(SCORE_FB_KEY))
            {
              nScore = Helper.ToInt(jsonObject[SCORE_FB_KEY]);
            }

            UpdateFriendScore(myId, friend, nScore);
          }
        }
      }
    }

    // Set even when the data key or list is missing.
    storage.SetScoreReceived();
  }


  // tool methods

  IList<object> GetUserDataObjects(IDictionary<string, object> jsonData)
  {
    // Null when the data is null, lacks the key, or its value is not a list.
    if (jsonData != null && jsonData.ContainsKey(FRIEND_FB_DATA_KEY))
    {
      return jsonData[FRIEND_FB_DATA_KEY] as IList<object>;
    }
    return null;
  }


  string DecodeUserID(IDictionary<string, object> userDict)
  {
    // Gives empty rather than null, so callers can test Length.
    return (userDict != null && userDict.ContainsKey(FRIEND_FB_ID_KEY)) ? userDict[FRIEND_FB_ID_KEY].ToString() : string.Empty;
  }


  string DecodeFirstName(IDictionary<string, object> userDict)
  {
    return userDict.ContainsKey(FRIEND_FB_FIRST_NAME_KEY) ? userDict[FRIEND_FB_FIRST_NAME_KEY].ToString() : string.Empty;
  }


  string DecodeLastName(IDictionary<string, object> userDict)
  {
    return userDict.ContainsKey(FRIEND_FB_LAST_NAME_KEY) ? userDict[FRIEND_FB_LAST_NAME_KEY].ToString() : string.Empty;
  }


  string DecodePictureUrl(IDictionary<string, object> userDict)
  {
    string pictureUrl = userDict.ContainsKey(FRIEND_FB_PICTURE_URL_KEY) ? userDict[FRIEND_FB_PICTURE_URL_KEY].ToString() : string.Empty;

    // A URL ending in ".gif" that contains "static" is stored as empty, the same as no picture.
    if (pictureUrl.EndsWith(".gif") && pictureUrl.Contains("static"))
    {
      pictureUrl = string.Empty;
    }

    return pictureUrl;
  }
}
