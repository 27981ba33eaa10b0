/*
 * Pools inactive instances of one prefab in a linked list used as a stack: Return pushes at the
 * front and Get takes from the front, so the most recently returned object is reused first. When
 * the pool is empty, Get instantiates a fresh active object instead. InitSize pre-fills and
 * SetSize trims the pool; neither touches objects already handed out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Factory {
    private FactoryType m_type;
    private GameObject m_prefab;
    private LinkedList<GameObject> m_objectPool;

    public Factory(FactoryType type, GameObject prefab) {

        if (prefab == null) {
            throw new ArgumentNullException("prefab");
        }

        m_type = type;
        m_prefab = prefab;
        m_objectPool = new LinkedList<GameObject>();
    }
    
    public void InitSize(int count) {

        if (m_objectPool.Count >= count) {
            return;
        }

        GameObject obj = null;

        for (int i = m_objectPool.Count; i < count; ++i) {
            // Pre-created objects are deactivated, the same as objects pooled through Return.
            obj = UnityEngine.Object.Instantiate(m_prefab, Vector3.zero, m_prefab.transform.rotation) as GameObject;
            obj.SetActive(false);
            m_objectPool.AddFirst(obj);
        }
    }

    public void SetSize(int maxCount) {

        // Trims from the front, so the most recently returned objects are destroyed first.
        while (m_objectPool.Count > maxCount) {
            UnityEngine.Object.Destroy(m_objectPool.First.Value);
            m_objectPool.RemoveFirst();
        }
    }

    public GameObject Get() {

        if (m_objectPool.Count == 0) {
            return UnityEngine.Object.Instantiate(m_prefab, Vector3.zero, m_prefab.transform.rotation) as GameObject;
        }

        GameObject ret = m_objectPool.First.Value;
        ret.SetActive(true);
        m_objectPool.RemoveFirst();
        return ret;
    }

    public void Return(GameObject obj) {

        if (obj != null) {
            m_objectPool.AddFirst(obj);
            obj.SetActive(false);
        }
    }

    public int Count {
        get {
            return m_objectPool.Count;
        }
    }

    /// <summary>
    /// Leaves the pool null, so the factory cannot be used again afterwards.
    /// </summary>
    public void CleanUp() {

        m_prefab = null;

        foreach(var item in m_objectPool) {
            UnityEngine.Object.Destroy(item);
        }

        m_objectPool.Clear();
        m_objectPool = null;
    }
}
