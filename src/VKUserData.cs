/*
 * Holds one user's profile fields and fills them from a JSON-style IDictionary through tolerant
 * static readers. These readers return 0 or an empty string for missing keys or null data. Update
 * overwrites every field except id and isAppUser, so absent keys reset those fields to defaults.
 */
using UnityEngine;
using System.Collections;

public class VKUserData
{
	public readonly string id;
	public int gender = 0;
	public bool online = false;
	public bool isAppUser = false;
	public string first_name = string.Empty;
	public string last_name = string.Empty;
	public string photo_50 = string.Empty;
	public string deactivated = string.Empty;

	public VKUserData(string id)
	{
		this.id = id;
	}

	public static object GetValue(IDictionary data, string key)
	{
		return (null != data && data.Contains(key) ? data[key] : null);
	}
	
	public static int GetInt(IDictionary data, string key)
	{
		int res = 0;
		object val = GetValue(data, key);
		if (null != val)
		{
			// A boxed long or int is cast directly; anything else goes through TryParse, so "12"
			// gives 12 while "1.5" gives 0.
			if (val is long)
			{
				res = (int) ((long) val);
			}
			else if (val is int)
			{
				res = (int) val;
			}
			else
			{
				int.TryParse(val.ToString(), out res);
			}
		}
		return res;
	}
	
	public static string GetSafeString(IDictionary data, string key)
	{
		return GetSafeString(GetValue(data, key));
	}

	public static string GetSafeString(object valueObj)
	{
		return (null != valueObj ? valueObj.ToString() : string.Empty);
	}

	public void Update(IDictionary jsonData)
	{
		gender = GetInt(jsonData, "sex");
		// Any positive integer counts as online; missing or unparseable values give false.
		online = (GetInt(jsonData, "online") > 0);
		first_name = (GetSafeString(jsonData, "first_name"));
		last_name = (GetSafeString(jsonData, "last_name"));
		photo_50 = (GetSafeString(jsonData, "photo_50"));
		deactivated = (GetSafeString(jsonData, "deactivated"));
	}
	
	public string photo 
	{
		get {
			return photo_50;
		}
	}
}
