/*
 * Builds a chain of quads along a list of board positions and animates their transparency.
 * CreatePath destroys any previous chain and adds one rotated, scaled quad per position under the
 * board. It picks a start, straight, corner or end material from the directions into and out of
 * each cell, then fades the chain in. EffectHint pulses the first quad forever and runs a
 * coroutine that sweeps a pulse along the rest, while HidePath fades the chain out or destroys it.
 * The tweens run on the quads in m_path, so CancelTwinner, StopRunningCellEffect and CleanUp must
 * run before quads are replaced or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathRenderer : MonoBehaviour
{
    private const float Z = 0f;
    public PathType pathType;
    public Material startMaterial;
    public Material forwardMaterial;
    public Material angleMaterial;
    public Material endMaterial;

    private IList<GameObject> m_path;
    private bool m_isHiding;
    private IEnumerator m_runningCellEffect;

    public void EffectHint()
    {
        if (m_path != null && m_path.Count > 0)
        {
            // Existing tweens are cancelled and every quad is made transparent first, so the hint
            // starts from an invisible path.
            CancelTwinner();
            SetAlpha(0f);
            EffectHintStartCell();
            StopRunningCellEffect();
            m_runningCellEffect = RunningCellEffect();
            StartCoroutine(m_runningCellEffect);
        }
    }

    private void StopRunningCellEffect()
    {
        if (m_runningCellEffect != null)
        {
            StopCoroutine(m_runningCellEffect);
            m_runningCellEffect = null;
        }
    }

    private void EffectHintStartCell()
    {
        LeanTween.alpha(m_path[0], 1f, 0.7f).setEase(LeanTweenType.easeInOutSine).setRepeat(-1).setLoopPingPong();        
    }

    private IEnumerator RunningCellEffect()
    {
        float delay = 0.15f;
        // count is the index of the last quad. Quad 0 is animated separately by
        // EffectHintStartCell.
        int count = m_path.Count - 1;
        float time = Mathf.Max(0.7f, m_path.Count * 0.05f);
        // endDelay pads the pause after the last quad so that one sweep lasts about two tween
        // lengths. With 6 quads, count is 5 and time is 0.7, so endDelay is 1.4 - 4*0.15 = 0.8
        // seconds; it never drops below zero.
        float endDelay = Mathf.Max(time * 2 - Mathf.Max(count - 1, 0) * delay, 0);
        int i = 0;
        while (true)
        {
            // Recomputed on each pass so that a path emptied while the coroutine waits is noticed.
            // A path with zero or one quad ends the loop.
            count = m_path.Count - 1;
            if (count <= 0)
            {
                break;
            }
            // i runs from 1 to count and then wraps, so the sweep repeats without touching quad 0.
            if (i >= count)
            {
                i = 0;
            }
            ++i;
            if (count < i)
            {
                break;
            }
            LeanTween.cancel(m_path[i]);
            SetOneAlpha(0f, m_path[i]);
            LeanTween.alpha(m_path[i], 1f, time).setEase(LeanTweenType.easeInOutSine).setRepeat(2).setLoopPingPong();
            // Each quad except the last is followed by the short delay. The last is followed by
            // endDelay before the sweep restarts.
            yield return new WaitForSeconds(i < count ? delay : endDelay);            
        }
        yield return null;
    }

    private void EffectHintRaw()
    {
        float delay = 0.15f;        
        float time = Mathf.Max(0.4f, m_path.Count * 0.05f);
        for (int i = 1; i < m_path.Count; ++i)
        {
            SetOneAlpha(0f, m_path[i]);
            LeanTween.cancel(m_path[i]);
            LeanTween.alpha(m_path[i], 1f, time).setDelay(delay * (i - 1)).setEase(LeanTweenType.easeInOutSine).setRepeat(2).setLoopPingPong();
        }
        LeanTween.delayedCall(m_path[0], delay * m_path.Count + time * 2, EffectHintRaw);
    }

    public void HidePath(bool isInstantly)
    {
        ShowPath(false, isInstantly);        
    }

    private void ShowPath(bool show, bool isInstantly)
    {
        StopRunningCellEffect();
        if (m_path != null && m_path.Count > 0)
        {
            if (show)
            {
                if (!isInstantly)
                {
                    CancelTwinner();
                    SetAlpha(0f);
                    // This fade-in tween runs on the first quad only but drives SetAlpha for every
                    // quad.
                    LeanTween.value(m_path[0], SetAlpha, 0f, 1f, 0.5f);
                }
            }
            else if (isInstantly)
            {
                CancelTwinner();
                CleanUp();
            }
            else if (!m_isHiding)
            {
                // m_isHiding stops a second fade-out from starting, and CleanUp resets it after
                // destroying the quads.
                m_isHiding = true;
                CancelTwinner();
                // The fade starts from the first quad's current alpha, so hiding in the middle of
                // a fade-in continues from where it was.
                LeanTween.value(m_path[0], SetAlpha, m_path[0].renderer.material.color.a, 0f, 0.5f).setOnComplete(CleanUp).setEase(LeanTweenType.easeOutQuad);
            }
        }
    }

    private void SetOneAlpha(float value, object obj)
    {
        (obj as GameObject).renderer.material.color = new Color(1f, 1f, 1f, value);
    }

    private void SetAlpha(float value)
    {
        Color color = new Color(1f, 1f, 1f, value);
        foreach (GameObject go in m_path)
        {
            go.renderer.material.color = color;
        }
    }

    public void CreatePath(BoardCells boardCells, IList<GamePos> gamePosList, float cellWidth, float cellHight, bool isInstantly)
    {
        if (m_path == null)
        {
            m_path = new List<GameObject>();
        }
        int count = gamePosList.Count;
        // Only paths of two or more positions are drawn. A shorter list fades out whatever path is
        // shown.
        if (count > 1)
        {
            CleanUp();
            Vector3[] pointList = new Vector3[count];
            // The loop index is one-based, so cur is gamePosList[i-1]. prev and next exist only
            // away from the ends, and a missing neighbour leaves its direction as None.
            for (int i = 1; i <= count; ++i)
            {
                GamePos prev = i >= 2 ? gamePosList[i - 2] : null;
                GamePos cur = gamePosList[i - 1];
                GamePos next = i < count ? gamePosList[i] : null;
                pointList[i - 1] = boardCells.GetLocalPosition(cur.row, cur.col);
                Direction dirBefore = Direction.None;
                Direction dirAfter = Direction.None;
                if (i >= 2)
                {
                    dirBefore = FindDirection(prev.row, prev.col, cur.row, cur.col);
                }
                if (i <= count - 1)
                {
                    dirAfter = FindDirection(cur.row, cur.col, next.row, next.col);
                }
                CreatePathElement(boardCells, dirBefore, dirAfter, pointList[i - 1], cellWidth, cellHight);
            }
            ShowPath(true, isInstantly);
        }
        else
        {
            HidePath(false);
        }
    }

    private Direction FindDirection(int row1, int col1, int row2, int col2)
    {
        Direction dir = Direction.None;
        int dCol = col2 - col1;
        int dRow = row2 - row1;
        // Columns are checked before rows, so a diagonal step counts as horizontal and equal
        // positions give None.
        if (dCol > 0)
        {
            dir = Direction.Right;
        }
        else if (dCol < 0)
        {
            dir = Direction.Left;
        }
        else if (dRow > 0)
        {
            dir = Direction.Top;
        }
        else if (dRow < 0)
        {
            dir = Direction.Bottom;
        }
        return dir;
    }

    private float DirectionToRotation(Direction dir)
    {
        float angle = 0f;
        switch (dir)
        {
            case Direction.Bottom:
                angle = 180f;
                break;
            case Direction.Left:
                angle = 90f;
                break;
            case Direction.Right:
                angle = -90f;
                break;
        }
        return angle;
    }

    private bool IsLeftRotation(Direction dir1, Direction dir2)
    {
        return dir1 == Direction.Top && dir2 == Direction.Left ||
            dir1 == Direction.Left && dir2 == Direction.Bottom ||
            dir1 == Direction.Bottom && dir2 == Direction.Right ||
            dir1 == Direction.Right && dir2 == Direction.Top;
    }

    private void CreatePathElement(BoardCells boardCells, Direction dirBefore, Direction dirAfter, Vector3 point, float cellWidth, float cellHight)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // The collider is removed so path quads take no part in physics.
        Destroy(go.collider);
        go.transform.parent = boardCells.transform;
        point.z = Z;
        go.transform.localPosition = point;
        m_path.Add(go);
        Material material = null;
        float angle = 0f;
        if (dirBefore == Direction.None)
        {
            material = startMaterial;
            angle = DirectionToRotation(dirAfter);
        }
        else if (dirAfter == Direction.None)
        {
            material = endMaterial;
            angle = DirectionToRotation(dirBefore);
        }
        else if (dirBefore == dirAfter)
        {
            material = forwardMaterial;
            angle = DirectionToRotation(dirAfter);
        }
        else
        {
            // A corner starts from the incoming direction's angle, and a left turn subtracts 90
            // and wraps. For example, Right then Top gives -90 - 90 = -180, which is lifted to
            // 180.
            material = angleMaterial;
            angle = DirectionToRotation(dirBefore);
            if (IsLeftRotation(dirBefore, dirAfter))
            {
                angle -= 90f;
                if (angle < -90f)
                {
                    angle += 360f;
                }
            }
        }
        go.renderer.material = material;
        go.transform.Rotate(Vector3.forward, angle);
        // At 90 or -90 degrees the quad lies sideways, so width and height are swapped to keep it
        // covering one cell. The angles produced are only 0, 90, -90 and 180.
        if (angle != 0f && angle != 180f)
        {
            float cache = cellWidth;
            cellWidth = cellHight;
            cellHight = cache;
        }
        go.transform.localScale = new Vector3(cellWidth, cellHight, 1f);
    }

    private void CancelTwinner()
    {
        if (m_path != null && m_path.Count > 0)
        {
            foreach (GameObject go in m_path)
            {
                LeanTween.cancel(go);
            }
        }
    }

    public void CleanUp()
    {
        StopRunningCellEffect();
        if (m_path != null && m_path.Count > 0)
        {
            foreach (GameObject go in m_path)
            {
                LeanTween.cancel(go);
                Destroy(go);
            }
            // Clear empties the list but keeps it, so a later CreatePath reuses it; OnDestroy sets
            // it to null afterwards.
            m_path.Clear();
        }
        m_isHiding = false;
    }

    void OnDestroy()
    {
        CleanUp();
        m_path = null;
    }
}
