/*
 * Draws an immediate-mode list of board names with a text filter and loads the chosen board
 * through the editor controller on the same object. SetBoardDataNames supplies the names and must
 * be called before anything is drawn. OnGUI only raises a flag when the filter text changes, and
 * Update rebuilds the filtered list on the next frame. OnGUI maps a filtered choice back to its
 * position in the full list before loading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIBoards : MonoBehaviour
{
    //fields
    //editor controller
    private EditorController m_editorController;
    //filter
    private string m_filter = string.Empty;
    // gui skin
    public GUISkin guiSkin;
    // lev names
    private string[] m_arrNames;
    /// <summary>
    /// Numbered display titles, parallel to m_arrNames.
    /// </summary>
    private string[] m_arrTitles;
    /// <summary>
    /// Whichever array is currently shown, either m_arrTitles or m_arrTitlesFiltered; OnGUI
    /// compares by reference to tell which.
    /// </summary>
    private string[] m_arrData;
    private string[] m_arrTitlesFiltered;
    // gui coords
    private float m_margin = 10;
    private float m_buttonW = 100;
    private float m_buttonH = 45;
    private float m_scrollW = 400;
    private float m_scrollH = 650;

    // gui rects
    private Rect m_backButtonRect;
    private Rect m_scrollRect;
    private Rect m_scrollInnerRect;

    private Vector2 m_scrollPosition = Vector2.zero;
    /// <summary>
    /// Set by OnGUI when the filter text changes and cleared once Update has rebuilt the filtered
    /// list.
    /// </summary>
    private bool m_refreshData = false;

    //init
    void Start()
    {
        m_editorController = GetComponent<EditorController>();
        Init();
    }

    void Init()
    {
        // Back button sits in the bottom-left corner and the list is centred, both in
        // ScreenSettings coordinates.
        m_backButtonRect = new Rect(m_margin, ScreenSettings.height - m_margin - m_buttonH, m_buttonW, m_buttonH);
        m_scrollRect = new Rect((ScreenSettings.width - m_scrollW) * 0.5f, (ScreenSettings.height - m_scrollH) * 0.5f, m_scrollW, m_scrollH);
    }

    public void SetBoardDataNames(string[] boardDataNames, HashSet<string> tutorialNamesSet)
    {
        m_arrNames = boardDataNames;
        m_arrTitles = new string[m_arrNames.Length];
        for (int i = 0; i < m_arrNames.Length; i++)
        {
            //line : insert T mark before tutorials
            string name = m_arrNames[i];
            if (tutorialNamesSet.Contains(name))
            {
                name = "<T> " + name;
            }

            // Titles count from 1; for names [a, b] with b a tutorial they read "1. a" and "2. <T>
            // b".
            m_arrTitles[i] = (i + 1) + ". " + name;
        }
        //line : for correct assignment of data
        if (m_filter.Length > 0)
        {
            // With a filter active, the shown list must be rebuilt for the new titles; otherwise
            // the full list is shown as is.
            UpdateFilterData();
        }
        else
        {
            m_arrData = m_arrTitles;
        }
    }

    private void UpdateFilterData()
    {
        List<string> lst = new List<string>(m_arrTitles.Length);
        foreach (var item in m_arrTitles)
        {
            // Case-sensitive substring test on the whole title, so the number and the <T> mark can
            // match too; an empty filter keeps every title.
            if (item.Contains(m_filter))
            {
                lst.Add(item);
            }
        }

        m_arrTitlesFiltered = lst.ToArray();
        m_arrData = m_arrTitlesFiltered;
        m_refreshData = false;
    }

    void Update()
    {
        if (m_refreshData)
        {
            UpdateFilterData();
        }
    }

    void OnGUI()
    {
        if (m_arrNames == null) return;

        //line : prepare skin and matrix, etc
        ScreenSettings.instance.SetGuiMatrix();
        GUI.skin = guiSkin;

        GUILayout.Label(m_editorController.GetBoardDataDir(), new GUIStyle());

        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        {
            // Resetting GUI.changed limits the check below to changes made in this row.
            GUI.changed = false;
            if (GUILayout.Button("Clear"))
            {
                m_filter = string.Empty;
            }
            m_filter = GUILayout.TextField(m_filter, GUILayout.Width(150));
            if (GUI.changed)
            {
                m_refreshData = true;
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        GUILayout.BeginArea(m_scrollRect);
        m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition);
        {
            // Passing -1 each frame means SelectionGrid returns an index only on the frame an
            // entry is clicked.
            int selectGrid = -1;

            //line : change edge
            GUI.skin.button.alignment = TextAnchor.MiddleLeft;
            // List buttons on the shared skin are left-aligned here, and centring is restored
            // right after so other buttons are unaffected.
            selectGrid = GUILayout.SelectionGrid(selectGrid, m_arrData, 1);
            //line : return back
            GUI.skin.button.alignment = TextAnchor.MiddleCenter;

            if (selectGrid > -1)
            {
                int selectIndex = selectGrid;
                if (m_arrData == m_arrTitlesFiltered) //filter is on
                {
                    // Maps the filtered row back to its index in m_arrTitles, which lines up with
                    // m_arrNames.
                    selectIndex = Array.IndexOf(m_arrTitles, m_arrTitlesFiltered[selectIndex]);
                }
                m_editorController.LoadBoardData(m_arrNames[selectIndex]);
            }
        }
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        GUILayout.BeginArea(m_backButtonRect);
        if (GUILayout.Button("Back"))
        {
            // Back asks the controller to hide this list.
            m_editorController.ShowBoardDataList(false);
        }
        GUILayout.EndArea();
    }

    //destroy
    void OnDestroy()
    {
        m_arrNames = null;
        m_editorController = null;
    }
}
