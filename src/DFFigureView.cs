/*
 * Lays out the cells of an FMatrix as equal-sized sprites inside the child panel "Panel", then
 * squares and centres the outer panel around them, with an optional bobbing effect. Cell controls
 * are cloned from the "Cell" template and kept between calls; extra ones are hidden, not
 * destroyed. DrawFigure and EffectShake may be called before Start: they only set a flag, and
 * Start replays them once the panels are found. SetMatrix redraws and restarts the shake.
 */
using UnityEngine;

public class DFFigureView : MonoBehaviour {
    private const string PanelBase = "Panel";
    private const string Cell = "Cell";

    private dfPanel m_panel;
    private dfPanel m_panelBase;
    private dfControl[] m_sprites;

    private FMatrix m_fmatrix;
    private bool m_isInitialized;
    private bool m_isDrawFigure;
    private float m_cellSize;

    private bool m_isEffectShake;
    private Vector2 m_startCenterPos;

    private void Start() {
        InitComponents();

        m_isInitialized = true;

        if (m_isDrawFigure) {
            DrawFigure();
        }

        if (m_isEffectShake) {
            EffectShake();
        }
    }

    private void InitComponents() {
        if (m_panel == null) {

            m_panel = GetComponent<dfPanel>();
            m_panelBase = m_panel.Find<dfPanel>(PanelBase);

            // Centre of the panel in parent coordinates, kept so the shake can recompute the
            // top-left corner after DrawFigure resizes the panel.
            m_startCenterPos = m_panel.RelativePosition;
            m_startCenterPos.x += m_panel.Width * 0.5f;
            m_startCenterPos.y += m_panel.Height * 0.5f;
        }
    }

    public void SetCellSize(float sz) {
        m_cellSize = sz;
    }

    public void SetMatrix(FMatrix matrix) {

        m_fmatrix = matrix;

        // m_panel sits on this GameObject, so this stops a running shake before it is restarted.
        LeanTween.cancel(this.gameObject);
        DrawFigure();

        if (m_isEffectShake) {
            EffectShake();
        }
    }

    private void DrawFigure() {

        if (m_fmatrix == null) {
            return;
        }

        if (!m_isInitialized) {
            m_isDrawFigure = true;
            return;
        }

        m_isDrawFigure = false;

        InitSprites();

        Vector2 spriteSize = m_sprites[0].Size;

        // A positive SetCellSize value overrides the template's size; zero keeps it.
        if (m_cellSize > 0) {
            spriteSize = new Vector2(m_cellSize, m_cellSize);
        }

        float spritew = spriteSize.x;
        float spriteh = spriteSize.y;
        int row = 0;
        int col = 0;

        for (int i = 0; i < m_fmatrix.count; ++i) {

            row = 0;
            col = 0;

            m_fmatrix.GetPos(i, out row, out col);

            // Cells sit on a grid; with 20-unit cells, row 2 column 1 lands at (20, 40).
            m_sprites[i].RelativePosition = new Vector2(spritew * col, spriteh * row);
            m_sprites[i].Size = spriteSize;
        }

        // Unused sprites, already hidden by InitSprites, are stacked on the first one.
        for (int i = m_fmatrix.count; i < m_sprites.Length; ++i) {

            m_sprites[i].RelativePosition = m_sprites[0].RelativePosition;
            m_sprites[i].Size = spriteSize;
        }

        m_panelBase.PerformLayout();
        m_panelBase.FitToContents();

        float scale = 1;
        // The outer panel becomes a square of the larger side, so 60 by 40 contents give 60 by 60,
        // before the content is centred.
        float size = Mathf.Max(m_panelBase.Width, m_panelBase.Height) * scale;
        m_panel.Size = new Vector2(size, size);

        m_panel.CenterChildControls();
    }

    private void InitSprites() {

        if (m_sprites == null || m_sprites.Length < m_fmatrix.count) {

            m_panelBase.SuspendLayout();

            dfControl Cell1 = m_panelBase.Find<dfControl>(Cell);
            // Adds only the shortfall; on the first call the array is empty, so count copies join
            // whatever controls the panel already holds, template included.
            int count = m_fmatrix.count - (m_sprites == null ? 0 : m_sprites.Length);
            for (int i = 0; i < count; ++i) {
                m_panelBase.AddPrefab(Cell1.gameObject);
            }

            m_sprites = m_panelBase.Controls.ToArray();

            m_panelBase.ResumeLayout();
        }

        for (int i = 0; i < m_sprites.Length; ++i) {
            m_sprites[i].IsVisible = i < m_fmatrix.count;
        }
    }

    public void EffectShake() {

        if (!m_isInitialized) {
            m_isEffectShake = true;
            return;
        }

        // Bobs between the top-left corner for the current size and a point shifted by a tenth of
        // the height on y, 0.7 seconds each way.
        Vector2 left = m_startCenterPos;
        left.x -= m_panel.Width * 0.5f;
        left.y -= m_panel.Height * 0.5f;

        Vector2 right = left;
        right.y -= m_panel.Height * 0.1f;

        LeanTween.value(m_panel.gameObject, AnimateArrow, left, right, 0.7f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
    }

    private void AnimateArrow(Vector3 value) {

        m_panel.RelativePosition = value;
    }
}
