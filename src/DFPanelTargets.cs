/*
 * Shows a level's goals: the move count, then one panel per target with a counter label, each
 * paired with a 3D avatar object placed over a point in that panel. ShowTargets builds the panels
 * from left to right and centres the row, and ClearTargets removes them and destroys the avatars.
 * Avatars and their anchor points are kept in two parallel lists, one entry per MakeAvatar call.
 * Update can keep each avatar following its point, and tween helpers hide or reveal the avatars
 * with scale animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DFPanelTargets : MonoBehaviour
{
    /// <summary>
    /// Width assumed for each target panel when the row is centred; the actual placement uses each
    /// panel's own width.
    /// </summary>
    const float TARGET_PREFAB_WIDTH = 120.0f;

    const string TargetLabel = "Label";
    const string TargetPoint = "PanelPoint";
    const string PanelMovesTarget = "PanelMovesTarget";
    const string LabelAttemptsTarget = "LabelAttemptsTarget";
    const string LabelMoves = "LabelMoves";

    public GameObject targetPrefab;
    public GameObject avatarPlatePrefab;
    public GameObject avatarMonsterPrefab;
    public GameObject avatarDwellerPrefab;
    public GameObject avatarFigurePrefab;
    public GameObject avatarDiggerBwPrefab;
    public GameObject avatarDiggerColoredPrefab;
    public GameObject avatarJellyfishBwPrefab;
    public GameObject avatarJellyfishColoredPrefab;
    public GameObject avatarMonster1BwPrefab;
    public GameObject avatarMonster1ColoredPrefab;
    public GameObject avatarLizardBwPrefab;
    public GameObject avatarLizardColoredPrefab;

    dfPanel m_panel;
    dfPanel m_panelMoves;
    dfPanel m_panelMovesTarget;
    dfLabel m_labelAttemptsTarget;
    /// <summary>
    /// Parallel to m_points: the avatar at index i is positioned over the UI point at index i.
    /// </summary>
    IList<GameObject> m_avatars;
    IList<dfControl> m_points;
    bool m_isAvatarsFollowPanel;
    /// <summary>
    /// Scale of the most recently created avatar, used by EffectShowAvatars as the end scale for
    /// all avatars.
    /// </summary>
    Vector3 m_avatarInitScale;

    void Start()
    {
        m_panel = GetComponent<dfPanel>();
        m_panelMovesTarget = m_panel.Find<dfPanel>(PanelMovesTarget);
        m_labelAttemptsTarget = m_panel.Find<dfLabel>(LabelAttemptsTarget);
        m_avatars = new List<GameObject>();
        m_points = new List<dfControl>();
        m_panelMovesTarget.Find<dfLabel>(LabelMoves).Text = CommonSpace.instance.translations.Get("TG_MOVES");
    }

    void Update()
    {
        // Repositioning runs only while the two lists hold the same number of entries, so a
        // mismatch never indexes past either list.
        if (m_isAvatarsFollowPanel && m_avatars.Count == m_points.Count)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                PlaceAvatar(m_points[i], m_avatars[i]);
            }
        }
    }

    public void HideAvatars()
    {
        foreach (var avatar in m_avatars)
        {
            Helper.EnableRenderer(avatar, false);
        }
    }

    public void ShowAvatars()
    {
        foreach (var avatar in m_avatars)
        {
            Helper.EnableRenderer(avatar, true);
            Helper.SetGameEffectLayer(avatar);
        }
    }

    public void EffectShowAvatars()
    {
        foreach (var avatar in m_avatars)
        {
            // Copied into a local so the completion callback uses the avatar from this iteration.
            var av = avatar;
            LeanTween.cancel(av);//must come before the scale animation so it does not destroy it.
            // Each avatar grows from zero to the stored scale in 0.1 seconds, then a 0.7 second
            // punch tween plays on top of it.
            av.transform.localScale = Vector3.zero;
            float duration1 = 0.1f;
            float duration2 = 0.7f;
            LeanTween.scale(av, m_avatarInitScale, duration1).setEase(LeanTweenType.linear).setOnComplete((x) =>
            {
                LeanTween.scale(av, m_avatarInitScale, duration2).setEase(LeanTweenType.punch);
            });
        }
    }

    public void EffectHideAvatars()
    {
        foreach (var avatar in m_avatars)
        {
            LeanTween.cancel(avatar);//must come before the scale animation so it does not destroy it.
            LeanTween.scale(avatar, Vector3.zero, 0.2f);
        }
    }

    public void ClearTargets()
    {
        m_points.Clear();
        foreach (var avatar in m_avatars)
        {
            LeanTween.cancel(avatar);
            GameObject.Destroy(avatar);
        }
        m_avatars.Clear();

        m_panel.SuspendLayout();
        // Goes backwards because controls are removed from the collection being indexed; only
        // panels tagged "t" by MakeTargetPanel are removed.
        for (int i = m_panel.Controls.Count - 1; i >= 0; i--)
        {
            dfControl control = m_panel.Controls[i];
            if (control.Tag == "t")
            {
                m_panel.RemoveControl(control);
                GameObject.Destroy(control.gameObject);
            }
        }
        // Layout is suspended during the removals and then resumed, invalidated and reset so the
        // panel is laid out again once.
        m_panel.ResumeLayout();
        m_panel.Invalidate();
        m_panel.ResetLayout();
    }

    GameObject GetMonsterAvatarPrefab(BoardData bd)
    {
        GameObject avatar = null;
        // Only the first monster in the queue picks the avatar; types without a case, or a case
        // whose prefab field is not assigned, fall back to avatarMonsterPrefab.
        MonsterParam mp = bd.parameters.monsterQueue[0];
        switch (mp.type)
        {
            case ArtefactType.Digger:
                avatar = avatarDiggerBwPrefab;
                break;
            case ArtefactType.ColorDigger:
                avatar = avatarDiggerColoredPrefab;
                break;
            case ArtefactType.Turtle:
                avatar = avatarJellyfishBwPrefab;
                break;
            case ArtefactType.ColorFrog:
                avatar = avatarJellyfishColoredPrefab;
                break;
            case ArtefactType.Monster1:
                avatar = avatarMonster1BwPrefab;
                break;
            case ArtefactType.ColorMonster1:
                avatar = avatarMonster1ColoredPrefab;
                break;
            case ArtefactType.Lizard:
                avatar = avatarLizardBwPrefab;
                break;
            case ArtefactType.ColorLizard:
                avatar = avatarLizardColoredPrefab;
                break;
            default:
                break;
        }
        if (avatar == null)
        {
            avatar = avatarMonsterPrefab;
        }
        return avatar;
    }

    void Animate(GameObject prefab, GameObject avatar)
    {
        // Digger avatars get the "left" trigger from AnimatorId, but only when the instance has an
        // Animator.
        if (prefab == avatarDiggerBwPrefab || prefab == avatarDiggerColoredPrefab)
        {
            var animator = avatar.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger(AnimatorId.instance.left);
            }
        }
        else if (prefab == avatarJellyfishBwPrefab || prefab == avatarJellyfishColoredPrefab || prefab == avatarMonster1BwPrefab || prefab == avatarMonster1ColoredPrefab)
        {
        }
    }

    public void ShowTargets(BoardData bd, ScoreValues values, bool isRemainder)
    {
        string sMoves = string.Format("{0}", values.playerTotalMoves);
        m_labelAttemptsTarget.Text = sMoves;

        // Targets start right after the moves panel; MakeTargetPanel advances this x by each
        // panel's width.
        float startX = m_panelMovesTarget.Width;
        switch (bd.kind)
        {
            case GameKind.Terminator:
                {
                    CenterPanelTargets(1);
                    // With isRemainder, shows caught and total, e.g. 10 monsters with 3 still to
                    // catch gives "7/10"; otherwise it shows the number to catch.
                    string sTarget = isRemainder ?
                        ((values.totalMonsters - values.totalMonstersToCatch).ToString() + "/" + values.totalMonsters) :
                        values.totalMonstersToCatch.ToString();
                    bool green = isRemainder && values.totalMonstersToCatch == 0;
                    dfPanel point = MakeTargetPanel(ref startX, sTarget, green);

                    GameObject prefab = GetMonsterAvatarPrefab(bd);
                    GameObject avatar = MakeAvatar(point, prefab, true);
                    Animate(prefab, avatar);
                }
                break;
            case GameKind.Survival:
                {
                    // Counts the common target plus each positive player target so the row is
                    // centred before any panel is added.
                    int cnt = (values.playerCommonTarget > 0) ? 1 : 0;
                    for (int i = 0; i < values.playerTargets.Length; i++)
                    {
                        int target = values.playerTargets[i];
                        if (target > 0)
                            cnt++;
                    }
                    CenterPanelTargets(cnt);
                    // Player targets are laid out from the highest index down, so the last
                    // player's target is leftmost; zero or negative targets get no panel.
                    for (int i = values.playerTargets.Length - 1; i >= 0; i--)
                    {
                        int target = values.playerTargets[i];
                        int score = 0;
                        // Without a score array each score counts as 0, as in the start-of-level
                        // overload.
                        if (values.playerScore != null)
                        {
                            score = values.playerScore[i];
                        }
                        if (target > 0)
                        {
                            string sTarget = isRemainder ? (score.ToString() + "/" + target) : target.ToString();
                            bool green = isRemainder && score == target;
                            dfPanel point = MakeTargetPanel(ref startX, sTarget, green);
                            GameObject avatar = MakeAvatar(point, avatarDwellerPrefab, true);
                            var bm = new BallMaterial(BallMaterial.MaterialsEnum.Dweller);
                            // The dweller is painted for player index i using a temporary material
                            // object that is cleaned up right after.
                            BallView.PaintDweller2(bm, i, avatar);
                            bm.CleanUp();
                        }
                    }
                }
                // The common target comes after the player targets, so it is placed rightmost.
                if (values.playerCommonTarget > 0)
                {
                    string sTarget = isRemainder ? (values.playerCommonScore.ToString() + "/" + values.playerCommonTarget) : values.playerCommonTarget.ToString();
                    bool green = isRemainder && values.playerCommonScore == values.playerCommonTarget;
                    dfPanel point = MakeTargetPanel(ref startX, sTarget, green);
                    GameObject avatar = MakeAvatar(point, avatarDwellerPrefab, true);
                }
                break;
            case GameKind.Plates:
                {
                    CenterPanelTargets(1);
                    // With isRemainder it shows picked and total plates, e.g. "4/6"; otherwise the
                    // plates still to pick, here 2.
                    string sTarget = isRemainder ?
                        (values.pickedPlates.ToString() + "/" + values.totalPlates) :
                        (values.totalPlates - values.pickedPlates).ToString();
                    bool green = isRemainder && values.pickedPlates == values.totalPlates;
                    dfPanel point = MakeTargetPanel(ref startX, sTarget, green);
                    GameObject avatar = MakeAvatar(point, avatarPlatePrefab, false);
                }
                break;
            case GameKind.Figures:
                {
                    CenterPanelTargets(1);
                    string sTarget = isRemainder ?
                        (values.pickedFigures.ToString() + "/" + values.totalFigures) :
                        (values.totalFigures - values.pickedFigures).ToString();
                    bool green = isRemainder && values.pickedFigures == values.totalFigures;
                    dfPanel point = MakeTargetPanel(ref startX, sTarget, green);
                    // Figures get a label panel even when no avatar prefab is assigned.
                    if (avatarFigurePrefab != null)
                    {
                        GameObject avatar = MakeAvatar(point, avatarFigurePrefab, true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Builds start-of-level values from the board parameters and shows them without remainders, so
    /// labels show full target counts and none turn green.
    /// </summary>
    public void ShowTargets(BoardData bd)
    {
        var values = new ScoreValues();
        values.playerTotalMoves = bd.parameters.playerMoves;
        switch (bd.kind)
        {
            case GameKind.Terminator:
                values.totalMonstersToCatch = bd.parameters.monsterQueue.GetTotalMonstersCount();
                break;
            case GameKind.Survival:
                values.playerCommonTarget = bd.parameters.playerCommonTarget;
                values.playerTargets = bd.parameters.playerTargets;
                break;
            case GameKind.Plates:
                values.totalPlates = bd.parameters.plates;
                break;
            case GameKind.Figures:
                values.totalFigures = bd.parameters.figures;
                break;
        }
        ShowTargets(bd, values, false);
    }

    void CenterPanelTargets(int targetCount)
    {
        // Example: moves panel 100 wide, two targets, parent 800 wide: width = 100 + 2 × 120 = 340
        // and x = (800 − 340) / 2 = 230, truncated to a whole number.
        float width = m_panelMovesTarget.Width + targetCount * TARGET_PREFAB_WIDTH;
        Vector3 loc = m_panel.RelativePosition;
        loc.x = (int)((m_panel.Parent.Width - width) * 0.5f);
        m_panel.RelativePosition = loc;
    }

    dfPanel MakeTargetPanel(ref float startX, string text, bool isGreen)
    {
        // The "t" tag marks the panel for removal by ClearTargets.
        dfPanel pTarget = m_panel.AddPrefab(targetPrefab) as dfPanel;
        pTarget.RelativePosition = new Vector2(startX, 0);
        startX += pTarget.Width;
        pTarget.Tag = "t";
        dfLabel label = pTarget.Find<dfLabel>(TargetLabel);
        label.Text = text;
        // A reached target is shown in a darkened green.
        if(isGreen)
            label.Color = Color.green * 0.7f;
        // Returns the child point panel that the avatar is anchored to, not the target panel
        // itself.
        return pTarget.Find<dfPanel>(TargetPoint);
    }

    GameObject MakeAvatar(dfControl point, GameObject prefab, bool isShake)
    {
        GameObject avatar = GameObject.Instantiate(prefab) as GameObject;
        PlaceAvatar(point, avatar);
        Helper.SetGameEffectLayer(avatar);
        if (isShake)
        {
        }
        // Point and avatar are added together so they keep matching indices for Update.
        m_points.Add(point);
        m_avatars.Add(avatar);
        // Overwritten on each call, so the last avatar's scale is the one stored.
        m_avatarInitScale = avatar.transform.localScale;
        return avatar;
    }

    void PlaceAvatar(dfControl point, GameObject avatar)
    {
        // Converts the UI point to viewport coordinates through the UI camera, then back to world
        // space through the main camera at a distance of minus the main camera's z; with the
        // camera at z = −10 the avatar lies 10 units in front of it.
        Vector3 vPos = point.GUIManager.RenderCamera.WorldToViewportPoint(point.transform.position);
        vPos.z = -Camera.main.transform.position.z;
        Vector3 vNewPos = Camera.main.ViewportToWorldPoint(vPos);
        avatar.transform.position = vNewPos;
    }

    /// <summary>
    /// Write-only switch that makes Update keep the avatars over their points each frame.
    /// </summary>
    public bool isAvatarsFollowPanel
    {
        set
        {
            m_isAvatarsFollowPanel = value;
        }
    }
}
