/*
 * Writes scores into friends already in a FriendsStorage and marks them playing; for the local
 * player, a score held by Backup replaces the incoming one.
 */
using System.Collections.Generic;
using UnityEngine;


public class FriendParser
{
  public FriendParser()
  {
  }


  public void ScoresFromScoreData(FriendsStorage storage, IList<ScoreData> scoreDataList)
  {
    string myId = storage.myId;

    foreach (ScoreData scoreData in scoreDataList)
    {
      Friend friend = storage.FindFriend(scoreData.socialId);
      // Scores for ids not in storage are ignored.
      if (friend != null)
      {
        int nScore = Friend.ToScore(scoreData.lastLevel, scoreData.totalStars);
        UpdateFriendScore(myId, friend, nScore);
      }
    }

    storage.SetScoreReceived();
  }


  protected void UpdateFriendScore(string myId, Friend friend, int scoreValue)
  {
    int trueValue = -1;
    if (friend.id == myId)
    {
      trueValue = Backup.instance.socialScoreForUpdate;
    }

    // A negative value from Backup keeps the incoming score.
    if (trueValue < 0)
    {
      trueValue = scoreValue;
    }

    friend.SetScore(trueValue);
    friend.isPlayingFriend = true;
  }
}
