/*
 * Keeps one pooling Factory per FactoryType and routes calls to it by type. Adding a type twice or
 * getting an unregistered type throws, while Return, InitSize, SetSize and CleanUpFactory ignore
 * unknown types. CleanUp destroys every factory's pooled objects and empties the map, after which
 * types must be added again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Factories {
    private IDictionary<FactoryType, Factory> m_dict;

    public Factories() {
        m_dict = new Dictionary<FactoryType, Factory>();
    }

    public void AddFactory(FactoryType type, GameObject prefab) {

        if (m_dict.ContainsKey(type)) {
            throw new Exception("Factory with type " + type + " already exists!");
        }

        m_dict[type] = new Factory(type, prefab);
    }

    public bool Exists(FactoryType type) {

        return m_dict.ContainsKey(type);
    }

    public GameObject Get(FactoryType type) {

        if (!m_dict.ContainsKey(type)) {
            throw new Exception("Factory with type " + type + " does not exist!");
        }

        return m_dict[type].Get();
    }

    public void Return(FactoryType type, GameObject obj) {

        if (m_dict.ContainsKey(type)) {
            m_dict[type].Return(obj);
        }
    }

    public void InitSize(FactoryType type, int startCount) {

        if (m_dict.ContainsKey(type)) {
            m_dict[type].InitSize(startCount);
        }
    }

    public void SetSize(FactoryType type, int maxCount) {

        if (m_dict.ContainsKey(type)) {
            m_dict[type].SetSize(maxCount);
        }
    }
    
    public void CleanUpFactory(FactoryType type) {
        if (m_dict.ContainsKey(type)) {

            m_dict[type].CleanUp();
            m_dict.Remove(type);
        }
    }

    /// <summary>
    /// Objects currently handed out are not in any pool, so they survive this cleanup.
    /// </summary>
    public void CleanUp() {

        foreach (var item in m_dict.Values) {
            item.CleanUp();
        }

        m_dict.Clear();
    }
}
