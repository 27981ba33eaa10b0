/*
 * Drives a level map drawn on a drum-like ground object that spins about the world X axis, and
 * opens levels from it. Start builds the map once, then Update dispatches on m_state: presses
 * become drags with inertia, taps on checkpoints become level launches, and the intro spin and
 * tweens turn the map without input. Each rotation step compares the map's pitch angle before and
 * after against four marker angles, and crossings move the lap counters. ChangeHalf then repaints
 * whichever of the two HalfMap halves now shows a different lap, using MapModel. Setting a half's
 * cycle to -1 forces its next repaint.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sits on the same GameObject as MapDecorator and MapGUI, which Start fetches with GetComponent;
/// the map prefab instance is placed under this object's parent.
/// </summary>
public class MapController : MonoBehaviour
{
    /// <summary>
    /// Handed to MapUpdater in BuildMap.
    /// </summary>
    public GameObject roadPrefab;
    /// <summary>
    /// Instantiated under each checkpoint, so a raycast hits a child whose parent is the
    /// checkpoint; the tap code therefore reads obj.transform.parent.
    /// </summary>
    public GameObject checkPointColliderPrefab;
    /// <summary>
    /// Replaces each checkpoint marker found under the ground in InitAllCheckPoints; its renderer
    /// takes the materials chosen in ShowState.
    /// </summary>
    public GameObject checkPointPrefab;
    /// <summary>
    /// These three label prefabs are instantiated under a checkpoint in ShowLevelData or ShowRubies
    /// only when a child of the matching name is missing; a null prefab turns that label off
    /// entirely.
    /// </summary>
    public GameObject levelNumPrefab;
    public GameObject levelNamePrefab;
    public GameObject levelStarsPrefab;
    /// <summary>
    /// Passed to HalfMap.PlaceWizard together with mapCurrentEffectPrefab whenever a half is
    /// repainted.
    /// </summary>
    public GameObject mapWizardPrefab;
    public GameObject mapCurrentEffectPrefab;
    /// <summary>
    /// Spawned at the old checkpoint by ShowLevelProgress and flown along an arc to the new one.
    /// </summary>
    public GameObject mapProgressEffectPrefab;
    /// <summary>
    /// currentMaterial marks the current checkpoint; ShowState picks one of the other four by road
    /// or non-road and unlocked or locked.
    /// </summary>
    public Material currentMaterial;
    public Material unlockedMaterial;
    public Material lockedMaterial;
    public Material unlockedRoadMaterial;
    public Material lockedRoadMaterial;
    /// <summary>
    /// Degrees of map rotation per screen pixel of vertical drag, after dividing by the
    /// ScreenSettings factor; Roll also uses it to scale the release velocity.
    /// </summary>
    public float rotationSpeed = 0.05f;
    /// <summary>
    /// Ray length for checkpoint picking in GetObjectUnderMouse.
    /// </summary>
    public float tapMaxDistance = 17f;
    private const float AUTO_ROTATION_ANGULAR_VELOCITY = 4f; // градусов в секунду
    /// <summary>
    /// A checkpoint can only be selected by a press when its collider's world z is below this
    /// value.
    /// </summary>
    public const float MAX_CLICKABLE_CHECKPOINT_Z = -4f;
    /// <summary>
    /// Offsets added to the initial Euler x angle in BuildMap: 350 gives the end stop, and 90 and
    /// 270 give the two quarter markers that drive m_cycleCounter_1 and m_cycleCounter_2.
    /// </summary>
    private const float ANGLE_END = 350f;
    private const float ANGLE_1 = 90f;
    private const float ANGLE_2 = 270f;

    /// <summary>
    /// Instance of the map prefab; non-null means BuildMap has run and CleanUpMap has not run
    /// since.
    /// </summary>
    private GameObject m_map;
    private MapDecorator m_mapDecorator;
    private DFMapEvents m_mapMenuEvents;
    private MapGUI m_mapGUI;
    private LivesSystem m_livesSystem;
    private MapModel m_model;
    /// <summary>
    /// Mode that Update dispatches on; StartRoll is the idle mode that waits for a press and
    /// applies leftover inertia.
    /// </summary>
    private MapState m_state;
    /// <summary>
    /// Press position; during a drag its y is moved to the latest mouse y each frame, so Roll
    /// applies only the new movement.
    /// </summary>
    private Vector3 m_startPos;
    /// <summary>
    /// m_startTime and m_velocityPos mark the start of the velocity sample window and the mouse
    /// position at that moment; Roll restarts the window every 0.3 s so the release velocity
    /// reflects only recent movement.
    /// </summary>
    private float m_startTime;
    private Vector3 m_velocityPos;
    /// <summary>
    /// Inertia speed, in degrees per second, left after a release; StartRoll decays it to zero.
    /// </summary>
    private float m_endVelocity;
    /// <summary>
    /// Map rotation before the latest rotation step; RotateMap and AutoRotate compare it with the
    /// new rotation to detect marker crossings, so callers store it just before each step.
    /// </summary>
    private Quaternion m_oldCurrentRotation;
    /// <summary>
    /// Becomes true once vertical movement exceeds 4 × factor pixels; until then the press may
    /// still be a tap.
    /// </summary>
    private bool m_startDrag;
    /// <summary>
    /// Checkpoint object (the parent of the hit collider) picked at press time; cleared when a drag
    /// starts or the tap fails validation.
    /// </summary>
    private GameObject m_selectedCheckPoint;
    /// <summary>
    /// Press position for ValidateTap's drift limit of 6 × factor pixels.
    /// </summary>
    private Vector3 m_startTapPosition;
    /// <summary>
    /// Passed to MapDeformer during BuildMap and exposed through dictNameToAngle.
    /// </summary>
    private IDictionary<string, float> m_dictNameToAngle = new Dictionary<string, float>();
    /// <summary>
    /// Rotation saved by CleanUpMap and restored by the next BuildMap; identity stands for nothing
    /// saved.
    /// </summary>
    private Quaternion m_mapCurrentRotation = Quaternion.identity;
    private GameObject m_mapGround;
    /// <summary>
    /// Valid checkpoint names sorted by CheckPointComparer, and each name's position among valid
    /// children in hierarchy order; both go to MapModel.Init.
    /// </summary>
    private IList<string> m_checkPointNames;
    private IDictionary<string, int> m_mapCheckPointNameToIndex;
    private IList<GameObject> m_checkPoints;
    private GameObject m_bird;
    private GameObject m_birdPath;
    /// <summary>
    /// Optional fx_map_dust object found under the parent, hidden while the map moves and shown
    /// again when it stops.
    /// </summary>
    private GameObject m_dustParticles;
    /// <summary>
    /// Set in Start; BuildMap and UpdateHalfCheckpoints do nothing until it is set.
    /// </summary>
    private bool m_isInitialized;
    private bool m_isEditorMode;
    private bool m_isEditorPlayMode;
    /// <summary>
    /// Counts taps in the top-left and top-right screen corners; m_pwdTime is the time of the first
    /// tap of a series, and three taps within a second of it open ShowPwd or ShowCode.
    /// </summary>
    private int m_pwdCounter;
    private int m_codeCounter;
    private float m_pwdTime;
    /// <summary>
    /// When set, StartNewGame and ShowGame snap the map to the current level while the screen is
    /// faded out.
    /// </summary>
    private bool m_isNeedRotateToCurrent;
    /// <summary>
    /// Ground rotation at build time, and the same rotation with 350° added to its Euler x;
    /// RotateMap snaps to these when the lap counters run past either end.
    /// </summary>
    private Quaternion m_initialRotation;
    private Quaternion m_endRotation;
    /// <summary>
    /// Pitch angles, in degrees from Atan2 of the rotated back vector's y and z, of the initial,
    /// end and two quarter-marker rotations; all crossing tests measure against these.
    /// </summary>
    private float m_angleInit;
    private float m_angleStop;
    private float m_angle_1;
    private float m_angle_2;
    /// <summary>
    /// Degrees turned since the last crossing check in AutoRotate.
    /// </summary>
    private float m_autoRotateAngle;
    private int m_cycleCounter_1;
    /// <summary>
    /// Set when UpdateMap is called during the intro spin; EndAutoRotation then performs the
    /// update.
    /// </summary>
    private bool m_needUpdateMap;
    private MapState oldState;
    /// <summary>
    /// Tween that animates the current checkpoint; StopAnimateCurrent cancels it before a repaint.
    /// </summary>
    private LTDescr m_currentAnimationTween;
    /// <summary>
    /// m_cycleCount is the number of laps from the model; m_cycleCounter counts crossings of the
    /// initial angle and m_cycleEndCounter crossings of the end angle; m_cycleCounter_1 is the lap
    /// shown on half 2 and m_cycleCounter_2 the lap on half 1.
    /// </summary>
    private int m_cycleCount = 1;
    private int m_cycleCounter = 1;
    private int m_cycleEndCounter = 1;
    private int m_cycleCounter_2 = 1;
    /// <summary>
    /// Half N in ChangeHalf lives at index N - 1.
    /// </summary>
    private HalfMap[] m_halfMaps = new HalfMap[]{
        new HalfMap(1),
        new HalfMap(2)
    };

    /// <summary>
    /// Setting this directly does not repaint; UpdateMode sets it and also calls FullUpdateMap.
    /// </summary>
    public bool isEditorMode
    {
        get { return m_isEditorMode; }
        set { m_isEditorMode = value; }
    }

    /// <summary>
    /// In editor play mode, taps start levels as in the game instead of opening the edit menu.
    /// </summary>
    public bool isEditorPlayMode
    {
        get { return m_isEditorPlayMode; }
        set { m_isEditorPlayMode = value; }
    }

    int cycleToShow
    {
        get { return m_cycleEndCounter; }
    }

    public DFMapEvents mapEvents
    {
        get { return m_mapMenuEvents; }
    }

    public IDictionary<string, float> dictNameToAngle
    {
        get {return m_dictNameToAngle;}
    }

    /// <summary>
    /// True only when the current level is 1 and Backup's gaFirstPlay is still 0; Start then runs
    /// the auto-rotation intro instead of spinning to the current level.
    /// </summary>
    public bool isShowIntro
    {
        get { return m_model.GetCurrentLevelNum() == 1 && Backup.instance.gaFirstPlay == 0; }
    }

    /// <summary>
    /// Wires up collaborators, builds the map, then either starts the intro spin or spins to the
    /// current level; m_isInitialized must be set before BuildMap, which returns early without it.
    /// </summary>
    void Start () 
    {
        if (Settings.isPlayerVersion)
        {
            CommonSpace.instance.backOffice.GameAnaliticsFirstMap();
        }
        // Lets touches drive the mouse API used by StartRoll, Roll and the tap checks.
        Input.simulateMouseWithTouches = true;
        ScreenSettings.instance.Init();
        m_mapDecorator = GetComponent<MapDecorator>();
        m_mapMenuEvents = MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>();
        m_livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
        m_mapGUI = GetComponent<MapGUI>();
        m_model = CommonSpace.instance.mapModel;
        m_checkPoints = new List<GameObject>();
        m_isInitialized = true;
        BuildMap();
        if (isShowIntro)
            StartAutoRotation();
        else
        {
            ShowNearbyLevelNames();
            AnimateToCurrent();
        }
    }

    /// <summary>
    /// Does nothing if the map already exists or Start has not run, so OnShowMap can call it
    /// freely. Order matters: names are collected before MapModel.Init, the model is initialised
    /// before UpdateCycleCount and InitAllCheckPoints query it, and the halves get the checkpoint
    /// list only after it is filled.
    /// </summary>
    private void BuildMap()
    {
        if (m_map != null || !m_isInitialized)
            return;
        GameObject mapPrefab = (GameObject)Resources.Load("Prefabs/map_forest");
        m_map = Instantiate(mapPrefab) as GameObject;
        m_map.transform.parent = transform.parent;
        m_mapGround = GameObject.FindWithTag("MapGround");
        m_initialRotation = m_mapGround.transform.localRotation;
        // End rotation: initial Euler x plus 350°.
        Vector3 euler = m_initialRotation.eulerAngles;
        euler.x += ANGLE_END;
        m_endRotation = Quaternion.Euler(euler);

        euler = m_initialRotation.eulerAngles;
        euler.x += ANGLE_1;
        Quaternion rot1 = Quaternion.Euler(euler);

        euler = m_initialRotation.eulerAngles;
        euler.x += ANGLE_2;
        Quaternion rot2 = Quaternion.Euler(euler);

        // Each reference rotation is reduced to one pitch angle, Atan2 of the rotated back
        // vector's y and z in degrees; for an identity rotation the back vector is (0, 0, -1),
        // giving 180°.
        Vector3 e = m_initialRotation * Vector3.back;
        Vector3 f = m_endRotation * Vector3.back;
        Vector3 g = rot1 * Vector3.back;
        Vector3 h = rot2 * Vector3.back;

        m_angleInit = Mathf.Atan2(e.y, e.z) * Mathf.Rad2Deg;
        m_angleStop = Mathf.Atan2(f.y, f.z) * Mathf.Rad2Deg;
        m_angle_1 = Mathf.Atan2(g.y, g.z) * Mathf.Rad2Deg;
        m_angle_2 = Mathf.Atan2(h.y, h.z) * Mathf.Rad2Deg;

        Transform dustTransform = transform.parent.FindChild("fx_map_dust");
        if (dustTransform != null)
            m_dustParticles = dustTransform.gameObject;

        // MapUpdater and MapDeformer work on the ground before checkpoints are collected;
        // MapDeformer receives m_dictNameToAngle.
        MapUpdater mapUpdater = new MapUpdater(m_mapGround, roadPrefab);
        mapUpdater.Execute();
        MapDeformer mapDeformer = new MapDeformer(m_mapGround, m_dictNameToAngle);
        mapDeformer.Execute();
        m_mapDecorator.DecorateMap();
        GetAllCheckPointNames();
        m_model.Init(m_isEditorMode, m_checkPointNames, m_mapCheckPointNameToIndex);
        UpdateCycleCount();
        m_checkPoints.Clear();
        InitAllCheckPoints();
        m_halfMaps[0].SetCheckPoints(m_checkPoints);
        m_halfMaps[1].SetCheckPoints(m_checkPoints);
        // -1 matches no lap, so the next ChangeHalf on each half repaints it.
        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
        // On a rebuild the rotation saved by CleanUpMap is restored; on the first build the
        // prefab's rotation is recorded instead.
        if (m_mapCurrentRotation != Quaternion.identity)
            m_mapGround.transform.localRotation = m_mapCurrentRotation;
        else
            m_mapCurrentRotation = m_mapGround.transform.localRotation;
    }

    /// <summary>
    /// Saves the ground rotation so the next BuildMap resumes at the same spot, then destroys the
    /// map instance and drops the checkpoint references held here, in the halves and in the
    /// decorator.
    /// </summary>
    private void CleanUpMap()
    {
        if (m_map != null)
        {
            m_mapCurrentRotation = m_mapGround.transform.localRotation;
            m_mapGround = null;
            Destroy(m_map);
            m_map = null;
            m_checkPoints.Clear();
            m_halfMaps[0].CleanUp();
            m_halfMaps[1].CleanUp();
            m_mapDecorator.CleanUp();
        }
    }

    /// <summary>
    /// Refreshes the lap count from the model and pulls the counters back if they point past the
    /// last lap. Example: counter 5 with 3 laps lowers m_cycleEndCounter by 2 and sets
    /// m_cycleCounter to 3, half 2's lap to 2 and half 1's lap to 3. The lap display is updated 0.1
    /// s later.
    /// </summary>
    private void UpdateCycleCount()
    {
        m_cycleCount = m_model.GetCycleCount(1);
        if (m_cycleCounter > m_cycleCount)
        {
            m_cycleEndCounter -= m_cycleCounter - m_cycleCount;
            m_cycleCounter = m_cycleCount;
            m_cycleCounter_1 = m_cycleCounter - 1;
            m_cycleCounter_2 = m_cycleCounter;
        }

        LeanTween.delayedCall(0.1f, () =>
        {
            m_mapMenuEvents.ShowCycle(m_cycleCounter, m_cycleCount);
        });
    }

    /// <summary>
    /// Sets label visibility from each checkpoint's current world z, so it is rerun while the map
    /// moves. Level names appear only in the full version and for z below -7; level numbers need z
    /// below 0 and, outside the full version, a checkpoint that is current or unlocked in its
    /// half's lap.
    /// </summary>
    private void ShowNearbyLevelNames()
    {
        if (m_checkPoints == null || m_checkPoints.Count == 0)
            return;
        for (int i = 0; i < m_halfMaps.Length; i++)
        {
            HalfMap halfMap = m_halfMaps[i];
            int cycle = halfMap.cycle;
            for (int j = 0; j < halfMap.checkPoints.Count; j++)
            {
                GameObject checkPoint = halfMap.checkPoints[j];
                string childName = null;
                Transform childTransform = null;
                childName = "LevelName";
                childTransform = checkPoint.transform.FindChild(childName);
                if (childTransform != null)
                {
                    childTransform.renderer.enabled = Settings.isFullVersion ? checkPoint.transform.position.z < -7f : false;
                }
                childName = "LevelNum";
                childTransform = checkPoint.transform.FindChild(childName);
                if (childTransform != null)
                {
                    childTransform.renderer.enabled = checkPoint.transform.position.z < 0f
                        && (Settings.isFullVersion || m_model.IsCurrent(checkPoint.name, cycle) || m_model.IsUnlocked(checkPoint.name, cycle, false));
                }
            }
        }
    }

    /// <summary>
    /// Hides both labels on every checkpoint regardless of position; StartAutoRotation calls it
    /// before the intro spin.
    /// </summary>
    private void HideLevelNums()
    {
        if (m_checkPoints == null)
            return;
        foreach (GameObject checkPoint in m_checkPoints)
        {
            string childName = null;
            Transform childTransform = null;
            childName = "LevelName";
            childTransform = checkPoint.transform.FindChild(childName);
            if (childTransform != null)
            {
                childTransform.renderer.enabled = false;
            }
            childName = "LevelNum";
            childTransform = checkPoint.transform.FindChild(childName);
            if (childTransform != null)
            {
                childTransform.renderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Only StartRoll, Roll, Tap, OpenLevel and AutoRotation do per-frame work; in the other states
    /// the map waits for a tween, dialog or menu to change m_state.
    /// </summary>
    void Update ()
    {
        switch (m_state)
        {
            case MapState.StartRoll:
                StartRoll();
                break;
            case MapState.Roll:
                Roll();
                break;
            case MapState.Tap:
                ValidateTap();
                break;
            case MapState.OpenLevel:
                TryOpenLevel();
                break;
            case MapState.EditCheckPointMenu:
                break;
            case MapState.Disabled:
                break;
            case MapState.AnimateToCurrent:
                break;
            case MapState.AutoRotation:
                AutoRotate();
                break;
            case MapState.ShowLevelProgress:
                break;
        }
    }

    public MapModel model
    {
        get { return m_model; }
    }

    /// <summary>
    /// During the intro spin the refresh is deferred: the flag is picked up by EndAutoRotation.
    /// </summary>
    public void UpdateMap()
    {
        if (m_state == MapState.AutoRotation)
            m_needUpdateMap = true;
        else
            OnShowMap();
    }

    /// <summary>
    /// Rebuilds the map if needed and picks one of two entries. If the player has just moved up
    /// exactly one level, the map is shown at the old level and ShowLevelProgress animates to the
    /// new one; otherwise both halves are painted at their laps and input resumes.
    /// mapProgressFromLevel is cleared at the end, so the progress animation plays once.
    /// </summary>
    public void OnShowMap()
    {
        BuildMap();
        // The player version never stays in editor mode.
        if (Settings.isPlayerVersion && m_isEditorMode)
        {
            UpdateMode(false);
        }
        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
        int targetLevel = 0;
        bool isMapShowProgress = false;
        if (m_model != null)
        {
            m_model.ValidateCurrentBoard();
            targetLevel = m_model.GetCurrentLevelNum();
            // Example: finishing level 7 leaves mapProgressFromLevel at 7 and the current level at
            // 8, so the map starts at level 7.
            isMapShowProgress = CommonSpace.instance.mapProgressFromLevel > 0
                             && CommonSpace.instance.mapProgressFromLevel == m_model.GetCurrentLevelNum() - 1;
            if (isMapShowProgress)
            {
                targetLevel = CommonSpace.instance.mapProgressFromLevel;
            }
        }
        if (isMapShowProgress)
        {
            CommonSpace.instance.isMapShowProgress = true;
            // ShowLevel runs before the state changes to ShowLevelProgress, because
            // UpdateHalfCheckpoints refuses to repaint in that state.
            ShowLevel(targetLevel);
            m_isNeedRotateToCurrent = false;
            ShowNearbyLevelNames();
            ShowLevelProgress(targetLevel);
            m_state = MapState.ShowLevelProgress;
        }
        else
        {
            // Throughout the class half 1 shows m_cycleCounter_2 and half 2 shows
            // m_cycleCounter_1.
            ChangeHalf(1, m_cycleCounter_2, targetLevel);
            ChangeHalf(2, m_cycleCounter_1, targetLevel);
            ShowNearbyLevelNames();
            CommonSpace.instance.regularGifts.TryPresentRegularGift();

            // A map already disabled, for example by EnableMap(false), stays disabled.
            if (m_state != MapState.Disabled)
                m_state = MapState.StartRoll;
        }
        CommonSpace.instance.mapProgressFromLevel = 0;
    }

    public void OnHideMap()
    {
        CleanUpMap();
    }

    private void ShowDust(bool show)
    {
        if (m_dustParticles != null)
            m_dustParticles.SetActive(show);
    }

    /// <summary>
    /// Snaps without animation and clears m_isNeedRotateToCurrent, so the snap happens once.
    /// </summary>
    private void ShowCurrent()
    {
        if (m_model == null)
            return;
        ShowLevel(m_model.GetCurrentLevelNum());
        m_isNeedRotateToCurrent = false;
    }

    /// <summary>
    /// Jumps straight to the rotation that faces the level's checkpoint, derives the half laps for
    /// that rotation and repaints both halves, which the -1 reset forces.
    /// </summary>
    private void ShowLevel(int level)
    {
        if (m_model == null)
            return;
        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
        int cycle = m_model.GetCycle(level);
        string checkPointName = m_model.GetCheckPointNameInCycle(cycle, level);
        m_mapGround.transform.localRotation = GetMapRotationForCheckPoint(checkPointName);
        UpdateCycleCountersForCurrentRotation(cycle);
        ChangeHalf(2, m_cycleCounter_1, level);
        ChangeHalf(1, m_cycleCounter_2, level);
    }

    /// <summary>
    /// Finds the checkpoint in either half and computes the ground rotation that brings it to a
    /// fixed direction. The checkpoint root's local position with x dropped gives its direction in
    /// the drum's YZ plane; FromToRotation turns that onto (0, 31.8, 13.4), applied after the
    /// initial rotation along with a 1° tilt about X. With no name or no match the current rotation
    /// is returned, so the map stays put.
    /// </summary>
    private Quaternion GetMapRotationForCheckPoint(string checkPointName)
    {
        Quaternion rotation = m_mapGround.transform.localRotation;
        GameObject checkPoint = null;
        if (checkPointName != null)
        {
            checkPoint = m_halfMaps[0].GetCheckPoint(checkPointName);
            if (checkPoint == null)
                checkPoint = m_halfMaps[1].GetCheckPoint(checkPointName);
        }
        if (checkPoint != null)
        {
            Vector3 fromDirection = checkPoint.transform.parent.localPosition;
            fromDirection.x = 0f;
            Quaternion q1 = Quaternion.FromToRotation(fromDirection, new Vector3(0f, 31.8f, 13.4f));
            Quaternion q2 = Quaternion.AngleAxis(1f, Vector3.right);
            Quaternion endOrientation = m_initialRotation * q1 * q2;
            rotation = endOrientation;
        }
        return rotation;
    }

    /// <summary>
    /// Spins the map with a tween from its present place to the current level's checkpoint. Half
    /// laps are computed three times: from lap 1 at the start, for the target rotation halfway
    /// through, and for the reached rotation at the end, each after resetting the half cycles to
    /// -1. Labels refresh periodically while it turns.
    /// </summary>
    private void AnimateToCurrent()
    {
        if (m_model == null)
            return;
        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
        GameObject checkPointToMove = null;
        m_model.ValidateCurrentBoard();
        int level = m_model.GetCurrentLevelNum();
        int cycle = m_model.GetCycle(level);
        // Counts start from lap 1 at the present rotation.
        UpdateCycleCountersForCurrentRotation(1);
        ChangeHalf(2, m_cycleCounter_1, level);
        ChangeHalf(1, m_cycleCounter_2, level);
        string targetPointName = m_model.GetCurrentCheckpoint(cycle);
        if (targetPointName != null)
        {
            checkPointToMove = m_halfMaps[0].GetCheckPoint(targetPointName);
            if (checkPointToMove == null)
                checkPointToMove = m_halfMaps[1].GetCheckPoint(targetPointName);
        }
        if (checkPointToMove != null)
        {
            Vector3 fromDirection = checkPointToMove.transform.parent.localPosition;
            fromDirection.x = 0f;
            Quaternion q1 = Quaternion.FromToRotation(fromDirection, new Vector3(0f, 31.8f, 13.4f));

            m_state = MapState.AnimateToCurrent;
            CommonSpace.instance.isMapAnimateToCurrent = true;
            RepeatShowNearbyLevelNames();
            Quaternion q2 = Quaternion.AngleAxis(1f, Vector3.right);
            Quaternion targetMapRotation = m_initialRotation * q1 * q2;

            // Up vectors give pitch angles for both rotations; only their difference is used.
            Vector3 fromV = m_mapGround.transform.localRotation * Vector3.up;
            Vector3 toV = targetMapRotation * Vector3.up;
            float angleFrom = Mathf.Atan2(fromV.y, fromV.z) * Mathf.Rad2Deg;
            float angleTo = Mathf.Atan2(toV.y, toV.z) * Mathf.Rad2Deg;
            // Delta is never positive, so the spin always goes the same way, with one extra full
            // turn per lap after the first. Example: from 10° to 40° DeltaAngle gives 30, which
            // becomes -330; for lap 3 a further -720 makes -1050.
            float delta = Mathf.DeltaAngle(angleFrom, angleTo);
            if (delta > 0f)
                delta -= 360f;
            if (cycle > 1)
                delta -= 360 * (cycle - 1);
            ShowDust(false);
            bool isClockWise = false;
            // Four seconds per full turn, at least one second: -1050° gives 1050 / 360 × 4 ≈ 11.7
            // s.
            float time = Mathf.Max(1f, Mathf.Abs(delta / 360f) * AUTO_ROTATION_ANGULAR_VELOCITY);
            LeanTween.rotateAround(m_mapGround, Vector3.right, delta, time)
                .setEase(LeanTweenType.easeInOutExpo)
                .setOnComplete((x) =>
                {
                    m_halfMaps[0].cycle = -1;
                    m_halfMaps[1].cycle = -1;
                    UpdateCycleCountersForCurrentRotation(cycle);
                    m_model.ValidateCurrentBoard();
                    level = m_model.GetCurrentLevelNum();
                    ChangeHalf(1, m_cycleCounter_2, level);
                    ChangeHalf(2, m_cycleCounter_1, level);
                    StopRepeatShowNearbyLevelNames();
                    CommonSpace.instance.isMapAnimateToCurrent = false;
                    m_state = MapState.StartRoll;
                    ShowDust(true);
                    m_isNeedRotateToCurrent = false;
                });
            // Halfway through, if the tween is still running, the halves are repainted as they
            // will look at the target, so the right lap is in place before arrival.
            LeanTween.delayedCall(time * 0.5f, () => {
                if (LeanTween.isTweening(m_mapGround))
                {
                    m_halfMaps[0].cycle = -1;
                    m_halfMaps[1].cycle = -1;
                    UpdateCycleCountersForRotation(targetMapRotation, cycle);
                    m_model.ValidateCurrentBoard();
                    level = m_model.GetCurrentLevelNum();
                    ChangeHalf(1, m_cycleCounter_2, level);
                    ChangeHalf(2, m_cycleCounter_1, level);
                }
            });
        }
    }

    /// <summary>
    /// Only a real change reinitialises the model and repaints via FullUpdateMap.
    /// </summary>
    public void UpdateMode(bool isEditorMode)
    {
        if (m_isEditorMode != isEditorMode)
        {
            m_isEditorMode = isEditorMode;
            FullUpdateMap();
        }
    }

    /// <summary>
    /// Reinitialises the model with the current editor flag and checkpoint names, refreshes the lap
    /// count and forces both halves to repaint at their present laps.
    /// </summary>
    public void FullUpdateMap()
    {
        m_model.Init(m_isEditorMode, m_checkPointNames, m_mapCheckPointNameToIndex);
        UpdateCycleCount();
        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
        m_model.ValidateCurrentBoard();
        int level = m_model.GetCurrentLevelNum();
        ChangeHalf(1, m_cycleCounter_2, level);
        ChangeHalf(2, m_cycleCounter_1, level);
        ShowNearbyLevelNames();
    }

    // for change level menu
    public void ResetState()
    {
        m_state = MapState.StartRoll;
    }

    // for change level menu
    public void ExitCheckPointMenu()
    {
        if (m_state == MapState.EditCheckPointMenu)
            m_state = MapState.StartRoll;
    }

    /// <summary>
    /// Enabling only leaves Disabled, so any other state, such as a running animation, is kept;
    /// disabling overrides any state.
    /// </summary>
    public void EnableMap(bool enable)
    {
        if (enable)
        {
            if (m_state == MapState.Disabled)
                m_state = MapState.StartRoll;
        }
        else
        {
            m_state = MapState.Disabled;
        }
    }

    /// <summary>
    /// Idle state. A press is a hidden corner tap, a press on GUI (ignored), or the start of a drag
    /// or tap on the map. Without a press, leftover inertia keeps turning the map until it decays.
    /// </summary>
    private void StartRoll()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_endVelocity = 0f;
            m_startDrag = false;
            m_startPos = Input.mousePosition;
            m_startTime = Time.time;
            m_velocityPos = m_startPos;
            float factor = ScreenSettings.instance.factor;
            // Mouse y counts from the bottom, so this is a strip 40 × factor pixels high along the
            // top edge.
            if (Settings.isPlayerVersion && m_startPos.y > (ScreenSettings.height - 40f) * factor)
            {
                if (m_startPos.x < 40f * factor)
                {
                    // A series restarts, zeroing the other corner's count, when more than a second
                    // has passed since m_pwdTime, which is set only at a restart; so three taps
                    // must fall within one second of the first.
                    if (Time.time - m_pwdTime > 1f)
                    {
                        m_pwdTime = Time.time;
                        m_pwdCounter = 1;
                        m_codeCounter = 0;
                    }
                    else
                        m_pwdCounter++;
                }
                if (m_startPos.x > (ScreenSettings.width - 40f) * factor)
                {
                    if (Time.time - m_pwdTime > 1f)
                    {
                        m_pwdTime = Time.time;
                        m_pwdCounter = 0;
                        m_codeCounter = 1;
                    }
                    else
                        m_codeCounter++;
                }
            }
            // The third tap in a corner resets both counts, disables the map and opens the
            // matching dialog.
            if (m_pwdCounter >= 3)
            {
                m_pwdCounter = 0;
                m_codeCounter = 0;
                m_state = MapState.Disabled;
                m_mapMenuEvents.ShowPwd();
            }
            else if (m_codeCounter >= 3)
            {
                m_pwdCounter = 0;
                m_codeCounter = 0;
                m_state = MapState.Disabled;
                m_mapMenuEvents.ShowCode();
            }
            else if (!m_mapMenuEvents.ComponentUnderMouse)
            {
                // The press is on the map: remember the rotation for crossing tests, pick a
                // checkpoint under the pointer for a possible tap, and hand over to Roll.
                m_oldCurrentRotation = m_mapGround.transform.localRotation;
                ValidateCheckPoint();
                ShowDust(false);
                m_state = MapState.Roll;
            }
        }
        else if (m_endVelocity != 0f)
        {
            // Inertia decay: each frame the speed moves a fraction t = 2 × deltaTime towards zero.
            // At 60 fps t ≈ 0.033, so the speed shrinks about 3% per frame and stops once below t
            // × 0.1 ≈ 0.0033 degrees per second, when dust and labels are restored.
            m_oldCurrentRotation = m_mapGround.transform.localRotation;
            float t = Time.deltaTime * 2f;
            m_endVelocity = Mathf.Lerp(m_endVelocity, 0f, t);
            if (Mathf.Abs(m_endVelocity) < t * 0.1f)
            {
                ShowDust(true);
                m_endVelocity = 0f;
                // Cancels the periodic label refresh started when the drag began.
                CancelInvoke("ShowNearbyLevelNames");
                ShowNearbyLevelNames();
            }
            else
            {
                RotateMap(m_endVelocity * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Refreshes labels every 0.5 s while the map moves, because their visibility depends on world
    /// position.
    /// </summary>
    private void RepeatShowNearbyLevelNames()
    {
        InvokeRepeating("ShowNearbyLevelNames", 0.5f, 0.5f);
    }

    /// <summary>
    /// Stops the periodic refresh and applies one last update at the final position.
    /// </summary>
    private void StopRepeatShowNearbyLevelNames()
    {
        CancelInvoke("ShowNearbyLevelNames");
        ShowNearbyLevelNames();
    }

    /// <summary>
    /// While the button is held, vertical movement turns the map; on release the press becomes a
    /// tap on the selected checkpoint or a throw with inertia; if the button is neither held nor
    /// just released, the state returns to StartRoll.
    /// </summary>
    private void Roll()
    {
        Vector3 mousePos = Input.mousePosition;
        if (Input.GetMouseButton(0))
        {
            m_endVelocity = 0f;
            // Below 4 × factor pixels the press may still be a tap; past it the selection is
            // dropped, so releasing will not open a level.
            if (!m_startDrag && Mathf.Abs(m_startPos.y - mousePos.y) > 4f * ScreenSettings.instance.factor)
            {
                m_startDrag = true;
                m_selectedCheckPoint = null;
                RepeatShowNearbyLevelNames();
            }
            if (m_startDrag)
            {
                // Restarts the velocity window every 0.3 s so only recent motion counts at
                // release.
                if (Time.time > m_startTime + 0.3f)
                {
                    m_startTime = Time.time;
                    m_velocityPos = mousePos;
                }
                m_oldCurrentRotation = m_mapGround.transform.localRotation;
                // Example: 100 pixels of drag with factor 1 and rotationSpeed 0.05 turns the map
                // 5°; m_startPos.y then moves to the current y, so the next frame applies only new
                // movement.
                float angle = (m_startPos.y - mousePos.y) / ScreenSettings.instance.factor * rotationSpeed;
                RotateMap(angle);
                m_startPos.y = mousePos.y;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            m_startDrag = false;
            // A selection survives only if no drag started, so this release is a tap.
            if (m_selectedCheckPoint != null)
            {
                m_state = MapState.Tap;
                StopRepeatShowNearbyLevelNames();
            }
            else
            {
                // Release speed in degrees per second over the last sample window: 200 pixels in
                // 0.2 s with factor 1 and speed 0.05 gives 50.
                m_endVelocity = (m_velocityPos.y - mousePos.y) / ScreenSettings.instance.factor / (Time.time - m_startTime) * rotationSpeed;
                if (m_endVelocity == 0f)
                {
                    StopRepeatShowNearbyLevelNames();
                    ShowDust(true);
                }
                m_state = MapState.StartRoll;
            }
        }
        else
        {
            m_state = MapState.StartRoll;
        }
    }

    private void UpdateCycleCountersForCurrentRotation(int cycle)
    {
        UpdateCycleCountersForRotation(m_mapGround.transform.localRotation, cycle);
    }

    /// <summary>
    /// Sets every counter to the given lap, then adjusts them from where the rotation sits relative
    /// to the markers, without needing the previous rotation. Within 20° before the end angle
    /// (deltaStop in -20 to 0) and past the start, the end counter moves one lap on, wrapping to 1.
    /// With deltaInit ≤ 0 and delta_1 &gt; 0 half 2 shows the previous lap; otherwise with delta_2
    /// ≤ 0 and deltaInit &gt; 0 half 1 shows the next lap. Values past either end wrap to the
    /// other.
    /// </summary>
    private void UpdateCycleCountersForRotation(Quaternion localRotation, int cycle)
    {
        Vector3 curNormal = localRotation * Vector3.back;
        float angleCurrent = Mathf.Atan2(curNormal.y, curNormal.z) * Mathf.Rad2Deg;

        float delta_1 = Mathf.DeltaAngle(m_angle_1, angleCurrent);
        float delta_2 = Mathf.DeltaAngle(m_angle_2, angleCurrent);
        float deltaInit = Mathf.DeltaAngle(m_angleInit, angleCurrent);
        float deltaStop = Mathf.DeltaAngle(m_angleStop, angleCurrent);
        m_cycleCounter = cycle;
        m_cycleEndCounter = cycle;
        m_cycleCounter_1 = cycle;
        m_cycleCounter_2 = cycle;
        if (Mathf.Abs(deltaStop) < 20f && deltaStop <= 0f && deltaInit > 0f)
        {
            m_cycleEndCounter++;
        }
        if (m_cycleEndCounter > m_cycleCount)
            m_cycleEndCounter = 1;
        if (deltaInit <= 0f && delta_1 > 0f)
        {
            m_cycleCounter_1--;
        }
        else if (delta_2 <= 0f && deltaInit > 0f)
        {
            m_cycleCounter_2++;
        }
        if (m_cycleCounter_1 < 1)
            m_cycleCounter_1 = m_cycleCount;
        if (m_cycleCounter_2 > m_cycleCount)
            m_cycleCounter_2 = 1;
        float up;
    }

    /// <summary>
    /// Paints every checkpoint of both halves with the locked material, ignoring progress.
    /// </summary>
    private void DrawCheckpoints()
    {
        foreach (HalfMap halfMap in m_halfMaps)
        {
            for (int i = 0; i < halfMap.checkPoints.Count; i++)
            {
                GameObject checkPoint = halfMap.checkPoints[i];
                checkPoint.renderer.material = lockedMaterial;
            }
        }
    }

    /// <summary>
    /// Starts the intro spin with labels hidden and all checkpoints painted locked. In
    /// AutoRotation, UpdateHalfCheckpoints does not repaint, so this look lasts until the spin
    /// ends, while ChangeHalf still swaps trees and buildings.
    /// </summary>
    public void StartAutoRotation()
    {
        if (m_state == MapState.AutoRotation)
            return;
        m_autoRotateAngle = 0f;
        HideLevelNums();
        DrawCheckpoints();
        m_oldCurrentRotation = m_mapGround.transform.localRotation;
        m_state = MapState.AutoRotation;
    }

    /// <summary>
    /// Ends the intro. A deferred UpdateMap runs first, with the state set to StartRoll so it is
    /// not deferred again; then labels are shown, the current level is started, and
    /// m_isNeedRotateToCurrent makes the fade snap the map to that level.
    /// </summary>
    public void EndAutoRotation()
    {
        if (m_state == MapState.AutoRotation)
        {
            if (m_needUpdateMap)
            {
                m_needUpdateMap = false;
                m_state = MapState.StartRoll;
                UpdateMap();
            }
            ShowNearbyLevelNames();
            PlayCurrent();
            m_isNeedRotateToCurrent = true;
        }
    }

    /// <summary>
    /// Turns the map 4° per second about world X. Quarter-marker crossings are checked only after
    /// every 10° of turning, with m_oldCurrentRotation held from the last check, so old and new
    /// angles are about 10° apart and a crossing falls inside the 20° window.
    /// </summary>
    private void AutoRotate()
    {
        float angleDegPerTime = AUTO_ROTATION_ANGULAR_VELOCITY;
        float angDeg = Time.deltaTime * angleDegPerTime;
        m_mapGround.transform.Rotate(Vector3.right, angDeg, Space.World);
        m_autoRotateAngle += angDeg;
        if (m_autoRotateAngle < 10f)
        {
            return;
        }
        m_autoRotateAngle = 0f;
        Vector3 curNormal = m_mapGround.transform.localRotation * Vector3.back;
        Vector3 oldNormal = m_oldCurrentRotation * Vector3.back;
        float a = Mathf.Atan2(curNormal.y, curNormal.z) * Mathf.Rad2Deg;
        float b = Mathf.Atan2(oldNormal.y, oldNormal.z) * Mathf.Rad2Deg;

        float d_1  = Mathf.DeltaAngle(m_angle_1, a);
        float d_1_o = Mathf.DeltaAngle(m_angle_1, b);

        float d_2  = Mathf.DeltaAngle(m_angle_2, a);
        float d_2_o = Mathf.DeltaAngle(m_angle_2, b);

        float up;

        int pc1 = m_cycleCounter_1;
        int pc2 = m_cycleCounter_2;
        // Both angles must be within 20° of the marker: DeltaAngle jumps between +180 and -180 on
        // the far side, and that jump would otherwise look like a crossing.
        if (Mathf.Abs(d_1) < 20f && Mathf.Abs(d_1_o) < 20f)
        {
            if (d_1 > 0f && d_1_o <= 0f)
                m_cycleCounter_1--;
            else if (d_1 <= 0f && d_1_o > 0f)
                m_cycleCounter_1++;
        }
        else if (Mathf.Abs(d_2) < 20f && Mathf.Abs(d_2_o) < 20f)
        {
            if (d_2 > 0f && d_2_o <= 0f)
                m_cycleCounter_2--;
            else if (d_2 <= 0f && d_2_o > 0f)
                m_cycleCounter_2++;
        }
        // When one half's lap changes, the other counter is set relative to it, and only the half
        // whose lap changed is repainted.
        if (pc1 != m_cycleCounter_1)
        {
            if (m_cycleCounter_1 > pc1)
                m_cycleCounter_2 = m_cycleCounter_1;
            else
                m_cycleCounter_2 = m_cycleCounter_1 + 1;
            m_model.ValidateCurrentBoard();
            int level = m_model.GetCurrentLevelNum();
            ChangeHalf(2, m_cycleCounter_1, level);
        }
        else if (pc2 != m_cycleCounter_2)
        {
            if (m_cycleCounter_2 > pc2)
                m_cycleCounter_1 = m_cycleCounter_2 - 1;
            else
                m_cycleCounter_1 = m_cycleCounter_2;
            m_model.ValidateCurrentBoard();
            int level = m_model.GetCurrentLevelNum();
            ChangeHalf(1, m_cycleCounter_2, level);
        }
        // Keeps the counters bounded during the endless spin: with 3 laps, 3 and 4 become 0 and 1,
        // and ChangeHalf maps 0 back to lap 3.
        if (m_cycleCounter_1 == m_cycleCount || m_cycleCounter_2 > m_cycleCount)
        {
            m_cycleCounter_1 -= m_cycleCount;
            m_cycleCounter_2 -= m_cycleCount;
        }
        m_oldCurrentRotation = m_mapGround.transform.localRotation;
    }

    /// <summary>
    /// Applies one rotation step and updates the lap counters from marker crossings between the old
    /// and new pitch angle. The start and end markers move m_cycleCounter and m_cycleEndCounter;
    /// going before lap 1 or past the last lap snaps the map to the start or end rotation and stops
    /// the motion. A change of those counters re-derives both half laps and repaints both halves,
    /// and a quarter-marker crossing repaints one half.
    /// </summary>
    private void RotateMap(float angle)
    {
        m_mapGround.transform.Rotate(Vector3.right, angle, Space.World);
        Vector3 curNormal = m_mapGround.transform.localRotation * Vector3.back;
        Vector3 oldNormal = m_oldCurrentRotation * Vector3.back;
        float angleCurrent = Mathf.Atan2(curNormal.y, curNormal.z) * Mathf.Rad2Deg;
        float angleOld = Mathf.Atan2(oldNormal.y, oldNormal.z) * Mathf.Rad2Deg;
        float delta_2 = Mathf.DeltaAngle(m_angleInit, angleCurrent);
        float delta_2_o = Mathf.DeltaAngle(m_angleInit, angleOld);
        float deltaStop = Mathf.DeltaAngle(m_angleStop, angleCurrent);
        float deltaStop_o = Mathf.DeltaAngle(m_angleStop, angleOld);
        float delta_1 = Mathf.DeltaAngle(m_angle_1, angleCurrent);
        float delta_1_o = Mathf.DeltaAngle(m_angle_1, angleOld);
        float delta_3 = Mathf.DeltaAngle(m_angle_2, angleCurrent);
        float delta_3_o = Mathf.DeltaAngle(m_angle_2, angleOld);
        float up;
        int pc = m_cycleCounter;
        int pce = m_cycleEndCounter;
        int pc1 = m_cycleCounter_1;
        int pc2 = m_cycleCounter_2;
        // Each test needs both angles within 20° of its marker, so the ±180° jump of DeltaAngle on
        // the far side is not taken for a crossing; the sign change then gives the direction.
        if (Mathf.Abs(deltaStop) < 20f && Mathf.Abs(deltaStop_o) < 20f)
        {
            if (deltaStop >= 0f && deltaStop_o < 0f)
                m_cycleEndCounter--;
            else if (deltaStop < 0f && deltaStop_o >= 0f)
                m_cycleEndCounter++;
        }
        if (Mathf.Abs(delta_2) < 20f && Mathf.Abs(delta_2_o) < 20f)
        {
            if (delta_2 > 0f && delta_2_o <= 0f)
                m_cycleCounter--;
            else if (delta_2 <= 0f && delta_2_o > 0f)
                m_cycleCounter++;
        }
        if (Mathf.Abs(delta_1) < 20f && Mathf.Abs(delta_1_o) < 20f)
        {
            if (delta_1 > 0f && delta_1_o <= 0f)
                m_cycleCounter_1--;
            else if (delta_1 <= 0f && delta_1_o > 0f)
                m_cycleCounter_1++;
        }
        else if (Mathf.Abs(delta_3) < 20f && Mathf.Abs(delta_3_o) < 20f)
        {
            if (delta_3 > 0f && delta_3_o <= 0f)
                m_cycleCounter_2--;
            else if (delta_3 <= 0f && delta_3_o > 0f)
                m_cycleCounter_2++;
        }
        // Before lap 1: pin to the start rotation, stop inertia and move the drag origin to the
        // pointer, so the next drag frame measures from here.
        if (m_cycleCounter < 1)
        {
            m_cycleCounter = 1;
            m_cycleEndCounter = 1;
            m_mapGround.transform.localRotation = m_initialRotation;
            m_startPos = Input.mousePosition;
            m_endVelocity = 0f;
            ShowDust(true);
        }
        else if (m_cycleEndCounter > m_cycleCount)
        {
            m_cycleEndCounter = m_cycleCount;
            m_cycleCounter = m_cycleCount;
            m_mapGround.transform.localRotation = m_endRotation;
            m_startPos = Input.mousePosition;
            m_endVelocity = 0f;
            ShowDust(true);
        }
        if (pc != m_cycleCounter)
        {
            m_mapMenuEvents.ShowCycle(m_cycleCounter, m_cycleCount);
        }
        // Example: m_cycleCounter rising from 1 to 2 sets half 2 to lap 1 and half 1 to lap 2.
        if (m_cycleCounter != pc || m_cycleEndCounter != pce)
        {
            if (m_cycleCounter > pc)
            {
                m_cycleCounter_1 = m_cycleCounter - 1;
                m_cycleCounter_2 = m_cycleCounter;
            }
            else if (m_cycleCounter < pc)
            {
                m_cycleCounter_1 = m_cycleCounter;
                m_cycleCounter_2 = m_cycleCounter + 1;
            }
            // A change of the end counter overrides the half laps set from m_cycleCounter above.
            if (m_cycleEndCounter > pce)
            {
                m_cycleCounter_1 = m_cycleEndCounter - 1;
                m_cycleCounter_2 = m_cycleEndCounter;
            }
            else if (m_cycleEndCounter < pce)
            {
                m_cycleCounter_1 = m_cycleEndCounter;
                m_cycleCounter_2 = m_cycleEndCounter + 1;
            }
            m_model.ValidateCurrentBoard();
            int level = m_model.GetCurrentLevelNum();
            ChangeHalf(2, m_cycleCounter_1, level);
            ChangeHalf(1, m_cycleCounter_2, level);
        }
        // Quarter marker 1 moves half 2's lap, and half 1 follows so the two laps are equal or one
        // apart.
        if (pc1 != m_cycleCounter_1)
        {
            if (m_cycleCounter_1 > pc1)
                m_cycleCounter_2 = m_cycleCounter_1;
            else
                m_cycleCounter_2 = m_cycleCounter_1 + 1;
            m_model.ValidateCurrentBoard();
            int level = m_model.GetCurrentLevelNum();
            ChangeHalf(2, m_cycleCounter_1, level);
        }
        else if (pc2 != m_cycleCounter_2)
        {
            if (m_cycleCounter_2 > pc2)
                m_cycleCounter_1 = m_cycleCounter_2 - 1;
            else
                m_cycleCounter_1 = m_cycleCounter_2;
            m_model.ValidateCurrentBoard();
            int level = m_model.GetCurrentLevelNum();
            ChangeHalf(1, m_cycleCounter_2, level);
        }
    }

    /// <summary>
    /// Maps a half to a lap, wrapping round: 0 becomes the last lap, m_cycleCount + 1 lap 1 and
    /// m_cycleCount + 2 lap 2 (lap 1 when there is one lap), as a drag can leave the half counters
    /// two laps on from the lap counter.
    /// </summary>
    private void ChangeHalf(int halfNum, int cycleNum, int level)
    {
        if (m_cycleCount > 0)
            cycleNum = ((cycleNum - 1) % m_cycleCount + m_cycleCount) % m_cycleCount + 1;
        // Fails only when m_cycleCount is zero or less, since the wrap above is skipped then.
        if (cycleNum > 0 && cycleNum <= m_cycleCount)
        {
            UpdateHalfCheckpoints(halfNum, cycleNum, level);
            if (m_mapDecorator != null)
            {
                m_mapDecorator.EnableTrees(cycleNum, halfNum);
                m_mapDecorator.EnableBuildings(cycleNum, halfNum);
            }
        }
    }

    /// <summary>
    /// Repaints one half only when its lap changed, and never during the intro spin or the progress
    /// animation; callers reset the half's cycle to -1 when they need a repaint regardless.
    /// </summary>
    private void UpdateHalfCheckpoints(int halfNum, int cycle, int level)
    {
        if (m_isInitialized && m_state != MapState.AutoRotation
            && m_state != MapState.ShowLevelProgress)
        {
            HalfMap halfMap = m_halfMaps[halfNum - 1];
            if (halfMap.cycle != cycle)
            {
                halfMap.cycle = cycle;
                StopAnimateCurrent();
                // CommonSpace.mapResetted is read and cleared here, so only the first half
                // repainted after it was set sees it as true.
                bool isFull = CommonSpace.instance.mapResetted;
                CommonSpace.instance.mapResetted = false;
                // The current checkpoint name is resolved within this half's lap; ShowState
                // compares each checkpoint's name with it and PlaceWizard puts the wizard there.
                string currentCheckPointName = m_model.GetCheckPointNameInCycle(cycle, level);
                for (int i = 0; i < halfMap.checkPoints.Count; i++)
                {
                    GameObject checkPoint = halfMap.checkPoints[i];
                    ShowState(checkPoint, cycle, currentCheckPointName, isFull);
                    ShowLevelData(checkPoint, cycle, level);
                }
                halfMap.PlaceWizard(currentCheckPointName, mapWizardPrefab, mapCurrentEffectPrefab, MapWizardInteractive.Position.random);
            }
        }
    }

    /// <summary>
    /// Opens the level at the wizard's checkpoint through TryOpenLevel, without the press and
    /// release tap checks, unless a GUI element is under the pointer.
    /// </summary>
    public void OnWizardClick(string checkPointName)
    {
        if (!m_mapMenuEvents.ComponentUnderMouse)
        {
            foreach (HalfMap halfMap in m_halfMaps)
            {
                GameObject checkPoint = halfMap.GetCheckPoint(checkPointName);
                if (checkPoint != null)
                {
                    m_selectedCheckPoint = checkPoint;
                    TryOpenLevel();
                    break;
                }
            }
        }
    }

    private void ValidateCheckPoint()
    {
        GameObject obj = GetObjectUnderMouse(Input.mousePosition, tapMaxDistance);
        ValidateCheckPoint(obj);
    }

    /// <summary>
    /// obj is a hit collider whose parent is the checkpoint. In editor mode outside play mode any
    /// valid checkpoint name is selectable; otherwise the checkpoint needs a level in lap
    /// m_cycleCounter that is not after the last level, and the collider must sit below world z -4.
    /// OpenLevel later uses the containing half's lap instead.
    /// </summary>
    private void ValidateCheckPoint(GameObject obj)
    {
        m_selectedCheckPoint = null;
        int levelNum = 0;
        if (obj != null)
        {
            levelNum = m_model.GetLevelNum(m_cycleCounter, obj.transform.parent.name, false);
        }
        if (obj != null
            && ((m_isEditorMode && !m_isEditorPlayMode && m_model.IsValidCheckPoint(obj.transform.parent.name))
            || (levelNum > 0 && !m_model.IsAfterLast(levelNum, 1)
                && obj.transform.position.z < MAX_CLICKABLE_CHECKPOINT_Z)))
        {
            m_selectedCheckPoint = obj.transform.parent.gameObject;
            m_startTapPosition = Input.mousePosition;
        }
    }

    /// <summary>
    /// Casts from the main camera through the screen point, up to maxDistance, returning the first
    /// hit collider's object or null.
    /// </summary>
    private GameObject GetObjectUnderMouse(Vector3 pos, float maxDistance)
    {
        Ray ray = Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, maxDistance)) {
            return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// The edit menu counts as GUI, so taps do not pass through it.
    /// </summary>
    private bool FindGUIUnderMouse()
    {
        return (m_state == MapState.EditCheckPointMenu) || mapEvents.ComponentUnderMouse;
    }

    /// <summary>
    /// Runs on the frame after release. The tap stands only if no GUI is under the pointer, the ray
    /// still hits the same checkpoint and the pointer moved at most 6 × factor pixels since the
    /// press; success moves to OpenLevel, otherwise the state returns to StartRoll.
    /// </summary>
    private void ValidateTap()
    {
        if (!FindGUIUnderMouse())
        {
            GameObject obj = GetObjectUnderMouse(Input.mousePosition, tapMaxDistance);
            if (obj == null || obj.name == null || m_model.IsValidCheckPoint(obj.transform.parent.name) == false
                || m_selectedCheckPoint != obj.transform.parent.gameObject
                || Vector3.Distance(m_startTapPosition, Input.mousePosition) > 6f * ScreenSettings.instance.factor)
                m_selectedCheckPoint = null;
        }
        else
        {
            m_selectedCheckPoint = null;
        }
        if (m_selectedCheckPoint != null)
        {
            m_state = MapState.OpenLevel;
        }
        else
        {
            m_state = MapState.StartRoll;
        }
    }

    /// <summary>
    /// Update calls this every frame while the state is OpenLevel. The coroutine runs up to its
    /// first yield at once; when it clears the selection and waits, the next call finds no
    /// selection and sets StartRoll.
    /// </summary>
    private void TryOpenLevel()
    {
        StartCoroutine(OpenLevel());
    }

    /// <summary>
    /// Punches the selected checkpoint up 0.3 over 1 s from its rest position unless it is already
    /// tweening; if it is the current checkpoint for lap m_cycleCounter, its current animation is
    /// stopped and restarted when the punch ends.
    /// </summary>
    private void EffectSelected()
    {
        GameObject current = null;
        if (m_model.IsCurrent(m_selectedCheckPoint.name, m_cycleCounter))
        {
            current = m_selectedCheckPoint;
            StopAnimateCurrent();
        }
        if (!LeanTween.isTweening(m_selectedCheckPoint))
        {
            m_selectedCheckPoint.transform.localPosition = Vector3.zero;
            LeanTween.moveLocalY(m_selectedCheckPoint, 0.3f, 1f).setEase(LeanTweenType.punch)
                .setOnComplete(x =>
                {
                    if (current != null)
                        AnimateCurrent(current);
                });
        }
    }

    /// <summary>
    /// Lap of the half holding the name; a name in neither half gets half 2's lap.
    /// </summary>
    public int GetCheckPointCycle(string name)
    {
        return m_halfMaps[0].BelongsTo(name) ? m_halfMaps[0].cycle : m_halfMaps[1].cycle;
    }

    /// <summary>
    /// In editor mode outside play mode a selection opens the edit menu. Otherwise the level starts
    /// if lives remain and it is accessible, or if settings make all levels accessible and it
    /// exists. A refused level that would be playable but for zero lives shows the buy-lives
    /// dialog.
    /// </summary>
    IEnumerator OpenLevel()
    {
        if (m_selectedCheckPoint != null)
        {
            string checkPointName = m_selectedCheckPoint.name;
            int cycle = GetCheckPointCycle(checkPointName);
            int levelNum = m_model.GetLevelNum(cycle, checkPointName, true);
            if (m_isEditorMode && !m_isEditorPlayMode)
            {
                EffectSelected();
                CommonSpace.instance.audioSound.Beep();
                m_selectedCheckPoint = null;
                m_state = MapState.EditCheckPointMenu;
                m_mapGUI.ShowEditCheckPointMenu(cycle, checkPointName);
                m_mapMenuEvents.ShowEditCheckPointMenu(cycle, checkPointName);
            }
            else if ((checkPointName != null && m_livesSystem.lives > 0 && m_model.IsLevelAccessible(levelNum))
                || (Settings.instance.isAllLevelsAccessible && checkPointName != null
                    && m_model.IsLevelExists(levelNum)))
            {
                EffectSelected();
                CommonSpace.instance.audioSound.MapCheckPoint();
                m_selectedCheckPoint = null;
                // Waits 1.1 s, longer than the 1 s punch in EffectSelected, before Play.
                yield return new WaitForSeconds(1.1f);
                Play(levelNum);
            }
            else
            {
                m_state = MapState.StartRoll;
                if (m_selectedCheckPoint != null && m_livesSystem.lives == 0)
                {
                    if (m_model.IsLevelAccessible(levelNum)
                        || (checkPointName != null && Settings.instance.isAllLevelsAccessible
                            && m_model.IsLevelExists(levelNum)))
                    {
                        ShowBuyLivesDialog();
                    }
                }
                m_selectedCheckPoint = null;
            }
        }
        else
        {
            m_state = MapState.StartRoll;
            m_selectedCheckPoint = null;
        }
    }

    /// <summary>
    /// Asks the model about the full name of the level's variant at index.
    /// </summary>
    bool HasTutorial(int levelNum, int index)
    {
        return m_model.HasTutorial(m_model.GetLevelFullName(levelNum, index));
    }

    /// <summary>
    /// Disables the map only if the dialog is shown; its callback enables the map again.
    /// </summary>
    void ShowBuyLivesDialog()
    {
        if (m_mapMenuEvents.dfLivesSystem.ShowBuyDialogOnMap(true, () => { EnableMap(true); }))
            EnableMap(false);
    }

    /// <summary>
    /// Ignored during the spin to the current level and the progress animation; without lives it
    /// offers the buy-lives dialog instead.
    /// </summary>
    public void PlayCurrent()
    {
        if (m_state == MapState.AnimateToCurrent || m_state == MapState.ShowLevelProgress)
            return;
        if (m_livesSystem.lives > 0)
        {
            CommonSpace.instance.audioSound.MapCheckPoint();
            m_selectedCheckPoint = null;
            Play(m_model.GetCurrentLevelNum());
        }
        else
        {
            ShowBuyLivesDialog();
        }
    }

    /// <summary>
    /// Starts levelNum and returns whether a start began. Refused during a fade or the two map
    /// animations. A saved game for the same board resumes through ShowGame; otherwise board data
    /// is loaded and a new game starts through StartNewGame after the fade. A level whose board
    /// data cannot be loaded is marked passed and Play moves on to the next number.
    /// </summary>
    public bool Play(int levelNum)
    {
        if (MenuController.instance.fader.isTransition || m_state == MapState.AnimateToCurrent
            || m_state == MapState.ShowLevelProgress)
        {
            return false;
        }
        bool result = false;

        int currentLevel = m_model.GetCurrentLevelNum();
        bool isCurrent = (levelNum == currentLevel);
        bool isPassed = (levelNum < currentLevel);
        bool isStartLost = (isCurrent && Backup.instance.currLostLevelNum == levelNum);
        // A level can have several full names; with no names the list holds a single null.
        IList<string> allLevelNames = m_model.GetAllLevelFullNames(levelNum) ?? new string[] { null };
        int index = 0;
        // The second variant is used when replaying a passed level or restarting the current one
        // after a loss. Example: current level 8 and levelNum 5 is passed, so index 1 is used if
        // level 5 has two names.
        if (allLevelNames.Count > 1)
        {
            if (isStartLost || isPassed)
                index = 1;
        }
        string levelName = allLevelNames[index];

        // Returns the map to idle before starting, whatever state it was in.
        m_state = MapState.StartRoll;
        GameType gameType;
        GameKind gameKind;
        string levelDataName = MapModel.ParseLevelFullName(levelName, out gameType, out gameKind);
        if (levelDataName != null)
        {
            GameData customGameData = Settings.instance.mapGameData;
            customGameData.levelNum = levelNum;
            customGameData.SetGameTypeKind(gameType, gameKind);
            // Resumes only when a saved game loads and belongs to the same full level name; a save
            // of another variant leads to a new game.
            if (!Settings.instance.LoadSavedGame(levelDataName, true)
                || customGameData.boardData.fullName != levelName)
            {
                BoardDataFile boardData = GetBoardDataFile(gameType, gameKind, levelDataName);
                if (boardData == null) // only this level not available, try next one
                {
                    // The skipped level is recorded as passed in the matching progress, editor or
                    // normal, then the model revalidates and the next level is tried.
                    if (m_isEditorMode)
                    {
                        if (Backup.instance.passedEditLevel < levelNum)
                            Backup.instance.passedEditLevel = levelNum;
                    }
                    else
                    {
                        if (Backup.instance.passedLevel < levelNum)
                            Backup.instance.passedLevel = levelNum;
                    }
                    m_model.ValidateCurrentBoard();
                    return Play(levelNum + 1);
                }
                if (boardData != null)
                {
                    customGameData.StartBoard(boardData, boardData.boardData, null);
                    MenuController.instance.fader.FadeOut(StartNewGame);
                    result = true;
                }
            }
            else
            {
                MenuController.instance.fader.FadeOut(ShowGame);
                result = true;
            }
        }
        else
        {
            m_mapMenuEvents.ShowEnding();
        }
        if (result && Settings.isPlayerVersion)
        {
            CommonSpace.instance.backOffice.GameAnaliticsFirstStartPlay();
        }
        return result;
    }

    /// <summary>
    /// Runs after the fade-out; snaps the map to the current level first if the intro asked for it.
    /// </summary>
    private void StartNewGame()
    {
        if (m_isNeedRotateToCurrent)
            ShowCurrent();
        MenuController.instance.ShowGame(true, true);
    }

    private void ShowGame()
    {
        if (m_isNeedRotateToCurrent)
            ShowCurrent();
        MenuController.instance.ShowGame(false, true);
    }

    /// <summary>
    /// Editor mode reads through BoardDataFile and the game through BoardDataAsset; null when there
    /// is no name or loading fails.
    /// </summary>
    private BoardDataFile GetBoardDataFile(GameType type, GameKind kind, string levelName)
    {
        if (levelName != null)
        {
            BoardDataFile result = null;
            if (m_isEditorMode)
                result = new BoardDataFile(type, kind);
            else
                result = new BoardDataAsset(type, kind);
            if (result.LoadBoardData(levelName))
                return result;
        }
        return null;
    }

    /// <summary>
    /// Collects valid checkpoint names from the ground's children. The index stored per name
    /// follows hierarchy order among valid children, while the list is then sorted by
    /// CheckPointComparer, so the two orders can differ. A duplicate name throws ArgumentException.
    /// </summary>
    private void GetAllCheckPointNames()
    {
        int childCount = m_mapGround.transform.childCount;
        m_checkPointNames = new List<string>(childCount);
        m_mapCheckPointNameToIndex = new Dictionary<string, int>(childCount);
        int index = 0;
        for (int i = 0; i < childCount; i++)
        {
            Transform step = m_mapGround.transform.GetChild(i);
            string name = step.name;
            if (m_model.IsValidCheckPoint(name))
            {
                m_checkPointNames.Add(name);
                if (m_mapCheckPointNameToIndex.ContainsKey(name))
                    throw new System.ArgumentException(string.Format("check point name {0} already in use!", name));
                m_mapCheckPointNameToIndex[name] = index;
                index++;
            }
        }
        ((List<string>)m_checkPointNames).Sort(new CheckPointComparer());
    }

    /// <summary>
    /// Swaps each checkpoint marker under the ground for a prefab instance. Markers are collected
    /// first because the loop below adds children to the ground and detaches markers, which would
    /// shift child indices. Each replacement gets an empty root at the marker's pose, whose local
    /// position GetMapRotationForCheckPoint reads, the prefab named like the marker at the root's
    /// origin, and a collider child.
    /// </summary>
    private void InitAllCheckPoints()
    {
        int childCount = m_mapGround.transform.childCount;
        IList<Transform> checkPoints = new List<Transform>(childCount);
        for (int i = 0; i < childCount; i++)
        {
            Transform step = m_mapGround.transform.GetChild(i);
            string name = step.name;
            if (m_model.IsValidCheckPoint(name))
            {
                checkPoints.Add(step);
            }
        }
        foreach (Transform step in checkPoints)
        {
            GameObject root = new GameObject();
            root.transform.parent = step.parent;
            root.transform.position = step.position;
            root.transform.rotation = step.rotation;
            GameObject obj = Instantiate(checkPointPrefab) as GameObject;
            obj.transform.parent = root.transform;
            obj.name = step.name;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            m_checkPoints.Add(obj);
            GameObject colliderObj = Instantiate(checkPointColliderPrefab) as GameObject;
            colliderObj.transform.parent = obj.transform;
            colliderObj.transform.localPosition = Vector3.zero;
            // Detached before Destroy so the marker leaves the hierarchy now, as Destroy only
            // takes effect at the end of the frame.
            step.parent = null;
            Destroy(step.gameObject);
        }
    }

    /// <summary>
    /// The current checkpoint gets currentMaterial and its animation; the others are unlocked or
    /// locked, with separate materials for road checkpoints.
    /// </summary>
    private void ShowState(GameObject obj, int cycle, string currentCheckPointName, bool isFull)
    {
        string checkPointName = obj.name;
        if (currentCheckPointName == checkPointName)
        {
            obj.renderer.material = currentMaterial;
            AnimateCurrent(obj);
        }
        else
        {
            bool isRoad = m_model.IsValidRoad(checkPointName);
            bool isUnlocked = m_model.IsUnlocked(checkPointName, cycle, isRoad);
            if (isUnlocked)
                obj.renderer.material = isRoad ? unlockedRoadMaterial : unlockedMaterial;
            else
                obj.renderer.material = isRoad ? lockedRoadMaterial : lockedMaterial;
        }
    }

    /// <summary>
    /// Fills a checkpoint's number and name labels and its stars, reusing existing child objects
    /// and creating them only when there is something to show. lastLevel is the current level
    /// number, passed through to ShowRubies.
    /// </summary>
    private void ShowLevelData(GameObject checkPoint, int cycle, int lastLevel)
    {
        IList<string> levelFullNames = m_model.GetAllLevelFullNames(cycle, checkPoint.name);
        int levelNum = m_model.GetLevelNum(cycle, checkPoint.name, false);
        bool[] hasTutor = null;
        if (levelFullNames != null)
        {
            hasTutor = new bool[levelFullNames.Count];
            for (int index = 0; index < levelFullNames.Count; index++)
            {
                hasTutor[index] = m_model.HasTutorial(levelFullNames[index]);
            }
        }
        if (levelNumPrefab != null)
        {
            string childName = "LevelNum";
            Transform childTransform = checkPoint.transform.FindChild(childName);
            GameObject child = null;
            if (childTransform != null)
            {
                child = childTransform.gameObject;
                // Blank when the checkpoint has no level, or in the player version when it has no
                // level names; three-digit numbers use a smaller size.
                string numText = (levelNum > 0) ? levelNum.ToString() : " ";
                if (Settings.isPlayerVersion && levelFullNames == null)
                {
                    numText = " ";
                }
                TextMesh tm = child.GetComponent<TextMesh>();
                tm.text = numText;
                tm.characterSize = levelNum < 100 ? 0.1f : 0.08f;
            }
            else if (levelNum > 0)
            {
                const float angle1 = 90f;
                child = Instantiate(levelNumPrefab) as GameObject;
                child.name = childName;
                TextMesh tm = child.GetComponent<TextMesh>();
                child.transform.parent = checkPoint.transform;
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.Translate(new Vector3(0f, 0.12f, 0f), Space.World);
                child.transform.Rotate(new Vector3(angle1, 180f, 0f), Space.World);
                string numText = (levelNum > 0) ? levelNum.ToString() : " ";
                if (Settings.isPlayerVersion && levelFullNames == null)
                {
                    numText = " ";
                }
                tm.text = numText;
                tm.characterSize = levelNum < 100 ? 0.1f : 0.08f;
            }
        }

        if (levelNamePrefab != null)
        {
            string childName = "LevelName";
            Transform childTransform = checkPoint.transform.FindChild(childName);
            GameObject child = null;
            if (childTransform != null)
            {
                child = childTransform.gameObject;
                child.GetComponent<TextMesh>().text = ConstructLevelNameForCheckPoint(levelFullNames, hasTutor);
                // The player version keeps the name hidden here; ShowNearbyLevelNames may enable
                // it later.
                if (Settings.isPlayerVersion)
                {
                    child.renderer.enabled = false;
                }
            }
            else if (levelFullNames != null)
            {
                child = Instantiate(levelNamePrefab) as GameObject;
                child.name = childName;
                TextMesh tm = child.GetComponent<TextMesh>();
                tm.characterSize = 0.14f;
                tm.color = Color.white;
                // Shifts the name sideways: a checkpoint more than 1.2 from the centre is pulled
                // 1.2 towards it, and the label moves by minus the result. Example: x = 2 gives a
                // shift of -0.8, x = 0.5 a shift of -0.5.
                float posX = checkPoint.transform.localPosition.x;
                float x = 1.2f;
                if (posX > x)
                    posX -= x;
                else if (posX < -x)
                    posX += x;
                child.transform.parent = checkPoint.transform;
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.Translate(new Vector3(-posX, 0f, 0.5f), Space.World);
                child.transform.Rotate(new Vector3(30f, 180f, 15f), Space.World);
                tm.text = ConstructLevelNameForCheckPoint(levelFullNames, hasTutor);
                if (Settings.isPlayerVersion)
                {
                    child.renderer.enabled = false;
                }
            }
        }

        ShowRubies(cycle, checkPoint, lastLevel);
    }

    /// <summary>
    /// Joins the names with a newline and '&gt;' before each one after the first, prefixing
    /// '&lt;T&gt;' where a tutorial exists. Example: names a and b with a tutorial only on b give
    /// a, newline, then '&gt;&lt;T&gt;b'. hasTutor is built from the same list in ShowLevelData, so
    /// the lengths match.
    /// </summary>
    private string ConstructLevelNameForCheckPoint(IList<string> levelFullNames, bool[] hasTutor)
    {
        if (levelFullNames == null)
            return " ";
        StringBuilder builder = new StringBuilder();
        for (int ind = 0; ind < levelFullNames.Count; ind++)
        {
            if (ind > 0)
            {
                builder.Append("\n>");
            }
            if (hasTutor[ind])
            {
                builder.Append("<T>");
            }
            builder.Append(levelFullNames[ind]);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Stars count only for a real level up to the current one outside editor mode; otherwise an
    /// existing stars object is given 100 stars and 0 rubies, and none is created.
    /// </summary>
    private void ShowRubies(int cycle, GameObject checkPoint, int lastLevel)
    {
        if (levelStarsPrefab == null)
            return;
        int levelNum = m_model.GetLevelNum(cycle, checkPoint.name, false);
        bool available = levelNum > 0 && levelNum <= lastLevel && !m_isEditorMode;
        int starsCount = available ? CommonSpace.instance.levelsRubySystem.GetStarsForLevel(levelNum) : 100;
        int rubiesCount = available ? CommonSpace.instance.levelsRubySystem.GetMaxRubies(levelNum) : 0;
        string childName = "LevelStars";
        Transform childTransform = checkPoint.transform.FindChild(childName);
        if (childTransform != null)
        {
            childTransform.GetComponent<LevelStars>().ShowStars(starsCount, rubiesCount);
        }
        else if (available)
        {
            MakeLevelStarsObject(checkPoint.transform, childName).GetComponent<LevelStars>().ShowStars(starsCount, rubiesCount);
        }
    }

    /// <summary>
    /// Places the stars 0.1 up and 0.4 along z in world space from the checkpoint, with the same
    /// world rotation as a new number label.
    /// </summary>
    private GameObject MakeLevelStarsObject(Transform checkPoint, string starsObjectName)
    {
        const float angle1 = 90f;
        GameObject osbj = Instantiate(levelStarsPrefab) as GameObject;
        osbj.name = starsObjectName;
        osbj.transform.parent = checkPoint;
        osbj.transform.localPosition = Vector3.zero;
        osbj.transform.localRotation = Quaternion.identity;
        osbj.transform.Translate(new Vector3(0f, 0.1f, 0.4f), Space.World);
        osbj.transform.Rotate(new Vector3(angle1, 180f, 0f), Space.World);
        return osbj;
    }

    /// <summary>
    /// Cancels and forgets the current-checkpoint tween; any exception from cancelling is
    /// swallowed, so the repaint continues.
    /// </summary>
    private void StopAnimateCurrent()
    {
        try
        {
            if (m_currentAnimationTween != null)
            {
                m_currentAnimationTween.cancel();
                m_currentAnimationTween = null;
            }
        }
        catch
        {
        }
    }

    private void AnimateCurrent(GameObject obj)
    {
    }

    /// <summary>
    /// Animates the move from startLevel to the model's current level. After 0.5 s the map turns
    /// over 2 s to face the new checkpoint, the wizard moves there, and an effect arcs from the old
    /// checkpoint to the new one. When the turn ends the halves are repainted for the new level,
    /// and either the level starts on its own or input resumes.
    /// </summary>
    private void ShowLevelProgress(int startLevel)
    {
        if (m_model == null)
        {
            CommonSpace.instance.isMapShowProgress = false;
            return;
        }
        int cycle = m_model.GetCycle(startLevel);
        string checkPointName = m_model.GetCheckPointNameInCycle(cycle, startLevel);
        GameObject currentCheckPoint = m_halfMaps[0].GetCheckPoint(checkPointName);
        if (currentCheckPoint == null)
            currentCheckPoint = m_halfMaps[1].GetCheckPoint(checkPointName);
        m_model.ValidateCurrentBoard();
        int targetLevel = m_model.GetCurrentLevelNum();
        cycle = m_model.GetCycle(targetLevel);
        string targetCheckPointName = m_model.GetCheckPointNameInCycle(cycle, targetLevel);
        Quaternion mapOrientation = GetMapRotationForCheckPoint(targetCheckPointName);
        float timeMove = 0.5f;
        float timeMap = 2f;
        GameObject checkPointToMove = m_halfMaps[0].GetCheckPoint(targetCheckPointName);
        if (checkPointToMove == null)
            checkPointToMove = m_halfMaps[1].GetCheckPoint(targetCheckPointName);
        GameObject wizard = m_halfMaps[0].wizard;
        MapWizardInteractive.Position wizardPos = MapWizardInteractive.Position.random;
        if (wizard == null)
            wizard = m_halfMaps[1].wizard;
        if (wizard != null)
        {
            wizardPos = wizard.GetComponentInChildren<MapWizardInteractive>().position;
            if (checkPointToMove != null)
            {
                wizard.transform.parent = checkPointToMove.transform.parent;
                LeanTween.moveLocal(wizard, checkPointToMove.transform.localPosition, timeMap)
                    .setDelay(timeMove)
                    .setEase(LeanTweenType.easeInOutQuad);
            }
        }
        if (currentCheckPoint != null && checkPointToMove != null && mapProgressEffectPrefab != null)
        {
            // Created at the old checkpoint's world pose, then parented under the target root, so
            // both ends of its path are in the same local space.
            GameObject fx = Instantiate(mapProgressEffectPrefab,
                currentCheckPoint.transform.position, currentCheckPoint.transform.rotation) as GameObject;
            fx.transform.parent = checkPointToMove.transform.parent;
            Vector3 fromPosition = fx.transform.localPosition;
            Vector3 toPosition = checkPointToMove.transform.localPosition;
            // Both middle points sit 2 units above the midpoint, lifting the path into an arc.
            Vector3 mid1 = Vector3.Lerp(fromPosition, toPosition, 0.5f);
            mid1.y += 2f;
            Vector3 mid2 = Vector3.Lerp(fromPosition, toPosition, 0.5f);
            mid2.y += 2f;
            Vector3[] targets = new Vector3[]
            {
                fromPosition,
                mid1,
                mid2,
                toPosition
            };
            LeanTween.moveLocal(fx, targets, timeMap + 0.1f)
                .setOnComplete((x) =>
                {
                    // At the end only the two named systems play and the rest stop; the effect is
                    // destroyed after 3 s.
                    ParticleSystem[] systems = fx.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem ps in systems)
                    {
                        if (ps.name == "fx_lvl_advance_explode" || ps.name == "fx_lvl_advance_blast")
                        {
                            ps.Play();
                        }
                        else
                        {
                            ps.Stop();
                        }
                    }
                    Destroy(fx, 3f);
                });
        }
            // Tweens the Euler angles towards the orientation computed by
            // GetMapRotationForCheckPoint.
            LeanTween.rotateLocal(m_mapGround, mapOrientation.eulerAngles, timeMap)
                .setDelay(timeMove)
                .setEase(LeanTweenType.easeInOutQuad)
                .setOnComplete((x) => 
                {
                    // Leaving ShowLevelProgress first lets UpdateHalfCheckpoints repaint; cycle
                    // here is the target level's lap, assigned before the tween started.
                    m_state = MapState.Disabled;
                    UpdateCycleCountersForCurrentRotation(cycle);
                    m_halfMaps[0].cycle = -1;
                    m_halfMaps[1].cycle = -1;
                    ChangeHalf(2, m_cycleCounter_1, targetLevel);
                    ChangeHalf(1, m_cycleCounter_2, targetLevel);
                    wizard = m_halfMaps[0].wizard;
                    if (wizard == null)
                        wizard = m_halfMaps[1].wizard;
                    if (wizard != null)
                    {
                        // Restores the wizard position setting saved before the move, since the
                        // repaint calls PlaceWizard with a random position.
                        wizard.GetComponentInChildren<MapWizardInteractive>().SetPosition(wizardPos);
                    }
                    // With auto-play the state stays Disabled and the current level starts a
                    // second later; PlayCurrent is not blocked by Disabled.
                    if (CommonSpace.instance.mapAutoPlay)
                    {
                        CommonSpace.instance.mapAutoPlay = false;
                        LeanTween.delayedCall(1f, PlayCurrent);
                    }
                    else
                    {
                        m_state = MapState.StartRoll;
                        CommonSpace.instance.regularGifts.TryPresentRegularGift();
        
                        // StartRoll is set again only if the state is not Disabled, so a Disabled
                        // state left after the gift call is kept.
                        if (m_state != MapState.Disabled)
                            m_state = MapState.StartRoll;
                    }
                    CommonSpace.instance.isMapShowProgress = false;
                });
    }

}
