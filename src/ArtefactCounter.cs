/*
 * Keeps a running integer total for each ArtefactType, and converts those totals to and from a
 * dictionary with string keys (the enum names) so they can be stored and restored.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class ArtefactCounter {

  IDictionary<ArtefactType, int> m_dict;
  public ArtefactCounter() {
    m_dict = new Dictionary<ArtefactType, int>();
  }

  /// <summary>
  /// A type seen for the first time starts at value; after that, values add up, so Add(X, 2) then
  /// Add(X, 3) leaves 5.
  /// </summary>
  public void Add(ArtefactType type, int value) {
    if (!m_dict.ContainsKey(type)) {
      m_dict[type] = value;
    } else {
      m_dict[type] += value;
    }
  }

  /// <summary>
  /// A type that was never added reads as 0, because TryGetValue leaves res at its default.
  /// </summary>
  public int this[ArtefactType type] {
    get {
      int res = 0;
      m_dict.TryGetValue(type, out res);
      return res;
    }
  }

  public void Clear() {
    m_dict.Clear();
  }

  /// <summary>
  /// Replaces every stored total instead of merging. A null dict leaves the counter empty.
  /// </summary>
  public void FromDict(IDictionary<string, object> dict) {
    m_dict.Clear();
    if (dict != null)
    {
      foreach (KeyValuePair<string, object> pair in dict) {
        ArtefactType type = Helper.ToEnum<ArtefactType>(pair.Key);
        int value = Helper.ToInt(pair.Value);
        m_dict[type] = value;
      }
    }
  }

  public IDictionary<string, object> ToDict() {
    // SortedDictionary puts the output keys in enum-name order.
    IDictionary<string, object> dict = new SortedDictionary<string, object>();
    foreach (KeyValuePair<ArtefactType, int> pair in m_dict) {
      dict[pair.Key.ToString()] = pair.Value;
    }
    return dict;
  }

}
