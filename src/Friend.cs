/*
 * Holds one friend's id, names, picture URL, level and stars, with a modified flag per shown field
 * that view code reads and clears. The flags all start true, are raised only by Update when a
 * compared value differs, and are lowered together by ClearFlags; setters, SetScore and
 * SetDisplayName change values without touching them. Level and stars pack into one int score as
 * stars times 10000 plus level, unpacked by FromScore.
 */
using System;


public class Friend
{
  const int ScorePerStar = 10000;

  public readonly string id = string.Empty;

  protected bool m_isPlayingFriend = false;
  protected string m_firstName = string.Empty;
  protected string m_lastName = string.Empty;
  protected string m_pictureUrl = string.Empty;
  protected int m_levelNum = 0;
  protected int m_stars = 0;

  /// <summary>
  /// All true at construction, so a new friend counts as fully modified until ClearFlags.
  /// </summary>
  protected bool m_isModifiedLevel = true;
  protected bool m_isModifiedFirstName = true;
  protected bool m_isModifiedLastName = true;
  protected bool m_isModifiedStars = true;
  protected bool m_isModifiedPictureUrl = true;

  char[] nameSep = new char[] {' '};


  public Friend(string externalId, string firstName, string lastName, string pictureUrl)
  {
    id = externalId;
    m_firstName = firstName;
    m_lastName = lastName;
    m_pictureUrl = pictureUrl;
  }


  public Friend(string externalId) : this(externalId, string.Empty, string.Empty, string.Empty)
  {
  }


  /// <summary>
  /// Copies through Update, so values match the source and flags stay true; a null source leaves id
  /// and every field empty.
  /// </summary>
  public Friend(Friend friend) : this(string.Empty, string.Empty, string.Empty, string.Empty)
  {
    if (friend != null)
    {
      id = friend.id;
      Update(friend);
    }
  }


  public bool isModifiedLevel
  {
    get
    {
      return m_isModifiedLevel;
    }
  }


  public bool isModifiedStars
  {
    get
    {
      return m_isModifiedStars;
    }
  }


  public bool isModifiedFirstName
  {
    get
    {
      return m_isModifiedFirstName;
    }
  }


  public bool isModifiedLastName
  {
    get
    {
      return m_isModifiedLastName;
    }
  }


  public bool isModifiedPicture
  {
    get
    {
      return m_isModifiedPictureUrl;
    }
  }


  public bool isModified
  {
    get
    {
      return m_isModifiedLevel || m_isModifiedFirstName || m_isModifiedLastName || m_isModifiedStars || m_isModifiedPictureUrl;
    }
  }


  public void ClearFlags()
  {
    m_isModifiedLevel = false;
    m_isModifiedFirstName = false;
    m_isModifiedLastName = false;
    m_isModifiedStars = false;
    m_isModifiedPictureUrl = false;
  }


  public bool Update(Friend profile)
  {
    if (m_levelNum != profile.levelNum)
    {
      m_levelNum = profile.levelNum;
      m_isModifiedLevel = true;
    }

    if (m_stars != profile.stars)
    {
      m_stars = profile.stars;
      m_isModifiedStars = true;
    }

    if (m_firstName != profile.firstName)
    {
      m_firstName = profile.firstName;
      m_isModifiedFirstName = true;
    }

    if (m_lastName != profile.lastName)
    {
      m_lastName = profile.lastName;
      m_isModifiedLastName = true;
    }

    if (m_pictureUrl != profile.pictureUrl)
    {
      m_pictureUrl = profile.pictureUrl;
      m_isModifiedPictureUrl = true;
    }

    // Reports all current flags, so it is also true for changes raised earlier and not yet
    // cleared.
    return isModified;
  }


  public bool isPlayingFriend
  {
    get
    {
      return m_isPlayingFriend;
    }
    set
    {
      m_isPlayingFriend = value;
    }
  }


  public void SetDisplayName(string displayName)
  {
    string[] displayNames = displayName.Split(nameSep);
    m_firstName = displayNames[0];
    // Takes everything after the first space, trimming further spaces: "Ann  Marie Lee" gives
    // first "Ann" and last "Marie Lee"; no space leaves the last name empty.
    m_lastName = (displayNames.Length > 1) ? displayName.Substring(displayNames[0].Length + nameSep.Length).TrimStart() : string.Empty;
  }


  public string firstName
  {
    get
    {
      return m_firstName;
    }
    set
    {
      m_firstName = value;
    }
  }


  public string lastName
  {
    get
    {
      return m_lastName;
    }
    set
    {
      m_lastName = value;
    }
  }


  public string pictureUrl
  {
    get
    {
      return m_pictureUrl;
    }
    set
    {
      m_pictureUrl = value;
    }
  }


  public int levelNum
  {
    get
    {
      return m_levelNum;
    }
  }


  public int stars
  {
    get
    {
      return m_stars;
    }
  }

  
  public int score
  {
    get
    {
      return ToScore(m_levelNum, m_stars);
    }
  }
  
  
  public void SetScore(int score)
  {
    int levelNum;
    int stars;
    FromScore(score, out levelNum, out stars);
    SetLevelStars(levelNum, stars);
  }


  public void SetLevelStars(int level, int stars)
  {
    m_levelNum = level;
    m_stars = stars;
  }


  public override string ToString()
  {
    return string.Format("[SocialProfile: id={0}, firstName={1}, lastName={2}, pictureUrl={3}, levelNum={4}, stars={5}]", id, m_firstName, m_lastName, m_pictureUrl, m_levelNum, m_stars);
  }


  public static int ToScore(int levelNum, int totalStars)
  {
    // Example: level 3456 with 12 stars gives 12 * 10000 + 3456 = 123456.
    return totalStars * ScorePerStar + levelNum;
  }


  public static void FromScore(int score, out int levelNum, out int stars)
  {
    // Inverse of ToScore while level is 0 to 9999: 123456 gives level 3456 and 12 stars; level
    // 10005 with 1 star packs to 20005 and unpacks as level 5, 2 stars.
    levelNum = score % ScorePerStar;
    stars = score / ScorePerStar;
  }
}
