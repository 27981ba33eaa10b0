/*
 * Writes one test record to the Parse backend. Create builds a ParseObject of class TestClass with
 * an id string and a list of ten small string dictionaries, saves it asynchronously and logs
 * whether the save was canceled, failed or succeeded. AddUnique and Delete have empty bodies, and
 * every member is private.
 */
using System;
using System.Collections.Generic;

using Parse;

using UnityEngine;

public class DBParseTest
{
    private const string CLASS_NAME = "TestClass";
    private const string KEY_ID = "id";
    private const string KEY_LIST = "lst";

    private void Create()
    {
        ParseObject obj = new ParseObject(CLASS_NAME);
        obj[KEY_ID] = "123456";
        obj[KEY_LIST] = MakeList();
        
        // The continuation runs after the save task ends; cancellation is checked before failure,
        // and on failure the task's AggregateException is logged.
        obj.SaveAsync().ContinueWith(t =>
        {
            if (t.IsCanceled)
            {
                Debug.Log("DBParse.Create cancel");
            }
            else if (t.IsFaulted)
            {
                AggregateException e = t.Exception;
                Debug.LogError("DBParse.Create " + e);
            }
            else
            {
                Debug.Log("DBParse.Create SUCCESS");
            }
        });
    }

    private IList<IDictionary<string, string>> MakeList()
    {
        IList<IDictionary<string, string>> result = new List<IDictionary<string, string>>();
        for (int i = 0; i < 10; ++i)
        {
            result.Add(MakeDict(i));
        }
        return result;
    }
    
    /// <summary>
    /// Every dictionary has the keys a, ab and xxx; only xxx changes, holding the index as text,
    /// e.g. "3" for i = 3.
    /// </summary>
    private IDictionary<string, string> MakeDict(int i)
    {
        IDictionary<string, string> result = new Dictionary<string, string>
        {
            { "a", "1" },
            { "ab", "xxx" },
            { "xxx", i.ToString() }
        };
        return result;
    }

    private void AddUnique()
    {
        
    }

    private void Delete()
    {
        
    }
}
