/*
 * Drives how one board piece looks and moves in a Unity match game. Each frame, Update picks
 * effects from timer fields and the linked BallModel's flags: grow-in, selection pulse,
 * transparency pulse, waypoint movement, the exits for delete, collect and in-figure, and scale
 * easing. Now and then it swaps the piece's static child for a pooled animated child, under a
 * board-wide cap kept in a static counter. Start runs InitOnStart, which caches the base transform
 * and shader and then starts the collect-appear or the fly-in. A finished move sets the game
 * controller's state to MOVED or TUTOR_MOVED, and every exit ends in DestroyThis, which returns
 * pooled children and destroys the GameObject.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class BallView : MonoBehaviour {
    /// <summary>
    /// Subtracted from z for the fly-in path and for spawned teleport and swap effects. It is added
    /// back by Translate when the fly-in ends, so the piece returns to its board depth.
    /// </summary>
    public const float START_OFFSET_Z = 3;
    /// <summary>
    /// Multiplies the selection phase inside Mathf.Sin in EffectSelected. At 5 the scale pulse
    /// repeats every 2π/5, about 1.26 s, of unpaused time.
    /// </summary>
    public const float PULSE_SPEED = 5f;

    /// <summary>
    /// Reused as several durations: the pause between select clips, the grow-in and teleport-shrink
    /// tweens, and the moveLocalX target in EffectInFigure. It is also a lerp factor in MakePath
    /// for collected pieces and part of the starting selection phase.
    /// </summary>
    public const float SELECTED_CYCLE_PAUSE = 0.3f;

    /// <summary>
    /// The next idle clip is tried at a random time 2 to 40 seconds after the last attempt.
    /// </summary>
    public const float MIN_ANIMATION_WAIT_SEC = 2f;
    public const float MAX_ANIMATION_WAIT_SEC = 40f;
    /// <summary>
    /// Cap on pieces showing an animated child at once, shared through s_animationCount. On
    /// small-memory devices the cap is 0, so PlayAnimation never starts an idle clip;
    /// PlaySelectAnimation does not check the cap.
    /// </summary>
    public const int MAX_ANIMATIONS_ON_BOARD = 5;
    public const int MAX_ANIMATIONS_ON_BOARD_SMALL_SIZE = 0;

    /// <summary>
    /// Time.time at which Update next tries an idle clip. DestroyThis sets it to float.MaxValue so
    /// that no further attempt is made.
    /// </summary>
    protected float m_nextAnimationTime;

    public ParticleSystem hammerParticleSystemPrefab;
    public ParticleSystem bombParticleSystemPrefab;
    public ParticleSystem fireParticleSystemPrefab;

    /// <summary>
    /// Teleport, swap and one-unit-deleted copies are parented to this piece's parent and destroyed
    /// after 3 s, so they outlive the piece itself.
    /// </summary>
    public GameObject teleportPrefab;
    public GameObject swapPrefab;
    public GameObject oneUnitDeletedPrefab;
    public GameObject effectAppearPrefab;
    /// <summary>
    /// Created on first use by GetEffectFly and parented to this piece. Its legacy particleEmitter
    /// is switched on and off rather than the object being recreated.
    /// </summary>
    protected GameObject m_effectFly;

    public ParticleSystem tailParticleSystemPrefab;
    /// <summary>
    /// Tail particle system created on first use by GetParticleSystem and reused for every normal
    /// move.
    /// </summary>
    protected ParticleSystem m_tailParticleSystem;

    /// <summary>
    /// Update runs EffectAppear only while m_startTime is in [0, appearTime). InitOnStart sets it
    /// to 0 and EffectAppear sets it to -1, so the grow-in starts once.
    /// </summary>
    public float appearTime = 0.5f;

    protected BallModel m_model;

    /// <summary>
    /// The four timers use a negative value to mean inactive. m_selectTime is the phase fed to the
    /// pulse sine, m_invisibleTime counts seconds of the alpha pulse, and m_deleteTime counts
    /// seconds since the shrink began.
    /// </summary>
    protected float m_startTime;
    protected float m_selectTime;
    protected float m_invisibleTime;
    protected float m_deleteTime;

    /// <summary>
    /// Base transform values captured in InitOnStart. Selection, Moved and the scale effects
    /// restore the piece to these values.
    /// </summary>
    protected Vector3 m_localScale;
    protected float m_localZ;
    protected Quaternion m_localRotation;
    protected Shader m_baseShader;

    protected GameController m_gameController;
    protected BoardBalls m_boardBalls;

    /// <summary>
    /// Points still to visit after the current target m_waypoint. While this is non-null, Update
    /// calls EffectMove instead of any delete or scale effect.
    /// </summary>
    protected IList<Vector3> m_waypoints;
    protected Vector3 m_waypoint;

    /// <summary>
    /// World units per second for EffectMove. deleteTime is the shrink duration; EffectDelete,
    /// EffectCollected and EffectInFigure overwrite it.
    /// </summary>
    protected float speed = 20f;
    protected float deleteTime = 0.5f;
    public float changePositionTime = 1f;

    protected bool m_mouseHover;
    /// <summary>
    /// Tool that removed the piece. TryEmitParticles reads these flags to pick the removal effect.
    /// </summary>
    protected bool m_hammer;
    protected bool m_bomb;
    protected bool m_lightning;
    protected bool m_shot;

    /// <summary>
    /// True during the fly-in. EmitParticles then uses the tail system instead of the fly emitter,
    /// and the end of EffectMove undoes the z offset and the effect layer instead of calling Moved.
    /// </summary>
    protected bool m_isAppear;
    protected bool m_effectAppearMove = true;
    protected bool m_effectAppearOnCollect;
    /// <summary>
    /// When set before InitOnStart, SaveBaseLocalScale keeps the existing m_localScale as the
    /// target, and Update eases toward it through EffectUpdateScale.
    /// </summary>
    protected bool m_updateScale;
    protected bool m_isDeleted;

    protected float m_rotationSpeed;
    protected bool m_rotationAccelerated;

    /// <summary>
    /// m_viewObject is the pooled animated child and m_viewObjectStatic the static one. The code
    /// keeps only one of them active when both exist.
    /// </summary>
    protected GameObject m_viewObject;
    protected GameObject m_viewObjectStatic;
    protected bool m_isDwellerView;
    protected bool m_isWarriorView;
    IList<string> m_animationNames;
    /// <summary>
    /// Shared by every BallView: the number of pieces currently holding a counted animated child.
    /// </summary>
    static int s_animationCount = 0;

    private string m_selectAnimationName;
    private float m_selectAnimationFactor;
    private bool m_isCycle;
    private float m_selectedCycleTime;

    /// <summary>
    /// Created on first use by RecolorDweller or RecolorWarrior, and released in CleanUp.
    /// </summary>
    protected BallMaterial m_dwellerMaterial;
    protected BallMaterial m_warriorMaterial;

    /// <summary>
    /// Stays false until Unity calls Start, so an earlier InitOnStart call does nothing.
    /// </summary>
    protected bool m_isStarted;

    /// <summary>
    /// Both flags must be set before Start, because InitOnStart reads them to choose between the
    /// collect-appear and the fly-in.
    /// </summary>
    public bool effectAppearMove { get { return m_effectAppearMove; } set { m_effectAppearMove = value; } }
    public bool effectAppearOnCollect { get { return m_effectAppearOnCollect; } set { m_effectAppearOnCollect = value; } }

    protected virtual void Start() {
        m_isStarted = true;
        InitOnStart();
    }

    /// <summary>
    /// Public so that a caller can run it again after Start. It resets every timer, so any
    /// selection or delete effect in progress is dropped.
    /// </summary>
    public void InitOnStart() {
        if ( !m_isStarted ) {
            return;
        }

        m_gameController = CommonSpace.instance.gameController;
        m_boardBalls = CommonSpace.instance.gameController.boardBalls;

        m_startTime = 0f;
        m_selectTime = -1f;
        m_deleteTime = -1f;
        m_invisibleTime = -1f;
        m_selectAnimationFactor = -1f;
        m_isCycle = false;

        // SaveBaseLocalScale also shrinks the transform to 10%, and the grow-in or the scale
        // easing brings it back.
        SaveBaseLocalScale();
        SaveBaseLocalZ();
        SaveBaseLocalRotation();
        SaveBaseShader();

        // When both children exist, the static one shows and the animated one is hidden until a
        // clip plays.
        if ( m_viewObjectStatic != null && m_viewObject != null ) {
            m_viewObject.SetActive(false);
        }

        // Both kinds use the same clip names. If neither view flag is set, m_animationNames and
        // m_selectAnimationName keep their previous values.
        if ( m_isDwellerView ) {
            m_animationNames = new[] { "idle_a", "idle_b" };
            m_selectAnimationName = "tap";
        } else if ( m_isWarriorView ) {
            m_animationNames = new[] { "idle_a", "idle_b" };
            m_selectAnimationName = "tap";
        }

        // The collect-appear path turns off the fly-in, grows in place and tells the cell at once.
        // The fly-in tells the cell later, when EffectMove reaches the last point.
        if ( m_effectAppearOnCollect ) {
            m_effectAppearMove = false;
            EffectAppearOnCollect();
            OnModelPositionChanged( m_model.row, m_model.col );
        } else if ( m_effectAppearMove ) {
            StartEffectAppearMove();
        }

        SetNextAnimationTime();
    }

    /// <summary>
    /// Runs only when no animated child is present and the board cap is not reached. It hides the
    /// static child, shows a pooled animated one and plays a random idle clip, or the default clip
    /// if the list is empty. StopAnimation later returns the child once the clip has ended.
    /// </summary>
    void PlayAnimation() {
        if (m_viewObject == null && s_animationCount < maxAnimationsOnBoard) {
            AddViewObjectAnim();

            m_viewObjectStatic.SetActive(false);
            m_viewObject.SetActive(true);

            if (m_animationNames.Count > 0) {
                // The integer Random.Range excludes its upper bound, so with two names the index
                // is 0 or 1.
                string animationName = m_animationNames[UnityEngine.Random.Range(0, m_animationNames.Count)];
                m_viewObject.animation.Play(animationName);
            } else {
                m_viewObject.animation.Play();
            }

            // Every increment here must be matched by a decrement in StopAnimation,
            // ForceStopAnimation or DestroyThis, otherwise the shared cap fills up and idle
            // animations stop for the whole board.
            ++s_animationCount;
        }
    }

    /// <summary>
    /// Same swap as PlayAnimation but ignores the board cap. It plays the tap clip if one is named,
    /// and counts the slot either way.
    /// </summary>
    void PlaySelectAnimation() {
        if (m_viewObject == null) {
            AddViewObjectAnim();

            m_viewObjectStatic.SetActive(false);
            m_viewObject.SetActive(true);

            if (m_selectAnimationName != null && m_selectAnimationName.Length > 0) {
                m_viewObject.animation.Play(m_selectAnimationName);
            }

            ++s_animationCount;
        }
    }

    int maxAnimationsOnBoard {
        get { return CommonSpace.instance.isSmallMemory ? MAX_ANIMATIONS_ON_BOARD_SMALL_SIZE : MAX_ANIMATIONS_ON_BOARD; }
    }

    /// <summary>
    /// Takes the animated child from the pool that matches the view kind and centres it at unit
    /// scale under this piece. It recolours through SetColor and copies the current m_layer, so a
    /// piece in the middle of its fly-in stays on layer 16.
    /// </summary>
    void AddViewObjectAnim() {
        GameObject obj = CommonSpace.instance.factories.Get((m_isWarriorView) ? FactoryType.BALL_WARRIOR_ANIM : FactoryType.BALL_DWELLER_ANIM);
        obj.transform.parent = transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        SetViewObject(obj);
        SetColor();
        Helper.SetLayer(obj, m_layer);
    }

    /// <summary>
    /// If the piece is on a non-default layer, the child is moved back to the default layer before
    /// it returns to the pool. It is activated for that change and then given back its active flag.
    /// </summary>
    void RemoveViewObjectAnim() {
        if (m_layer != 0) {
            bool wasActive = m_viewObject.activeSelf;
            m_viewObject.SetActive(true);
            Helper.SetDefaultLayer(m_viewObject);
            m_viewObject.SetActive(wasActive);
        }
        m_viewObject.transform.parent = null;
        CommonSpace.instance.factories.Return((m_isDwellerView) ? FactoryType.BALL_DWELLER_ANIM : FactoryType.BALL_WARRIOR_ANIM, m_viewObject);
        m_viewObject = null;
    }

    /// <summary>
    /// Called by Update on every frame in which no idle clip is due. It hands the child back only
    /// once its clip has stopped playing, then shows the static child again and frees the slot.
    /// </summary>
    void StopAnimation() {
        if (m_viewObject != null
           && m_viewObject.activeSelf
           && m_viewObjectStatic != null
           && m_viewObject.animation != null
           && !m_viewObject.animation.isPlaying) {
            RemoveViewObjectAnim();
            m_viewObjectStatic.SetActive(true);
            --s_animationCount;
        }
    }

    /// <summary>
    /// Acts only while a clip is still playing: it stops the clip, returns the child to its pool
    /// and frees the slot. Selection pauses and CleanUp use it.
    /// </summary>
    void ForceStopAnimation() {
        if (m_viewObject != null
           && m_viewObject.activeSelf
           && m_viewObjectStatic != null
           && m_viewObject.animation != null
           && m_viewObject.animation.isPlaying) {

            m_viewObject.animation.Stop();
            m_viewObject.transform.parent = null;
            CommonSpace.instance.factories.Return((m_isDwellerView) ? FactoryType.BALL_DWELLER_ANIM : FactoryType.BALL_WARRIOR_ANIM, m_viewObject);
            m_viewObject = null;

            m_viewObjectStatic.SetActive(true);
            --s_animationCount;
        }
    }

    void SetNextAnimationTime() {
        // Example: at Time.time 10 the next attempt falls somewhere between 12 and 50.
        m_nextAnimationTime = UnityEngine.Random.Range(MIN_ANIMATION_WAIT_SEC, MAX_ANIMATION_WAIT_SEC) + Time.time;
    }

    public void SetViewObject(GameObject obj) {
        m_viewObject = obj;
    }

    public void SetStaticViewObject(GameObject obj) {
        m_viewObjectStatic = obj;
    }

    /// <summary>
    /// The two view flags are kept opposite. They choose the pool types in the animated-child and
    /// removal code and the paint method in SetColor.
    /// </summary>
    public void SetWarrior(bool isWarrior) {
        m_isWarriorView = isWarrior;
        m_isDwellerView = !isWarrior;
    }

    /// <summary>
    /// Example: a scale of (1,1,1) is saved, and the transform becomes (0.1,0.1,0.1). When
    /// m_updateScale is set, the target already in m_localScale is kept instead.
    /// </summary>
    protected void SaveBaseLocalScale() {
        if ( !m_updateScale ) {
            m_localScale = transform.localScale;
        }

        transform.localScale *= 0.1f;
    }

    protected void SaveBaseLocalZ() {
        m_localZ = transform.localPosition.z;
    }

    protected void SaveBaseLocalRotation() {
        m_localRotation = transform.localRotation;
    }

    /// <summary>
    /// Uses the animated child's renderer if there is one, otherwise the first Renderer under this
    /// piece. If neither is found, m_baseShader is left unchanged.
    /// </summary>
    protected virtual void SaveBaseShader() {
        if ( m_viewObject != null && m_viewObject.renderer != null ) {
            m_baseShader = m_viewObject.renderer.material.shader;
        } else {
            var renderer = transform.GetComponentInChildren<Renderer>();
            if ( renderer != null ) {
                m_baseShader = renderer.material.shader;
            }
        }
    }

    /// <summary>
    /// Builds a two-point path from GetStartPos to the current position, both at the current z
    /// minus START_OFFSET_Z. Example: at (2,3,0) the path ends at (2,3,-3). The piece jumps to the
    /// start and switches to the effect layer, then Move steps it along with isEffect set.
    /// </summary>
    protected void StartEffectAppearMove() {
        IList<Vector3> waypoints = new List<Vector3>();
        var end = transform.position;
        end.z -= START_OFFSET_Z;
        var start = GetStartPos();
        start.z = end.z;
        waypoints.Add(start);
        waypoints.Add(end);

        transform.position = waypoints[0];
        m_isAppear = true;
        SetGameEffectLayer();
        Move(waypoints, true);
    }

    /// <summary>
    /// The layer currently applied to the children, 16 or 0. The animated-child add and remove code
    /// reads it so that swapped children match.
    /// </summary>
    int m_layer;
    public void SetGameEffectLayer() {
        m_layer = 16;
        SetLayer(true, m_viewObjectStatic);
        SetLayer(true, m_viewObject);
    }

    public void SetDefaultLayer() {
        m_layer = 0;
        SetLayer(false, m_viewObjectStatic);
        SetLayer(false, m_viewObject);
    }

    /// <summary>
    /// A null object is skipped. The object is activated around Helper.SetLayer, and its own active
    /// flag is restored afterwards.
    /// </summary>
    protected virtual void SetLayer(bool isEffect, GameObject obj) {
        if ( obj == null ) {
            return;
        }
        bool wasActive = obj.activeSelf;
        obj.SetActive(true);
        Helper.SetLayer(obj, isEffect ? 16 : 0);
        obj.SetActive(wasActive);
    }

    /// <summary>
    /// Pieces whose model is like a ball drop from x 0 at 1.4 times the camera's orthographic size.
    /// Other pieces start 1 unit above the first score point, converted from viewport to world
    /// space.
    /// </summary>
    protected Vector3 GetStartPos() {
        Vector3 start = Vector3.zero;
        if ( m_model != null && m_model.isLikeBall ) {
            start.x = 0;
            start.y = Camera.main.orthographicSize * 1.4f;
        } else {
            start = Camera.main.ViewportToWorldPoint(CommonSpace.instance.gameController.gameEvents.scoreViewportPoints[0]);
            start.y += 1f;
        }
        return start;
    }

    /// <summary>
    /// Order matters. Rotation, grow-in, selection and transparency run each frame; then exactly
    /// one of movement, delete handling or scale easing runs, with movement first so a deleted
    /// piece finishes its path. Idle clip scheduling runs last.
    /// </summary>
    protected virtual void Update() {
        RotateView();

        if ( m_startTime >= 0f && m_startTime < appearTime ) {
            EffectAppear();
        }

        if ( m_selectTime >= 0f ) {
            EffectSelected();
        }

        // && binds tighter than ||, so this runs when the timer is active or the model is
        // invisible.
        if ( m_invisibleTime >= 0f || m_model != null && m_model.invisible ) {
            EffectInvisible();
        }

        if ( m_waypoints != null ) {
            EffectMove();
        } else if ( m_isDeleted || ( m_model != null && m_model.deleted ) ) {
            EffectBeforeDelete();
            if ( m_model != null && m_model.collected ) {
                EffectCollected();
            } else if ( m_model != null && m_model.inFigure ) {
                EffectInFigure();
            } else {
                EffectDelete();
            }
        } else if ( m_updateScale ) {
            EffectUpdateScale();
        }

        // The next attempt is rescheduled even when the cap blocked the clip, so blocked pieces
        // retry later instead of every frame.
        if ( Time.time >= m_nextAnimationTime ) {
            PlayAnimation();
            SetNextAnimationTime();
        } else {
            StopAnimation();
        }
    }

    protected virtual void EffectBeforeDelete() {
    }

    protected virtual void RotateView() {
    }

    /// <summary>
    /// Every exit path ends here. Because the child fields are cleared before Destroy, OnDestroy
    /// finds them null and does not destroy objects that already went back to the pools.
    /// </summary>
    protected virtual void DestroyThis() {
        m_nextAnimationTime = float.MaxValue;
        if ( m_viewObject != null ) {
            m_viewObject.transform.parent = null;
            --s_animationCount;
        }
        if ( m_viewObjectStatic != null ) {
            m_viewObjectStatic.transform.parent = null;
        }

        if ( m_isDwellerView ) {
            CommonSpace.instance.factories.Return(FactoryType.BALL_DWELLER_ANIM, m_viewObject);
            CommonSpace.instance.factories.Return(FactoryType.BALL_DWELLER_STATIC, m_viewObjectStatic);
        } else if ( m_isWarriorView ) {
            CommonSpace.instance.factories.Return(FactoryType.BALL_WARRIOR_ANIM, m_viewObject);
            CommonSpace.instance.factories.Return(FactoryType.BALL_WARRIOR_STATIC, m_viewObjectStatic);
        }

        m_viewObject = null;
        m_viewObjectStatic = null;

        Destroy(gameObject);
    }

    /// <summary>
    /// Stops any running clip first so its slot is freed. The cell is told the ball left only while
    /// the board still has cells. Tweens are cancelled so that no callback runs on a destroyed
    /// object, and the model and view are unlinked in both directions.
    /// </summary>
    protected virtual void CleanUp() {
        ForceStopAnimation();

        if ( m_model != null && m_boardBalls.boardCells.IsCellsExist() ) {
            OnBallExit();
        }

        transform.parent = null;

        LeanTween.cancel(gameObject);

        m_boardBalls = null;
        m_baseShader = null;

        if ( m_model != null ) {
            m_model.view = null;
            m_model = null;
        }
        m_boardBalls = null;
        m_gameController = null;

        if ( m_dwellerMaterial != null ) {
            m_dwellerMaterial.CleanUp();
            m_dwellerMaterial = null;
        }
        if ( m_warriorMaterial != null ) {
            m_warriorMaterial.CleanUp();
            m_warriorMaterial = null;
        }
    }

    /// <summary>
    /// Runs CleanUp, then destroys any child still referenced, meaning one that was never handed
    /// back to a pool.
    /// </summary>
    protected virtual void OnDestroy() {
        CleanUp();
        if ( m_viewObject != null ) {
            Destroy(m_viewObject);
            m_viewObject = null;
        }
        if ( m_viewObjectStatic != null ) {
            Destroy(m_viewObjectStatic);
            m_viewObjectStatic = null;
        }
    }

    /// <summary>
    /// Setting hammer, bomb or lightning to true clears the other two, so at most one of them is
    /// set; setting one to false leaves the others alone. shot is independent.
    /// </summary>
    public bool hammer {
        set {
            m_hammer = value;
            if ( value ) {
                m_bomb = false;
                m_lightning = false;
            }
        }
    }

    public bool bomb {
        set {
            m_bomb = value;
            if ( value ) {
                m_hammer = false;
                m_lightning = false;
            }
        }
    }

    public bool lightning {
        set {
            m_lightning = value;
            if ( value ) {
                m_bomb = false;
                m_hammer = false;
            }
        }
    }

    public bool shot {
        set {
            m_shot = value;
        }
    }

    /// <summary>
    /// Remembers whether the piece was already selected before TrySelect. The pulse starts only
    /// when the piece goes from unselected to selected; clicks on deleted pieces do nothing.
    /// </summary>
    public void Click() {
        bool was = m_model.selected;    // one-touch move
        if ( !m_model.deleted ) {
            m_boardBalls.TrySelect( this );
            if ( !was ) {    // one-touch move
                AnimateSelection();
            }
        }
    }

    /// <summary>
    /// The phase 0.3π gives sin(0.3π×5) = sin(1.5π) = -1, so the scale factor starts at 1 + (-0.25)
    /// + 0.25 = 1 with no jump. The -2 factor is below any sine. Setting the cycle time 0.001 s
    /// back makes the first pulse frame pass the time check and start the tap clip. The piece is
    /// moved 2 units below its base z while selected.
    /// </summary>
    private void AnimateSelection() {
        if ( m_model.selected ) {
            m_selectTime = SELECTED_CYCLE_PAUSE * Mathf.PI;
            m_selectAnimationFactor = -2f;
            m_isCycle = true;
            var position = transform.localPosition;
            position.z = m_localZ - 2f;
            transform.localPosition = position;
            m_selectedCycleTime = Time.time - 0.001f;
        }
    }

    public BallModel model { get { return m_model; } }

    /// <summary>
    /// Ignores null and refuses a different model once one is bound. Passing the same model again
    /// only recolours it, which is how ModelChanged works. A negative colorType skips colouring.
    /// </summary>
    public virtual void SetModel( BallModel model ) {
        if ( model == null || ( m_model != null && m_model != model ) ) {
            return;
        }

        m_model = model;
        m_model.view = this;
        if ( m_model.colorType >= 0 ) {
            SetColor();
        }
    }

    /// <summary>
    /// Tells the cell at the new row and column that the ball arrived. Any exception from the
    /// lookup or the call is logged and not rethrown.
    /// </summary>
    public virtual void OnModelPositionChanged( int newRow, int newCol ) {
        try {
            m_boardBalls.boardCells.GetCell( newRow, newCol ).OnBallAppear();
        }
        catch ( Exception e ) {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Clears the cell only if the board still holds this model at the model's row and column, so
    /// the cell is left alone once another piece occupies it.
    /// </summary>
    public virtual void OnBallExit()
    {
        try
        {
            if ( m_boardBalls.GetBallModel( m_model.row, m_model.col ) == m_model ) {
                m_boardBalls.boardCells.GetCell( m_model.row, m_model.col ).OnBallDisappear();
            }
        }
        catch ( Exception e )
        {
            Debug.Log( e );
        }
    }

    /// <summary>
    /// Tweens to the centre of the model's cell while keeping the current z. The trail lasts 80% of
    /// the tween time, and the non-effect particle branch is used.
    /// </summary>
    public virtual void ChangePosition()
    {
        var to = m_boardBalls.boardCells.GetPosition( m_model.row, m_model.col );
        to.z = transform.position.z;

        var trail = GetComponent<TrailRenderer>();
        if ( trail != null ) {
            trail.time = changePositionTime * 0.8f;
        }

        LeanTween.move( gameObject, to, changePositionTime );

        EmitParticles(false);
    }

    protected virtual void SetColor() {
        if ( m_isDwellerView ) {
            RecolorDweller();
        } else if ( m_isWarriorView ) {
            RecolorWarrior();
        }
    }

    /// <summary>
    /// Reads m_model.colorType, so a model must be bound. The material helper is cached, and
    /// whichever children exist are painted.
    /// </summary>
    void RecolorDweller() {
        if ( m_dwellerMaterial == null ) {
            m_dwellerMaterial = new BallMaterial( BallMaterial.MaterialsEnum.Dweller );
        }

        if ( m_viewObjectStatic != null ) {
            PaintDweller2( m_dwellerMaterial, m_model.colorType, m_viewObjectStatic );
        }
        if ( m_viewObject != null ) {
            PaintDweller2( m_dwellerMaterial, m_model.colorType, m_viewObject );
        }
    }

    void RecolorWarrior() {
        if ( m_warriorMaterial == null ) {
            m_warriorMaterial = new BallMaterial( BallMaterial.MaterialsEnum.Warrior );
        }

        if ( m_viewObjectStatic != null ) {
            PaintWarrior2( m_warriorMaterial, m_model.colorType, m_viewObjectStatic );
        }
        if ( m_viewObject != null ) {
            PaintWarrior2( m_warriorMaterial, m_model.colorType, m_viewObject );
        }
    }

    protected void SetColorSimple() {
        Color ballColor = BallColors.ColorByType(m_model.colorType);
        m_viewObject.renderer.material.color = ballColor;
    }

    protected virtual void SetColor2() {
    }

    public void ModelChanged() {
        SetModel(m_model);
    }

    /// <summary>
    /// In drag mode the piece jumps to its last point at once, and only a particle trail travels
    /// the path at twice the speed. Example: a path of 8 at speed 20 gives psSpeed 40, Moved after
    /// 0.2 s, and a trail lifetime of max(0.2, 0.3) = 0.3. Otherwise the caller's list is consumed
    /// point by point by EffectMove. Non-effect moves tell the old cell the ball left.
    /// </summary>
    public void Move( IList<Vector3> waypoints, bool isEffect ) {
        if ( m_model == null ) return;

        m_model.selected = false;    // one-touch move

        if ( m_boardBalls.HasDraggedBall() ) {
            m_waypoint = waypoints[waypoints.Count - 1];
            m_waypoints = null;
            transform.position = m_waypoint;

            var dist = PathLength( waypoints );
            var psSpeed =  speed * 2f;
            var time = Mathf.Max( 0.2f, dist / psSpeed * 1.5f );
            EffectShowPath( waypoints, psSpeed, time );
            LeanTween.delayedCall(dist/psSpeed, Moved);
        } else {
            m_waypoints = waypoints;
            m_waypoint = m_waypoints[0];
            m_waypoints.RemoveAt( 0 );
            UpdateTrail();

            EmitParticles( isEffect );
        }

        if ( m_model != null && !isEffect ) {
            OnBallExit();
        }
    }

    /// <summary>
    /// Spawns a separate tail system at the first point under this piece's parent and tints it with
    /// the ball colour. MoveObject carries it along the path.
    /// </summary>
    void EffectShowPath( IList<Vector3> waypoints, float psSpeed, float time ) {
        if ( tailParticleSystemPrefab == null || waypoints == null || waypoints.Count == 0 ) {
            return;
        }

        var ps = Instantiate( tailParticleSystemPrefab ) as ParticleSystem;
        ps.transform.parent = transform.parent;
        ps.transform.position = waypoints[0];
        ps.transform.localScale = Vector3.one;

        ps.startLifetime = time;
        ps.startDelay = 0.0001f;
        ps.startColor = m_model != null && m_model.colorType >= 0 ? BallColors.ColorByType( m_model.colorType ) : Color.white;
        ps.Play();

        MoveObject( obj: ps.gameObject, waypoints: waypoints, fromIndex: 0, speed: psSpeed );

    }

    /// <summary>
    /// Chains one LeanTween per leg through completion callbacks, with each leg lasting its length
    /// divided by speed. Example: a leg of 4 at speed 40 takes 0.1 s. The object is destroyed 0.2 s
    /// after the last point.
    /// </summary>
    void MoveObject( GameObject obj, IList<Vector3> waypoints, int fromIndex, float speed ) {
        var toIndex = fromIndex + 1;
        if ( toIndex < waypoints.Count && obj != null ) {
            var dist = Vector3.Distance( waypoints[fromIndex], waypoints[toIndex] );
            var dt = dist / speed;
            LeanTween.move( obj, waypoints[toIndex], dt ).setOnComplete( ( x ) => {
                MoveObject( obj, waypoints, toIndex, speed );
            } );
        } else if ( obj != null ) {
            Destroy( obj, 0.2f );
        }
    }

    /// <summary>
    /// Shows the swap effect at the first point, then starts an ordinary non-effect Move after 0.5
    /// s.
    /// </summary>
    public void Swap( IList<Vector3> waypoints ) {
        if ( m_model == null ) return;

        m_model.selected = false;    // one-touch move

        EffectSwap( waypoints[0] );

        LeanTween.delayedCall( 0.5f, () => {
            Move( waypoints, false );
        } );
    }

    void EffectSwap( Vector3 pos ) {
        if ( swapPrefab != null ) {
            pos.z -= START_OFFSET_Z;

            var g = Instantiate( swapPrefab, pos, swapPrefab.transform.rotation ) as GameObject;
            g.transform.parent = transform.parent;
            Destroy( g, 3 );
        }
    }

    /// <summary>
    /// Needs at least two waypoints. It frees the cell, sets the scale to one and shrinks to zero
    /// over 0.3 s. At 0.5 s it jumps to the second point and grows to Vector3.one over 1 s, and
    /// Moved runs on completion.
    /// </summary>
    public void Teleport( IList<Vector3> waypoints ) {

        if ( m_model == null ) return;

        OnBallExit();

        m_model.selected = false;    // one-touch move

        transform.localScale = Vector3.one;

        EffectTeleport( waypoints[0] );
        LeanTween.scale( gameObject, Vector3.zero, SELECTED_CYCLE_PAUSE );

        LeanTween.delayedCall( 0.5f, () => {
            EffectTeleport( waypoints[1] );
            transform.position = waypoints[1];

            LeanTween.scale( gameObject, Vector3.one, 1 ).setOnComplete( ( x ) => {
                Moved();
            } );
        } );
    }

    /// <summary>
    /// Setting m_startTime to -1 keeps Update from running the ordinary grow-in. The piece stays at
    /// zero scale for 0.5 s, shows the teleport effect, then grows linearly to its base scale over
    /// 1 s and snaps to it exactly.
    /// </summary>
    void EffectAppearOnCollect() {
        m_startTime = -1;

        transform.localScale = Vector3.zero;
        var delay = 0.5f;

        LeanTween.delayedCall( delay, () => {
            EffectTeleport( transform.position );
        } );

        LeanTween.scale( gameObject, m_localScale, 1 ).
            setDelay( delay ).
            setEase( LeanTweenType.linear ).
            setOnComplete( ( x ) => {
                transform.localScale = m_localScale;
            } );
    }

    void EffectTeleport( Vector3 pos ) {
        if ( teleportPrefab != null ) {
            pos.z -= START_OFFSET_Z;

            var g = Instantiate( teleportPrefab, pos, teleportPrefab.transform.rotation ) as GameObject;
            g.transform.parent = transform.parent;
            Destroy( g, 3 );
        }
    }

    protected void EmitEffectParticles() {
        EmitParticles( true );
    }
    /// <summary>
    /// Stops both particle sources first. Effect moves other than the fly-in turn on the fly
    /// emitter. Normal moves and the fly-in use the tail system; its lifetime is 1 s for effects,
    /// otherwise the remaining path divided by speed times 1.5, with a minimum of 0.5. Example: 10
    /// units at speed 20 gives 0.75 s, and a zero path gives 1 s.
    /// </summary>
    protected void EmitParticles(bool isEffect) {
        StopParticles();
        if ( isEffect && !m_isAppear ) {
            var ps = GetEffectFly();
            if ( ps != null ) {
                ps.particleEmitter.emit = true;
            }
        } else {
            var ps = GetParticleSystem();
            if ( ps != null ) {
                if ( ps.isPlaying ) {
                    ps.Stop();
                }
                ResetParticles();

                if ( isEffect ) {
                    ps.startLifetime = 1f;
                } else {
                    var dist = PathLength();
                    var t = dist == 0 ? 1f : dist / speed * 1.5f;
                    ps.startLifetime = Mathf.Max( 0.5f, t );
                }
                ps.startDelay = 0.01f;
                ps.startColor = m_model != null && m_model.colorType >= 0 ? BallColors.ColorByType( m_model.colorType ) : Color.white;
                ps.Play();
            }
        }
    }

    protected GameObject GetEffectFly() {
        if ( m_effectFly == null && effectAppearPrefab != null ) {
            m_effectFly = Instantiate( effectAppearPrefab, transform.position, transform.rotation ) as GameObject;
            m_effectFly.transform.parent = transform;
            m_effectFly.transform.localPosition = new Vector3( 0, 0, 0.5f );
        }
        return m_effectFly;
    }

    protected ParticleSystem GetParticleSystem() {
        if ( m_tailParticleSystem == null && tailParticleSystemPrefab != null ) {
            m_tailParticleSystem = Instantiate( tailParticleSystemPrefab ) as ParticleSystem;
            m_tailParticleSystem.transform.parent = transform;
            m_tailParticleSystem.transform.localPosition = new Vector3( 0, 0, 0.5f );
            m_tailParticleSystem.transform.localScale = Vector3.one;
        }
        return m_tailParticleSystem;
    }

    /// <summary>
    /// Sets the start speed to zero and advances the simulation by a tiny step.
    /// </summary>
    protected void ResetParticles() {
        var ps = GetParticleSystem();
        if ( ps != null ) {
            ps.startSpeed = 0f;
            ps.Simulate( 0.00001f );
        }
    }

    protected void StopParticles() {
        var ps = GetParticleSystem();
        if ( ps != null && ps.isPlaying ) {
            ps.Stop();
        }
        var eff = GetEffectFly();
        if ( eff != null ) {
            eff.particleEmitter.emit = false;
        }
    }

    public void Delete() {
        // Clearing the model leaves Update to run the plain delete effect, since the collected and
        // in-figure branches need a model. The select and invisible effects need it as well, so
        // their timers stop here.
        m_isDeleted = true;
        m_selectTime = -1f;
        m_invisibleTime = -1f;
        m_model = null;
    }

    /// <summary>
    /// Sums the lengths of consecutive legs, so an empty or one-point list gives 0. Example:
    /// (0,0,0), (3,4,0), (3,8,0) gives 5 + 4 = 9.
    /// </summary>
    protected float PathLength( IList<Vector3> waipoints ) {
        float result = 0;
        if ( waipoints != null && waipoints.Count > 0 ) {
            for ( int i = 1; i < waipoints.Count; i++ ) {
                result += Vector3.Distance( waipoints[i - 1], waipoints[i] );
            }
        }
        return result;
    }

    /// <summary>
    /// Measures from the current target through the points still to visit; the distance from the
    /// current position to m_waypoint is left out.
    /// </summary>
    protected float PathLength() {
        float result = 0;
        Vector3 prev = m_waypoint;
        if ( m_waypoints != null ) {
            foreach ( var wp in m_waypoints ) {
                result += Vector3.Distance( prev, wp );
                prev = wp;
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the trail's lifetime to the time needed to cover the rest of the path, so the trail
    /// spans about the path being travelled.
    /// </summary>
    protected void UpdateTrail() {
        var trail = GetComponent<TrailRenderer>();
        if ( trail != null ) {
            float dist = PathLength();
            trail.time = dist / speed;
        }
    }

    /// <summary>
    /// Within √0.001 ≈ 0.032 of the target, the piece snaps and advances to the next point. If this
    /// frame's step would overshoot, it snaps without advancing and advances on the next frame.
    /// Example: speed 20 and dt 0.016 give a step of 0.32, so the comparison is 0.1024 against
    /// sqrDist. After the last point, a fly-in restores depth, layer and cell; any other move calls
    /// Moved.
    /// </summary>
    protected virtual void EffectMove() {
        Vector3 dir = m_waypoint - transform.position;
        float sqrDist = dir.sqrMagnitude;
        var near = 0.001f;
        if ( sqrDist < near ) {
            transform.position = m_waypoint;
            if ( m_waypoints.Count > 0 ) {
                m_waypoint = m_waypoints[0];
                m_waypoints.RemoveAt( 0 );
            } else {
                StopParticles();
                m_waypoints = null;
                if ( m_isAppear ) {
                    m_isAppear = false;
                    transform.Translate( 0, 0, START_OFFSET_Z );
                    SetDefaultLayer();
                    if ( m_model != null ) {
                        OnModelPositionChanged( m_model.row, m_model.col );
                    }
                } else {
                    Moved();
                }
            }
        } else if ( Time.deltaTime * speed * Time.deltaTime * speed > sqrDist ) {
            transform.position = m_waypoint;
        } else {
            transform.position += dir.normalized * Time.deltaTime * speed;
        }
    }

    /// <summary>
    /// Puts z back to the base depth and sets the game state. This is how the game controller
    /// learns that a move has finished.
    /// </summary>
    protected void Moved() {
        var pos = transform.localPosition;
        pos.z = m_localZ;
        transform.localPosition = pos;

        m_gameController.state = m_gameController.isTutorial ? GameState.TUTOR_MOVED : GameState.MOVED;
    }

    /// <summary>
    /// Sets m_startTime to -1 so it runs once, then tweens from 10% to the base scale over 0.3 s
    /// with an overshooting ease.
    /// </summary>
    protected virtual void EffectAppear() {
        m_startTime = -1;
        LeanTween.scale( gameObject, m_localScale, SELECTED_CYCLE_PAUSE ).
            setEase( LeanTweenType.easeOutBack ).
            setOnComplete( ( x ) => {
                transform.localScale = m_localScale;
            } );
    }

    /// <summary>
    /// Cancels every tween on the piece, then grows it to 1.4 times its base scale while dragged.
    /// When the drag ends, it shrinks back only if the scale differs.
    /// </summary>
    public void EffectDrag( bool isEffect ) {
        LeanTween.cancel( gameObject );
        if ( isEffect ) {
            LeanTween.scale( gameObject, m_localScale * 1.4f, 0.1f );
        } else if ( transform.localScale.x != m_localScale.x ) {
            LeanTween.scale( gameObject, m_localScale, 0.1f );
        }
    }

    /// <summary>
    /// The scale factor 1 + 0.25·sin + 0.25 ranges from 1 to 1.5 times the base. A falling sine
    /// arms the cycle. On the first rising frame after that, the clip is stopped and updates pause
    /// for 0.3 s; when they resume, the tap clip plays and the cycle is disarmed. Deselecting
    /// restores scale and depth and stops the clip.
    /// </summary>
    protected virtual void EffectSelected() {
        if ( m_model.selected ) {
            if ( Time.time > m_selectedCycleTime ) {
                float sin = Mathf.Sin( m_selectTime * PULSE_SPEED );
                m_selectTime += Time.deltaTime;
                float mul = 0.25f;
                float a = 1 + ( sin * mul ) + mul;
                transform.localScale = m_localScale * a;
                if ( sin <= m_selectAnimationFactor ) {
                    m_isCycle = true;
                } else if ( m_isCycle ) {
                    if ( Time.time - m_selectedCycleTime > 0.1f ) {
                        ForceStopAnimation();
                        m_selectedCycleTime = Time.time + SELECTED_CYCLE_PAUSE;
                    } else {
                        PlaySelectAnimation();
                        m_isCycle = false;
                    }
                }
                m_selectAnimationFactor = sin;
            }
        } else {
            m_selectAnimationFactor = -1f;
            m_isCycle = false;
            m_selectTime = -1;
            transform.localScale = m_localScale;
            var pos = transform.localPosition;
            pos.z = m_localZ;
            transform.localPosition = pos;
            ForceStopAnimation();
        }
    }

    /// <summary>
    /// On the first frame it switches to the built-in Transparent/Diffuse shader. Alpha is 0.5 +
    /// 0.5·cos(3t), which swings between 1 and 0 about every 2.1 s. Only the animated child's
    /// renderer is affected by SetShader and SetAlpha here.
    /// </summary>
    protected virtual void EffectInvisible() {
        if ( m_model.invisible ) {
            if ( m_invisibleTime < 0 ) {
                m_invisibleTime = 0;
                SetShader( Shader.Find( "Transparent/Diffuse" ) );
            } else {
                m_invisibleTime += Time.deltaTime;
            }
            var k = 3f;
            var a = Mathf.Cos( m_invisibleTime * k );
            var max = 0.5f;
            SetAlpha( 1f - max + ( a * max ) );
        } else {
            m_invisibleTime = -1;
            SetAlpha( 1f );
            SetShader( m_baseShader );
        }
    }

    /// <summary>
    /// Steps every axis by one unit per second but compares only x, clamping to the target. Once x
    /// matches, it snaps fully and clears m_updateScale.
    /// </summary>
    protected virtual void EffectUpdateScale() {
        if ( m_localScale.x != transform.localScale.x ) {
            var scale = transform.localScale;
            var step = Vector3.one * 1f * Time.deltaTime;
            if ( scale.x < m_localScale.x ) {
                scale += step;
                if ( scale.x > m_localScale.x ) {
                    scale = m_localScale;
                }
            } else if ( scale.x > m_localScale.x ) {
                scale -= step;
                if ( scale.x < m_localScale.x ) {
                    scale = m_localScale;
                }
            }
            transform.localScale = scale;
        } else {
            transform.localScale = m_localScale;
            m_updateScale = false;
        }
    }

    protected virtual void SetShader( Shader shader ) {
        if ( m_viewObject != null && m_viewObject.renderer != null ) {
            m_viewObject.renderer.material.shader = shader;
        }
    }

    protected virtual void SetAlpha( float alpha ) {
        if ( m_viewObject != null && m_viewObject.renderer != null ) {
            var c = m_viewObject.renderer.material.color;
            c.a = alpha;
            m_viewObject.renderer.material.color = c;
        }
    }

    /// <summary>
    /// On the first call it removes the fly effect, cancels tweens and chooses a shrink time. The
    /// base 0.5 s doubles to 1 s for burnt pieces, and becomes 0.1 s when a removal effect was
    /// shown for a piece that is not burnt. DestroyThis is scheduled after that time. Later frames
    /// shrink the piece linearly to zero over the same time.
    /// </summary>
    protected virtual void EffectDelete() {
        if ( m_deleteTime < 0 ) {
            if ( m_effectFly != null ) {
                Destroy( m_effectFly );
                m_effectFly = null;
            }
            LeanTween.cancel( gameObject );
            if ( m_model != null && m_model.burnt ) {
                deleteTime *= 2;
            }
            if ( TryEmitParticles() ) {
                if ( m_model == null || !m_model.burnt ) {
                    deleteTime = 0.1f;
                }
            }
            LeanTween.delayedCall( deleteTime, DestroyThis );
            m_deleteTime = 0f;
        } else {
            m_deleteTime += Time.deltaTime;
            transform.localScale = m_localScale * Mathf.Clamp01( 1f - ( m_deleteTime / deleteTime ) );
        }
    }

    /// <summary>
    /// Flags the cell's model to highlight its shape and tells the cell its model changed.
    /// </summary>
    protected void HighlightCellEffect() {
        if ( m_model != null ) {
            var cell = m_boardBalls.boardCells.GetCell( m_model.row, m_model.col );
            cell.model.highlightShape = true;
            cell.ModelChanged();
        }
    }

    /// <summary>
    /// Priority is tool, then burnt, then shot. The result of OneUnitDeletedEffect is not used, so
    /// tools and shot report true whether or not a prefab exists.
    /// </summary>
    protected bool TryEmitParticles() {
        bool result = false;

        if ( m_hammer || m_lightning || m_bomb ) {
            OneUnitDeletedEffect();
            result = true;
        } else if ( m_model != null && m_model.burnt ) {
            result = EmitFireParticles();
        } else if ( m_shot ) {
            OneUnitDeletedEffect();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// The fire copy is not parented and lives for deleteTime, which for burnt pieces has already
    /// been doubled by EffectDelete.
    /// </summary>
    protected virtual bool EmitFireParticles() {
        if ( fireParticleSystemPrefab == null ) {
            return false;
        }
        ParticleSystem ps = Instantiate( fireParticleSystemPrefab, transform.position, fireParticleSystemPrefab.transform.rotation ) as ParticleSystem;
        ps.transform.Translate( 0, 0, -1 );
        ps.Play();

        Destroy( ps.gameObject, deleteTime );
        return true;
    }

    /// <summary>
    /// Parented to this piece's parent, so it stays after the piece is destroyed. It is removed
    /// after 3 s.
    /// </summary>
    protected virtual bool OneUnitDeletedEffect() {
        if ( oneUnitDeletedPrefab == null ) {
            return false;
        }
        var g = Instantiate( oneUnitDeletedPrefab, transform.position, oneUnitDeletedPrefab.transform.rotation ) as GameObject;
        g.transform.parent = transform.parent;
        g.transform.Translate( 0, 0, -1 );

        Destroy( g, 3 );
        return true;
    }

    /// <summary>
    /// Spawns an unparented copy of the given system, tinted by FindParticleColor, and destroys it
    /// after deleteTime.
    /// </summary>
    protected virtual bool EmitParticles( ParticleSystem ps ) {
        if ( ps == null ) {
            return false;
        }
        ParticleSystem part = Instantiate( ps, transform.position, Quaternion.identity ) as ParticleSystem;
        part.transform.Translate( 0, 0, -1 );
        part.startColor = FindParticleColor();
        part.Play();

        Destroy( part.gameObject, deleteTime );
        return true;
    }

    /// <summary>
    /// Requires a model. Burnt pieces get a fixed warm colour, coloured pieces their palette
    /// colour, and the rest gray for a hammer or black otherwise.
    /// </summary>
    protected virtual Color FindParticleColor() {
        if ( m_model.burnt ) {
            return new Color( 1f, 0.65f, 0.4f );
        }
        if ( m_model.colorType >= 0 ) {
            return BallColors.ColorByType( m_model.colorType );
        }
        return m_hammer ? Color.gray : Color.black;
    }

    /// <summary>
    /// Guarded by m_deleteTime so it sets up only once, even though Update calls it every frame.
    /// The piece flies for 1 s along MakePath's four points with an accelerating ease, and the fly
    /// emitter starts at 0.7 s. On completion the fly effect is detached and fades out for 3 s
    /// before DestroyThis runs.
    /// </summary>
    protected virtual void EffectCollected() {
        if ( m_deleteTime < 0 && m_model.deleted && m_model.collected ) {
            LeanTween.cancel( gameObject );
            deleteTime = 1f;
            m_deleteTime = 0f;

            var time = deleteTime;
            LeanTween.move( gameObject, MakePath( transform.position, GetEndPosition(), 0.8f, SELECTED_CYCLE_PAUSE, 0.8f, SELECTED_CYCLE_PAUSE ), time ).setEase( LeanTweenType.easeInExpo ).setOnComplete( ( x ) => {
                if ( m_effectFly != null ) {
                    m_effectFly.transform.parent = null;
                    m_effectFly.particleEmitter.emit = false;
                    Destroy( m_effectFly, 3 );
                }
                DestroyThis();
            } );

            Invoke( "EmitEffectParticles", deleteTime * 0.7f );
        }
    }

    /// <summary>
    /// Both middle points sit at end.z and lerp x and y separately. Example: from (0,0) to (10,10)
    /// with factors 0.8 and 0.3, both middle points are (8,3).
    /// </summary>
    protected Vector3[] MakePath( Vector3 start, Vector3 end, float x1c, float y1c, float x2c, float y2c ) {
        var mid1 = new Vector3( Mathf.Lerp( start.x, end.x, x1c ), Mathf.Lerp( start.y, end.y, y1c ), end.z );
        var mid2 = new Vector3( Mathf.Lerp( start.x, end.x, x2c ), Mathf.Lerp( start.y, end.y, y2c ), end.z );
        return new[] { start, mid1, mid2, end };
    }

    /// <summary>
    /// The piece first shakes along local x for four 0.1 s loops, 0.4 s in total. After that 0.4 s
    /// delay it flies linearly for 1 s, so deleteTime becomes 1.4. The fly emitter starts at 0.4 s,
    /// and completion cleans up as in EffectCollected.
    /// </summary>
    protected virtual void EffectInFigure() {
        if ( m_deleteTime < 0 && m_model.deleted && m_model.inFigure ) {
            LeanTween.cancel( gameObject );
            var time = 0.4f;
            deleteTime = time + 1f;
            m_deleteTime = 0f;
            LeanTween.moveLocalX( gameObject, SELECTED_CYCLE_PAUSE, time / 4 ).setEase( LeanTweenType.easeShake ).setLoopClamp().setLoopCount( 4 );
            LeanTween.move( gameObject, MakePath( transform.position, GetEndPosition(), 0.8f, 0.2f, 0.8f, 0.2f ), 1f ).
                setEase( LeanTweenType.linear ).
                setDelay( time ).
                setOnComplete( ( x ) => {
                    if ( m_effectFly != null ) {
                        m_effectFly.transform.parent = null;
                        m_effectFly.particleEmitter.emit = false;
                        Destroy( m_effectFly, 3 );
                    }
                    DestroyThis();
                } );

            Invoke( "EmitEffectParticles", time );
        }
    }

    /// <summary>
    /// Survival games fly the piece to the avatar of its colour; the other listed kinds use the first
    /// score point, and any other kind uses a point near the top centre of the screen.
    /// </summary>
    protected Vector3 GetEndPosition() {
        GameKind kind = m_gameController.boardData.kind;

        if ( kind == GameKind.Survival ) {
            int colorType = m_model.colorType;
            Vector3 pos = m_gameController.GetBallAvatarPosition( colorType );
            return pos;
        } else if ( kind == GameKind.Terminator ) {
            return Camera.main.ViewportToWorldPoint( m_gameController.gameEvents.scoreViewportPoints[0] );
        } else if ( kind == GameKind.Plates ) {
            return Camera.main.ViewportToWorldPoint( m_gameController.gameEvents.scoreViewportPoints[0] );
        } else if ( kind == GameKind.Figures ) {
            return Camera.main.ViewportToWorldPoint( m_gameController.gameEvents.scoreViewportPoints[0] );
        }

        return Camera.main.ViewportToWorldPoint( new Vector3( 0.5f, 0.92f, transform.position.z ) );
    }

    /// <summary>
    /// Punch-scales toward half size over the given time, starting after a random delay between 0
    /// and half that time, which staggers the pieces of a chain.
    /// </summary>
    public virtual void EffectInChain(float delay, float time)
    {
        delay = UnityEngine.Random.Range( 0f, time *0.5f );
        LeanTween.scale( gameObject, Vector3.one * 0.5f, time ).setDelay( delay ).setEase( LeanTweenType.punch );
    }

    /// <summary>
    /// The root is activated first because GetComponentsInChildren skips inactive objects by
    /// default. One coloured material is built from the root renderer's material and given to the
    /// root and to every renderer except the one named Civ_parts_mesh.
    /// </summary>
    public static void PaintDweller( BallMaterial ballMaterial, int colorType, GameObject viewObject ) {
        bool wasActive = viewObject.activeSelf;
        viewObject.SetActive( true );
        var baseMaterial = viewObject.renderer.material;
        Material material = ballMaterial.GetColoredMaterial(colorType, baseMaterial);
        viewObject.renderer.material = material;
        foreach ( var r in viewObject.GetComponentsInChildren<Renderer>() ) {
            if ( r.name != "Civ_parts_mesh" ) {
                r.material = material;
            }
        }
        viewObject.SetActive( wasActive );
    }

    /// <summary>
    /// Takes the base material from the first renderer found rather than the root's own renderer,
    /// so the root needs no renderer, but at least one renderer must exist.
    /// </summary>
    public static void PaintDweller2( BallMaterial ballMaterial, int colorType, GameObject viewObject ) {
        bool wasActive = viewObject.activeSelf;
        viewObject.SetActive( true );
        var rs = viewObject.GetComponentsInChildren<Renderer>();
        Material material = ballMaterial.GetColoredMaterial(colorType, rs[0].material);
        for ( int i = 0; i < rs.Length; ++i ) {
            var r = rs[i];
            if ( r.name != "Civ_parts_mesh" ) {
                r.material = material;
            }
        }
        viewObject.SetActive( wasActive );
    }

    /// <summary>
    /// Warrior version of PaintDweller; the renderer named Soldier_Parts_Mesh keeps its own
    /// material.
    /// </summary>
    public static void PaintWarrior( BallMaterial ballMaterial, int colorType, GameObject viewObject ) {
        bool wasActive = viewObject.activeSelf;
        viewObject.SetActive( true );
        var baseMaterial = viewObject.renderer.material;
        Material material = ballMaterial.GetColoredMaterial(colorType, baseMaterial);
        viewObject.renderer.material = material;
        foreach ( var r in viewObject.GetComponentsInChildren<Renderer>() ) {
            if ( r.name != "Soldier_Parts_Mesh" ) {
                r.material = material;
            }
        }
        viewObject.SetActive( wasActive );
    }

    /// <summary>
    /// Warrior version of PaintDweller2, with the same first-renderer base material and the same
    /// Soldier_Parts_Mesh exception.
    /// </summary>
    public static void PaintWarrior2( BallMaterial ballMaterial, int colorType, GameObject viewObject ) {
        bool wasActive = viewObject.activeSelf;
        viewObject.SetActive( true );
        var rs = viewObject.GetComponentsInChildren<Renderer>();
        Material material = ballMaterial.GetColoredMaterial(colorType, rs[0].material);
        for ( int i = 0; i < rs.Length; ++i ) {
            var r = rs[i];
            if ( r.name != "Soldier_Parts_Mesh" ) {
                r.material = material;
            }
        }
        viewObject.SetActive( wasActive );
    }

    /// <summary>
    /// Zeroes the board-wide count shared by all instances. Animated children still shown when this
    /// runs are no longer counted.
    /// </summary>
    public static void ResetAnimationCounter() {
        s_animationCount = 0;
    }
}
