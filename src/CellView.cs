/*
 * Draws one board cell and turns pointer input on it into game actions. SetModel binds a CellModel
 * once, and each Draw method then compares model flags with the child objects it owns, creating or
 * destroying prefabs at fixed z depths; ModelChanged reruns the whole pass. Every cell runs its
 * own Update, and the cells coordinate through shared fields on BoardCells (touched cell, selected
 * flag, drop-handled flag, dragged cell). One cell claims a press, any cell under the ball or
 * pointer accepts the release, and an end-of-frame coroutine resets the drag if no cell did.
 * Clicks are routed by game state to ball selection, moves, inventory tools, tutorial steps or
 * help text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CellView : MonoBehaviour
{
	/// <summary>
	/// Most visuals check their prefab for null and draw nothing when it is unset.
	/// </summary>
	public GameObject	flagPrefab;
	public GameObject	spawnPointPrefab;
	public GameObject	monsterSpawnPointPrefab;
	public GameObject	plateSpawnPointPrefab;
	public GameObject	platePrefab;
	public GameObject	plateParticleSystemPrefab;
	public GameObject	plateCollectEffectPrefab;
	public GameObject	clickEffectPrefab;
	public GameObject	burningCellPrefab;
	public GameObject	burningCellCoverPrefab;
	public GameObject	lockingCellPrefab;
	public GameObject	lockingCellCoverPrefab;
	public GameObject	highlightPrefab;
	public GameObject	highlightShapePrefab;
	public GameObject	highlightShapeEffectPrefab;
	public GameObject	highlightShapeLongEffectPrefab;
	public GameObject	highlightComboShapeEffectPrefab;
	public GameObject	highlightCountedShapeEffectPrefab;
	public GameObject	highlightDelayedShapeEffectPrefab;
	public GameObject	groundPrefab;
	public GameObject	directionPrefab;
	public GameObject	shotUpPrefab;
	public GameObject	swirlPrefab;
	public GameObject	swirlBlastPrefab;
	public GameObject	crossLightningPrefab;
	public GameObject	tutorSourcePrefab;
	public GameObject	tutorTargetPrefab;

	/// <summary>
	/// Cell footprint in world units. SetColliderSize scales it for the box collider, and
	/// GetViewportPosFor uses half of it to place wall markers when no wall view exists.
	/// </summary>
	public float	width = 1.5f;
	public float	height = 1.5f;

	private const float	HIGHLIGHT_SHAPE_TIME = 3.0f;
	private const float	CLICK_INTERVAL = 0.5f;
	/// <summary>
	/// Z offsets of child objects relative to the cell. Going by the notes on the plate and
	/// highlight, a smaller value draws over a larger one, so the click effect at -4 is frontmost
	/// and the ground at 0.75 is backmost.
	/// </summary>
	private const float LAYER_CLICK_EFFECT = -4.0f;
	private const float LAYER_HIGHLIGHT_SHAPE = -2.041f;
	private const float LAYER_SWIRL_EFFECT = -1.2f;
	private const float LAYER_BURNING_COVER = -1.0f;
	private const float LAYER_LOCKING_COVER = -1.0f;
	private const float LAYER_FLAG = -1.0f;
	private const float LAYER_HIGHLIGHT_SHAPE_LONG = -0.3f;
	private const float LAYER_PLATE = -0.100f;		// plate over walls
	private const float LAYER_HIGHLIGHT = -0.04f;	// highlight must be over cell base
	private const float LAYER_DRAG_HIGHLIGHT = 0.0f;
	private const float LAYER_CROSSLIGHTNING = 0.03f;
	private const float LAYER_SWIRL = 0.03f;
	private const float LAYER_SHOT = 0.05f;
	private const float LAYER_SPAWN_POINT = 0.25f;
	private const float LAYER_BURNING = 0.26f;
	private const float LAYER_LOCKING = 0.26f;
	private const float LAYER_DIRECTION = 0.35f;
	private const float LAYER_DECOR_RARE = 0.50f;
	private const float LAYER_DECOR_MAIN = 0.55f;
	private const float LAYER_CELL_BASE = 0.6f;		// floor tile
	private const float LAYER_GROUND = 0.75f;		// stones
	
	/// <summary>
	/// Added to the pointer's world position while dragging, so the dragged point sits 0.8 units
	/// above the finger. m_ballShift lifts the ball view a further 0.4, and IsBallOnThisCell
	/// subtracts it again to test the same point that ShowDragHighlight uses.
	/// </summary>
	private Vector3		m_shift = new Vector3(0, 0.8f, 0);
	private Vector3		m_ballShift = new Vector3(0, 0.4f, 0);

	private CellModel		m_model;
	private GameController	m_gameController;
	private BoardBalls		m_boardBalls;
	private BoardCells		m_boardCells;
	
	private GameObject	m_baseView;
	private GameObject	m_mainDecorView;
	private GameObject	m_rareDecorView;

	/// <summary>
	/// Counts bomb highlights started from this cell. HighlightForBomb acts only at zero and raises
	/// it to one, UnhighlightForBomb lowers it, and Unhighlight uses a positive value to also clear
	/// the neighbours.
	/// </summary>
	private int	m_highlightedForBomb;

	private GameObject	m_flag;
	private GameObject	m_spawnPoint;
	private GameObject	m_plate;
	
	private GameObject	m_tutorSource;
	private GameObject	m_tutorTarget;
	
	private GameObject	m_burningCell;
	private GameObject	m_burningCellCover;
	private GameObject	m_lockingCell;
	private GameObject	m_lockingCellCover;
	private GameObject	m_highlight;
	private GameObject	m_highlightShape;
	private GameObject	m_ground;
	private GameObject	m_direction;
	/// <summary>
	/// One slot per direction, indexed 0 to 3 in the same order DrawDirection uses (top, right,
	/// bottom, left); null means no shot is shown that way.
	/// </summary>
	private GameObject[] m_shots = new GameObject[4];
	private GameObject	m_swirl;
	private GameObject	m_crossLightning;
	private GameObject	m_highlightShapeLong;

	protected Color		m_highlightColor;

	/// <summary>
	/// Track whether this cell currently shows the shared tutorial arrow or circles, so repeated
	/// show or hide calls do nothing and OnDestroy knows whether to hide it.
	/// </summary>
	private bool		m_isTutorSource;
	private bool		m_isTutorTarget;
	
	/// <summary>
	/// Unscaled time of the last accepted click, used for the CLICK_INTERVAL debounce in
	/// OnCellClick.
	/// </summary>
	private float		m_lastClickTime;

	/// <summary>
	/// World point where the current press began; the held-button branch of Update measures drag
	/// distance from it.
	/// </summary>
	private Vector3		m_mouseDownPos;

	private float		m_highlightTime;
	/// <summary>
	/// Countdown that throttles ShowDragHighlight to one ray test per 0.1 seconds.
	/// </summary>
	private float		m_dragHighlightTime;

	void Awake()
	{
		// Board references are fetched once here, so CommonSpace and its game controller must
		// exist before any cell is created.
		m_gameController = CommonSpace.instance.gameController;
		m_boardBalls = CommonSpace.instance.gameController.boardBalls;
		m_boardCells = m_boardBalls.boardCells;
		DrawGround();
		// The collider is what IsMouseOnThisCell and the ball rays hit. The ground does not depend
		// on the model, so it is drawn before any model is bound.
		SetColliderSize(1.0f);
	}
	
	/// <summary>
	/// Sizes the box collider to the cell footprint times multiplier, with depth also taken from
	/// height. With the default 1.5 units, a multiplier of 2 gives the 3 by 3 box used for tutorial
	/// cells.
	/// </summary>
	private void SetColliderSize(float multiplier)
	{
		(collider as BoxCollider).size = new Vector3(width * multiplier, height * multiplier, height * multiplier);
	}
	
	/// <summary>
	/// Hides any tutorial arrow first, then destroys every child this view tracks. The shots array
	/// ends up null, so DrawCellShot must not run after this.
	/// </summary>
	void OnDestroy()
	{
		HideTutorSource();
		HideTutorTarget();

		DestroyItem(ref m_baseView);
		DestroyItem(ref m_direction);
		DestroyItem(ref m_ground);
		DestroyItem(ref m_highlight);
		DestroyItem(ref m_highlightShape);
		DestroyItem(ref m_highlightShapeLong);
		DestroyItem(ref m_mainDecorView);
		DestroyItem(ref m_rareDecorView);

		DestroyItem(ref m_flag);
		DestroyItem(ref m_burningCell);
		DestroyItem(ref m_burningCellCover);
		DestroyItem(ref m_lockingCell);
		DestroyItem(ref m_lockingCellCover);
		DestroyItem(ref m_plate);
		DestroyItem(ref m_spawnPoint);
		DestroyItem(ref m_swirl);
		DestroyItem(ref m_crossLightning);
		
		for (int i = 0; i < m_shots.Length; i++)
		{
			DestroyItem(ref m_shots[i]);
			m_shots[i] = null;
		}
		m_shots = null;
	}

	/// <summary>
	/// Destroys the object if present and clears the caller's field through ref, so later null
	/// checks see it gone. A local copy passed in clears only the copy, which is why DrawCellShot
	/// also nulls its array slot.
	/// </summary>
	private void DestroyItem(ref GameObject item)
	{
		if (item != null)
		{
			Destroy(item);
			item = null;
		}
	}

	public void OnBallDisappear()
	{
		ShowCovers(false);
	}

	public void OnBallAppear()
	{
		ShowCovers(true);
	}

	/// <summary>
	/// Covers exist only on burning or locking cells and start hidden; they are shown while a ball
	/// sits on the cell. The burning cover toggles its whole object, while the locking cover
	/// toggles only its renderer, so that object stays active.
	/// </summary>
	private void ShowCovers(bool show)
	{
		if (m_burningCellCover != null)
		{
			m_burningCellCover.SetActive(show);
		}		

		if (m_lockingCellCover != null)
		{
			m_lockingCellCover.renderer.enabled = show;
		}		
	}

	/// <summary>
	/// Set outside this class so the next plate removal shrinks the plate in place instead of
	/// flying it to the avatar. DrawPlate clears it after use and whenever a plate is present.
	/// </summary>
	public bool plateRemoved
	{
		get;
		set;
	}

	public CellModel model
	{
		get { return m_model; }
	}

	public GameObject plate
	{
		get { return m_plate; }
	}

	/// <summary>
	/// Binds the model only once: a null model is ignored, and so is a different model when one is
	/// already bound. Passing the same model again redraws everything, which is how ModelChanged
	/// works. An inactive model deactivates the view, which also stops its Update.
	/// </summary>
	public void SetModel(CellModel model)
	{
		if (model == null || (m_model != null && m_model != model))
			return;
		m_model = model;
		
		gameObject.SetActive(m_model.IsActive ());
		DrawView();
		DrawDirection();
		DrawBurningCell();
		DrawLockingCell();
		DrawSpawnPoint();
		DrawFlag();
		DrawPlate();
		DrawCellShot();
		DrawHighlight ();
		DrawHighlightShape();
		DrawSwirl();
	}

	/// <summary>
	/// Plays a one-second effect at the cell, parented so it moves with the cell and pushed to the
	/// frontmost layer.
	/// </summary>
	private void ClickEffect()
	{
		if (clickEffectPrefab != null)
		{
			GameObject clickEffect = Instantiate(clickEffectPrefab, transform.position, clickEffectPrefab.transform.localRotation) as GameObject;
			clickEffect.transform.parent = transform;
			clickEffect.transform.Translate(0, 0, LAYER_CLICK_EFFECT);
			Destroy (clickEffect, 1.0f);
		}
	}
	
	public void DrawModifier()
	{
	}

	/// <summary>
	/// Keeps the swirl and cross lightning in step with cellSwirl.active. When an existing swirl
	/// turns inactive, two blast effects play, the second turned 90 degrees so together they form a
	/// cross; each is destroyed after 3 seconds.
	/// </summary>
	private void DrawSwirl()
	{
		if (m_model.cellSwirl.active && m_swirl == null)
		{
			if (swirlPrefab != null)
			{
				m_swirl = Instantiate(swirlPrefab) as GameObject;
				m_swirl.transform.parent = transform;
				m_swirl.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_SWIRL);
			}
		}
		else if (! m_model.cellSwirl.active && m_swirl != null)
		{
			DestroyItem(ref m_swirl);

			if (swirlBlastPrefab != null)
			{
				GameObject swirlEffect = Instantiate(swirlBlastPrefab) as GameObject;
				swirlEffect.transform.parent = transform;
				swirlEffect.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_SWIRL_EFFECT);
				Destroy (swirlEffect, 3.0f);
				
				swirlEffect = Instantiate(swirlBlastPrefab) as GameObject;
				swirlEffect.transform.parent = transform;
				swirlEffect.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_SWIRL_EFFECT);
				swirlEffect.transform.Rotate(Vector3.forward, 90.0f, Space.Self);
				Destroy (swirlEffect, 3.0f);
			}
		}
		
		if (m_model.cellSwirl.active && m_crossLightning == null)
		{
			if (crossLightningPrefab != null)
			{
				m_crossLightning = Instantiate(crossLightningPrefab) as GameObject;
				m_crossLightning.transform.parent = transform;
				m_crossLightning.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_CROSSLIGHTNING);
			}
		}
		else if (! m_model.cellSwirl.active && m_crossLightning != null)
		{
			DestroyItem(ref m_crossLightning);
		}
	}
	
	/// <summary>
	/// Compares each of the four directions with the shot objects and only adds or removes the
	/// difference, so existing shots keep running. Shot i is rotated -90*i degrees about z: index 1
	/// gives -90, which matches Right in DrawDirection.
	/// </summary>
	private void DrawCellShot()
	{
		if (shotUpPrefab == null)
			return;

		bool[] directions = m_model.cellShot.directions;
		for (int i = 0; i < 4; ++i)
		{
			GameObject shot = m_shots[i];
			if (shot != null && ! directions[i])
			{
				// DestroyItem clears only the local copy, so the slot is cleared explicitly.
				DestroyItem(ref shot);
				m_shots[i] = null;
			}
			else if (shot == null && directions[i])
			{
				shot = Instantiate(shotUpPrefab) as GameObject;
				m_shots[i] = shot;
				shot.transform.parent = transform;
				shot.transform.localPosition = new Vector3(0, 0, LAYER_SHOT);
				shot.transform.localEulerAngles = new Vector3(0, 0, - 90 * i);
			}
		}
	}
	
	/// <summary>
	/// Destroys and rebuilds the burning overlay on every call, so each call picks a new random
	/// quarter turn: Range(0, 4) excludes 4, giving 0, 90, 180 or 270 degrees. It also rebuilds the
	/// cover, which stays hidden until OnBallAppear.
	/// </summary>
	public void DrawBurningCell()
	{
		DestroyItem(ref m_burningCell);
	
		if (m_model.isBurning && m_burningCell == null && burningCellPrefab != null)
		{
			m_burningCell = Instantiate(burningCellPrefab) as GameObject;
			m_burningCell.transform.parent = transform;
			m_burningCell.transform.localPosition = new Vector3(0, 0, LAYER_BURNING);
			m_burningCell.transform.localEulerAngles = new Vector3(180, 0, 90 * UnityEngine.Random.Range(0, 4));
		}

		DrawBurningCellCover();
	}

	public void DrawBurningCellCover()
	{
		DestroyItem(ref m_burningCellCover);
		
		if (m_model.isBurning && m_burningCellCover == null && burningCellCoverPrefab != null)
		{
			m_burningCellCover = Instantiate(burningCellCoverPrefab) as GameObject;
			m_burningCellCover.transform.parent = transform;
			m_burningCellCover.transform.localPosition = new Vector3(0, 0, LAYER_BURNING_COVER);
			m_burningCellCover.transform.localEulerAngles = new Vector3(0, 180, 0);
			
			// Hidden until a ball appears; ShowCovers toggles it.
			m_burningCellCover.SetActive(false);
		}
	}
	
	/// <summary>
	/// Follows the same rebuild pattern as the burning overlay, but hides the cover by disabling
	/// its renderer rather than its object.
	/// </summary>
	public void DrawLockingCell()
	{
		DestroyItem(ref m_lockingCell);
		
		if (m_model.isLocking && m_lockingCell == null && lockingCellPrefab != null)
		{
			m_lockingCell = Instantiate(lockingCellPrefab) as GameObject;
			m_lockingCell.transform.parent = transform;
			m_lockingCell.transform.localPosition = new Vector3(0, 0, LAYER_LOCKING);
			m_lockingCell.transform.localEulerAngles = new Vector3(180, 0, 90 * UnityEngine.Random.Range(0, 4));
		}

		DrawLockingCellCover();
	}
	
	public void DrawLockingCellCover()
	{
		DestroyItem(ref m_lockingCellCover);
		
		if (m_model.isLocking && m_lockingCellCover == null && lockingCellCoverPrefab != null)
		{
			m_lockingCellCover = Instantiate(lockingCellCoverPrefab) as GameObject;
			m_lockingCellCover.transform.parent = transform;
			m_lockingCellCover.transform.localPosition = new Vector3(0, 0, LAYER_LOCKING_COVER);
			m_lockingCellCover.transform.localEulerAngles = new Vector3(0, 180, 0);
			m_lockingCellCover.renderer.enabled = false;
		}
	}
	
	public void DrawGround()
	{
		if (m_ground == null && groundPrefab != null)
		{
			m_ground = Instantiate(groundPrefab) as GameObject;
			m_ground.transform.parent = transform;
			m_ground.transform.localPosition = new Vector3(0, 0, LAYER_GROUND);
		}
	}

	public MovingCellView movingCellView 
	{
		get 
		{ 
			// Null when the cell has no direction object.
			return m_direction == null ? null : m_direction.GetComponent<MovingCellView>(); 
		}		
	}

	/// <summary>
	/// Removes the arrow for Direction.None; otherwise creates it once and re-aims it on every
	/// call. The direction maps to quarter turns Top 0, Right 1, Bottom 2 and Left 3, and the angle
	/// is -90 times that, so Left gives -270, which is the same as +90.
	/// </summary>
	public void DrawDirection()
	{
		if (m_model.direction == Direction.None)
		{
			DestroyItem(ref m_direction);
		}
		else if (directionPrefab != null)
		{
			if (m_direction == null)
			{
				m_direction = Instantiate(directionPrefab) as GameObject;
				m_direction.transform.parent = transform;
				m_direction.transform.localPosition = new Vector3(0, 0, LAYER_DIRECTION);
			}
			
			int rotationAngle = 0;
			switch (m_model.direction)
			{
			case Direction.Top:
				rotationAngle = 0;
				break;
			case Direction.Right:
				rotationAngle = 1;
				break;
			case Direction.Bottom:
				rotationAngle = 2;
				break;
			case Direction.Left:
				rotationAngle = 3;
				break;
			}
			m_direction.transform.localEulerAngles = new Vector3(0, 0, -90 * rotationAngle);
		}
	}

	/// <summary>
	/// Creates the highlight on first need and afterwards only toggles it active, so repeated
	/// highlight and unhighlight calls reuse one object.
	/// </summary>
	public void DrawHighlight()
	{
		if (m_model.highlighted)
		{
			if (m_highlight == null && highlightPrefab != null)
			{
				m_highlight = Instantiate(highlightPrefab) as GameObject;
				m_highlight.transform.parent = transform;
				m_highlight.transform.localPosition = new Vector3(0, 0, LAYER_HIGHLIGHT);
			}

			if (!m_highlight.activeSelf)
			{
				m_highlight.SetActive(true);
			}
		}
		else if (m_highlight != null && m_highlight.activeSelf)
		{
			m_highlight.SetActive(false);
		}
	}

	public void DrawHighlightShape()
	{
		// A long highlight persists until the model flag clears. Calls while the flag is set
		// keep the existing instance.
		if (! m_model.highlightShapeLong && m_highlightShapeLong != null)
		{
			DestroyItem(ref m_highlightShapeLong);
		}

		GameObject effect = null;
		// The long effect takes precedence: while its flag is set, the call returns here and any
		// one-shot flags stay set in the model.
		if (m_model.highlightShapeLong)
		{
			effect = highlightShapeLongEffectPrefab;
			if (effect == null)
			{
				effect = highlightShapeEffectPrefab;
			}

			if (effect != null && m_highlightShapeLong == null)
			{
				GameObject useEffect = Instantiate(effect) as GameObject;
				useEffect.transform.parent = transform;
				useEffect.transform.localPosition = new Vector3(0, 0, LAYER_HIGHLIGHT_SHAPE_LONG);
				m_highlightShapeLong = useEffect;
			}
			return;
		}

		// Only one short effect plays per call, chosen in the order shape, counted, delayed,
		// combo. The chosen flag is cleared in the model, so each setting plays once. Missing
		// special prefabs fall back, for example delayed tries counted and then the plain shape
		// effect.
		if (m_model.highlightShape)
		{
			m_model.highlightShape = false;
			effect = highlightShapeEffectPrefab;
		}
		else if (m_model.highlightCountedShape)
		{
			m_model.highlightCountedShape = false;
			effect = highlightCountedShapeEffectPrefab;
			if (effect == null)
			{
				effect = highlightShapeEffectPrefab;
			}
		}
		else if (m_model.highlightDelayedShape)
		{
			m_model.highlightDelayedShape = false;
			effect = highlightDelayedShapeEffectPrefab;
			if (effect == null)
			{
				effect = highlightCountedShapeEffectPrefab;
			}
			if (effect == null)
			{
				effect = highlightShapeEffectPrefab;
			}
		}
		else if (m_model.highlightComboShape)
		{
			m_model.highlightComboShape = false;
			effect = highlightComboShapeEffectPrefab;
			if (effect == null)
			{
				effect = highlightShapeEffectPrefab;
			}
		}
				
		if (effect != null)
		{
			GameObject useEffect = Instantiate(effect) as GameObject;
			useEffect.transform.parent = transform;
			useEffect.transform.localPosition = new Vector3(0, 0, LAYER_HIGHLIGHT_SHAPE);
			// Each one-shot effect is removed after 4 seconds.
			Destroy(useEffect, 4);
		}
	}
	
	private void DrawFlag()
	{
		if (m_model.flag)
		{
			if (m_flag == null && flagPrefab != null)
			{
				m_flag = Instantiate (flagPrefab) as GameObject;
				m_flag.transform.parent = transform;
				m_flag.transform.localPosition = new Vector3 (0, 0, LAYER_FLAG);
			}
		}
		else
		{
			DestroyItem(ref m_flag);
		}
	}

	/// <summary>
	/// Finds the particle system on the child named "PS", which DrawPlate creates under the plate.
	/// Returns null when the plate or that child is missing.
	/// </summary>
	private ParticleSystem GetPlateParticleSystem(GameObject plate)
	{
		if (plate != null)
		{
			Transform particles = plate.transform.FindChild("PS");
			if (particles != null)
			{
				return particles.particleSystem;
			}
		}
		return null;
	}

	/// <summary>
	/// Stops the plate particles now and restarts them after delay seconds, with a lifetime of at
	/// least 0.5 seconds; the appear animation passes 1.5, so the lifetime is 1.5. Any exception
	/// inside the delayed call, such as one caused by the plate being destroyed first, is caught
	/// and ignored.
	/// </summary>
	private void EmitPlateParticles(GameObject plate, float time, float delay)
	{
		ParticleSystem particleSystem = GetPlateParticleSystem(plate);
		if (particleSystem != null)
		{	
			particleSystem.Stop();
		
			LeanTween.delayedCall(delay, 
				() => { 
					try 
					{
						particleSystem.startLifetime = Mathf.Max(0.5f, time);
						particleSystem.startDelay = 0.01f;
						particleSystem.startColor = Color.white;
						particleSystem.Play();
					}
					catch
					{
					}
				} );
		}
	}

	private void StopPlateParticles(GameObject plate)
	{
		ParticleSystem particleSystem = GetPlateParticleSystem(plate);
		if (particleSystem != null && particleSystem.isPlaying)
		{	
			particleSystem.Stop();
		}
	}
	
	/// <summary>
	/// Zeroes the start speed and advances the simulation by a tiny step, so the system starts from
	/// a fresh state before EmitPlateParticles plays it.
	/// </summary>
	private void ResetPlateParticles(GameObject plate)
	{
		ParticleSystem particleSystem = GetPlateParticleSystem(plate);
		if (particleSystem != null)
		{	
			particleSystem.startSpeed = 0;
			particleSystem.Simulate(0.00001f);
		}
	}

	private Transform GetPlateHalo(GameObject plate)
	{
		return plate.transform.FindChild("HaloHolder");
	}
	
	/// <summary>
	/// With forse set, the halo scale changes at once. Otherwise running tweens on the halo are
	/// cancelled and it scales to one or zero over 0.3 seconds, so overlapping show and hide calls
	/// don't stack.
	/// </summary>
	private void ShowPlateHalo(GameObject plate, bool show, bool forse)
	{
		Transform halo = GetPlateHalo(plate);
		if (halo != null)
		{
			if (forse)
			{
				halo.localScale = show ? Vector3.one : Vector3.zero;
			}
			else
			{
				LeanTween.cancel(halo.gameObject);
				LeanTween.scale(halo.gameObject, show ? Vector3.one : Vector3.zero, 0.3f);
			}
		}
	}

	/// <summary>
	/// Flies a new plate in from above the score display. It starts at the first score viewport
	/// point in world space, one unit higher and at the plate's own depth, and eases back over 1.5
	/// seconds to where DrawPlate placed it. The local end position is read before the world
	/// position changes. The full tile, hidden halo and effect layer apply only during the flight.
	/// </summary>
	private void StartEffectPlateAppearMove(GameObject plate)
	{
		ShowFullPlate(plate, true);

		float time = 1.5f;
		
		Vector3 plateStartPos = GetPlateStartPos();
		plateStartPos.z = plate.transform.position.z;
		Vector3 plateEndPos = plate.transform.localPosition;

		plate.transform.position = plateStartPos;
		ShowPlateHalo(plate, false, true);
		
		Helper.SetGameEffectLayer(plate);
		
		ResetPlateParticles(plate);
		EmitPlateParticles(plate, time, 1.01f);
		LeanTween.moveLocal(plate, plateEndPos, time).setOnComplete((x) =>
			{ 
				StopPlateParticles(plate);
				Helper.SetDefaultLayer(plate); 
				ShowPlateHalo(plate, true, false);
				ShowFullPlate(plate, false);
			}).setEase(LeanTweenType.easeInBack);
	}

	/// <summary>
	/// Swaps between the plain tile and the full tile renderers found by child name; a missing
	/// child is skipped.
	/// </summary>
	private void ShowFullPlate(GameObject plate, bool isFull)
	{
		Transform tab = plate.transform.FindChild("SwordTile");
		Transform full = plate.transform.FindChild("SwordTileFull");
		if (tab != null)
		{
			tab.renderer.enabled = ! isFull;
		}
		if (full != null)
		{
			full.renderer.enabled = isFull;
		}
	}

	private Vector3 GetPlateStartPos()
	{
		Vector3 startPosition = Vector3.zero;
		// Uses the first score viewport point, so scoreViewportPoints needs at least one entry.
		startPosition = Camera.main.ViewportToWorldPoint(CommonSpace.instance.gameController.gameEvents.scoreViewportPoints[0]);
		startPosition.y += 1;		
		return startPosition;
	}

	/// <summary>
	/// Creates the plate the first time model.plate is set and flies it in. When the flag clears,
	/// the field is cleared before the exit animation, so a later call can create a new plate while
	/// the old one is still moving.
	/// </summary>
	private void DrawPlate()
	{
		if (m_model.plate)
		{
			plateRemoved = false;

			if (m_plate == null && platePrefab != null)
			{
				m_plate = Instantiate (platePrefab) as GameObject;
				m_plate.transform.parent = transform;
				m_plate.transform.localPosition = new Vector3(0, 0, LAYER_PLATE);
				
				if (plateParticleSystemPrefab != null)
				{
					GameObject particleSystemObject = Instantiate(plateParticleSystemPrefab) as GameObject;
					particleSystemObject.transform.parent = m_plate.transform;
					particleSystemObject.transform.localPosition = Vector3.zero;
					// Named "PS" so that GetPlateParticleSystem can find it.
					particleSystemObject.name = "PS";
				}

				StartEffectPlateAppearMove(m_plate);
			}
		}
		else if (m_plate != null)
		{
			GameObject plate = m_plate;
			m_plate = null;

			// The plate shrinks to nothing in place over 0.75 seconds and is destroyed as the
			// tween ends.
			if (plateRemoved)
			{
				plateRemoved = false;
				float scaleTime = 0.75f;
				Destroy(plate, scaleTime);
				LeanTween.scale(plate, Vector3.zero, scaleTime);
			}
			else
			{
				// Otherwise the plate flies to the avatar. Plates without a Coin component wait
				// 0.5 seconds first and are destroyed after 1.25 seconds; coins start at once and
				// are destroyed after 0.75.
				Coin coin = plate.GetComponent<Coin>();
				ShowFullPlate(plate, true);
				
				float moveTime = 0.75f;
				float delayTime = coin == null ? 0.5f : 0.0f;
				Destroy(plate, moveTime + delayTime);
			
				Vector3 finalPos = GetEndPosition();
				finalPos.z = -3;
								
				Helper.SetGameEffectLayer(plate);
				
				Vector3 startPos = transform.position;
				// Both control points sit 80% of the way across and 30% of the way up toward the
				// end point. From (0,0) to (5,4) they fall at (4,1.2), so the plate swings
				// sideways before rising to the avatar at z -3.
				Vector3 endControlPos1 = new Vector3(startPos.x + (-startPos.x + finalPos.x) * 0.8f, startPos.y + (-startPos.y + finalPos.y) * 0.3f, finalPos.z); 
				Vector3 endControlPos2 = new Vector3(startPos.x + (-startPos.x + finalPos.x) * 0.8f, startPos.y + (-startPos.y + finalPos.y) * 0.3f, finalPos.z); 
				Vector3[] vecCoords = {startPos, endControlPos1, endControlPos2, finalPos};

				LeanTween.delayedCall(delayTime, 
					() => { 
						// When the flight starts, the plate moves 3 units toward the front and its
						// halo fades out; non-coin plates also pulse to double scale and back
						// twice.
						plate.transform.Translate(0, 0, -3); 
						ShowPlateHalo(plate, false, false);
						if (coin == null)
						{
							LeanTween.scale(plate, plate.transform.localScale * 2, moveTime * 0.4f).setLoopPingPong().setLoopCount(2).setEase(LeanTweenType.easeOutQuad);
						}
					} );

				if (coin == null)
				{
					// Non-coin plates first pop 0.4 units up and right in 0.05 seconds, before the
					// delayed flight begins.
					LeanTween.move(plate, transform.position + new Vector3(0.4f, 0.4f, 0), 0.05f);
				}
				LeanTween.move(plate, vecCoords, moveTime).setDelay(delayTime);

				if (coin != null)
				{
					LeanTween.delayedCall(delayTime, 
						() => { 
							coin.animationType = CoinAnimationType.RotateRandom;
						} );
				}
				else
				{
					// Two full turns over the flight.
					LeanTween.rotateAround(plate, Vector3.back, 720, moveTime).setDelay(delayTime);
				}
				
				if (plateCollectEffectPrefab != null)
				{
					ShowPlateHalo(plate, false, true);

					// The collect effect spawns at the plate's current position and lasts 3
					// seconds.
					GameObject avatarEffect = Instantiate(plateCollectEffectPrefab, plate.transform.position, plateCollectEffectPrefab.transform.rotation) as GameObject;
					avatarEffect.transform.parent = transform;
					Destroy(avatarEffect, 3);
					if (avatarEffect.particleSystem != null)
					{
						avatarEffect.particleSystem.Play();
					}
				}
			}
		}
	}

	private Vector3 GetEndPosition()
	{
		return m_gameController.GetAvatarPlatePosition();
	}
	
	/// <summary>
	/// Rebuilds the spawn marker: value 1 uses the player spawn prefab, 2 the monster one, and any
	/// other value leaves no marker.
	/// </summary>
	public void DrawSpawnPoint()
	{
		DestroyItem(ref m_spawnPoint);

		if (m_model.spawnPoint == 1 && m_spawnPoint == null && spawnPointPrefab != null)
		{
			m_spawnPoint = Instantiate (spawnPointPrefab) as GameObject;
			m_spawnPoint.transform.parent = transform;
			m_spawnPoint.transform.localPosition = new Vector3(0, 0, LAYER_SPAWN_POINT);
		}
		else if (m_model.spawnPoint == 2 && m_spawnPoint == null && monsterSpawnPointPrefab != null)
		{
			m_spawnPoint = Instantiate (monsterSpawnPointPrefab) as GameObject;
			m_spawnPoint.transform.parent = transform;
			m_spawnPoint.transform.localPosition = new Vector3(0, 0, LAYER_SPAWN_POINT);
		}
	}

	/// <summary>
	/// Does nothing for cells not marked as tutor source. On a change, it shows or hides the shared
	/// arrow at this cell's viewport position and doubles the collider while the arrow is shown.
	/// </summary>
	public void ShowTutorSource(bool show)
	{
		if (m_model.tutorSource == 0)
		{
			return;
		}
		
		if (m_isTutorSource != show)
		{
			TutorArrow(show);
			m_isTutorSource = show;
			SetColliderSize(show ? 2 : 1);
		}
	}
	
	public void ShowTutorTarget(bool show)
	{
		if (m_model.tutorTarget == 0)
		{
			return;
		}
		
		if (m_isTutorTarget != show)
		{
			TutorArrow(show);
			m_isTutorTarget = show;
			SetColliderSize(show ? 2 : 1);
		}
	}

	/// <summary>
	/// Works like ShowTutorTarget but shows circles. Both share m_isTutorTarget, so a cell can show
	/// only one of the two at a time.
	/// </summary>
	public void ShowTutorTargetCircles(bool show)
	{
		if (m_model.tutorTarget == 0)
		{
			return;
		}
		
		if (m_isTutorTarget != show)
		{
			TutorCircles(show);
			m_isTutorTarget = show;
			SetColliderSize(show ? 2 : 1);
		}
	}

	/// <summary>
	/// Shows an arrow from this cell to cvTarget in viewport space and enlarges both colliders; the
	/// target's own tutorial flags are not changed.
	/// </summary>
	public void ShowTutorSourceTargetDrag(bool show, CellView cvTarget)
	{
		if (m_model.tutorSource == 0)
		{
			return;
		}
		
		if (m_isTutorSource != show)
		{
			TutorArrowDragFromTo(show, Camera.main.WorldToViewportPoint(transform.position), Camera.main.WorldToViewportPoint(cvTarget.transform.position));
			m_isTutorSource = show;
			SetColliderSize(show ? 2 : 1);
			cvTarget.SetColliderSize(show ? 2 : 1);
		}
	}

	/// <summary>
	/// All tutorial visuals go through the one DFSpriteArrowDown on the game panel, and every hide
	/// path calls HideArrow, so hiding from any cell removes whatever is shown.
	/// </summary>
	private void TutorArrow(bool show)
	{
		if (show)
		{
			MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().ShowArrow(Camera.main.WorldToViewportPoint(transform.position));
		}
		else
		{
			MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().HideArrow();
		}
	}
	
	private void TutorArrowDragFromTo(bool show, Vector3 viewportSource, Vector3 viewportTarget)
	{
		if (show)
		{
			MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().ShowArrowDragFromTo(viewportSource, viewportTarget);
		}
		else
		{
			MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().HideArrow();
		}
	}
	
	private void TutorCircles(bool show)
	{
		if (show)
		{
			MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().ShowCircles(Camera.main.WorldToViewportPoint(transform.position));
		}
		else
		{
			MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().HideArrow();
		}
	}

	/// <summary>
	/// Returns where a help element should point. For bottom and left walls it uses the room's wall
	/// view, or else the cell edge: with height 1.5, the bottom edge is 0.75 below the centre.
	/// Other elements use the cell centre. The viewport z is dropped by the conversion to Vector2.
	/// </summary>
	public Vector2 GetViewportPosFor(GameInfoElement element)
	{
		Vector3 pos = transform.position;
		switch (element)
		{
			case GameInfoElement.BWall:
				RoomModel room = m_boardCells.GetRoomModel(m_model.row, m_model.col);
				if (room.bottomWallView != null)
				{
					pos = room.bottomWallView.transform.position;
				}
				else
				{
					pos.y -= height * 0.5f;
				}
				break;
			case GameInfoElement.LWall:
				RoomModel room2 = m_boardCells.GetRoomModel(m_model.row, m_model.col);
				if (room2.leftWallView != null)
				{
					pos = room2.leftWallView.transform.position;
				}
				else
				{
					pos.x -= width * 0.5f;
				}
				break;
		}
		
		return Camera.main.WorldToViewportPoint(pos);
	}
	
	/// <summary>
	/// Hides the arrow instantly, and checks the menu controller and panel for null so teardown
	/// works when they are already gone.
	/// </summary>
	private void HideTutorSource()
	{
		if (m_isTutorSource)
		{
			m_isTutorSource = false;
			if (MenuController.instance != null)
			{
				dfControl dfGame = MenuController.instance.dfGame;
				if (dfGame != null)
				{
					dfGame.GetComponent<DFSpriteArrowDown>().HideArrowInstantly();
				}
			}
		}
	}
	
	private void HideTutorTarget()
	{
		if (m_isTutorTarget)
		{
			m_isTutorTarget = false;
			if (MenuController.instance != null)
			{
				dfControl dfGame = MenuController.instance.dfGame;
				if (dfGame != null)
				{
					dfGame.GetComponent<DFSpriteArrowDown>().HideArrowInstantly();
				}
			}
		}
	}
	
	/// <summary>
	/// The floor tile and decor exist only for cells without a direction; moving cells get the
	/// direction object instead. The tile uses a random prefab and quarter turn. Main decor appears
	/// with 80% chance within ±0.3 units of the centre, and rare decor with 15% chance within ±0.5,
	/// each at a random angle.
	/// </summary>
	private void DrawView()
	{
		if (m_baseView == null && m_model.direction == Direction.None)
		{
			CellObjectSystem cos = m_boardCells.GetCellObjectSystem();
			
			if (cos.cellBase.Length > 0)
			{
				m_baseView = Instantiate(cos.cellBase[UnityEngine.Random.Range(0, cos.cellBase.Length)]) as GameObject;
				m_baseView.transform.parent = transform;
				m_baseView.transform.localPosition = new Vector3(0, 0, LAYER_CELL_BASE);
				m_baseView.transform.localEulerAngles = new Vector3(180, 0, 90 * UnityEngine.Random.Range(0, 4));
			}
			
			if (cos.cellDecorMain.Length > 0 && UnityEngine.Random.value < 0.8f)
			{
				float offsetRange = 0.3f;
				m_mainDecorView = Instantiate(cos.cellDecorMain[UnityEngine.Random.Range(0, cos.cellDecorMain.Length)]) as GameObject;
				m_mainDecorView.transform.parent = transform;
				m_mainDecorView.transform.localPosition = new Vector3(UnityEngine.Random.Range(-offsetRange, offsetRange), UnityEngine.Random.Range(-offsetRange, offsetRange), LAYER_DECOR_MAIN);
				m_mainDecorView.transform.localEulerAngles = new Vector3(180, 0, UnityEngine.Random.Range(0, 360));
			}

			if (cos.cellDecorRare.Length > 0 && UnityEngine.Random.value < 0.15f)
			{
				float offsetRange = 0.5f;
				m_rareDecorView = Instantiate(cos.cellDecorRare[UnityEngine.Random.Range(0, cos.cellDecorRare.Length)]) as GameObject;
				m_rareDecorView.transform.parent = transform;
				m_rareDecorView.transform.localPosition = new Vector3(UnityEngine.Random.Range(-offsetRange, offsetRange), UnityEngine.Random.Range(-offsetRange, offsetRange), LAYER_DECOR_RARE);
				m_rareDecorView.transform.localEulerAngles = new Vector3(180, 0, UnityEngine.Random.Range(0, 360));
			}
		}
		else if (m_baseView != null && m_model.direction != Direction.None)
		{
			// A cell that gains a direction loses its tile and both decor objects.
			DestroyItem(ref m_baseView);
			DestroyItem(ref m_mainDecorView);
			DestroyItem(ref m_rareDecorView);
		}
	}
	
	public void ModelChanged()
	{
		SetModel(m_model);
	}

	/// <summary>
	/// Highlights this cell and its neighbours as the bomb area. It runs once per bomb selection,
	/// outside MOVING and only on an active cell. Neighbours go through HighlightOneForBomb, which
	/// leaves their counters at zero.
	/// </summary>
	private void HighlightForBomb()
	{
		if (m_highlightedForBomb == 0 && m_gameController.state != GameState.MOVING && m_model.IsActive())
		{
			++m_highlightedForBomb;
			HighlightOneForBomb();
			
			foreach (CellView adjacentCellView in m_boardCells.GetAdjacentCellViews(m_model.row, m_model.col))
			{
				adjacentCellView.HighlightOneForBomb();
			}
		}
	}

	public void HighlightOneForBomb()
	{
		if (! m_model.highlighted && m_gameController.state != GameState.MOVING && m_model.IsActive())
		{
			m_model.highlighted = true;
			DrawHighlight();
		}
	}

	/// <summary>
	/// Clears this cell's highlight and counter, then each neighbour through Unhighlight; a
	/// neighbour's zero counter makes it clear only its own highlight.
	/// </summary>
	private void UnhighlightForBomb()
	{
		if (m_model.highlighted)
		{
			--m_highlightedForBomb;
			m_model.highlighted = false;
			DrawHighlight();
			
			foreach (CellView adjacentCellView in m_boardCells.GetAdjacentCellViews(m_model.row, m_model.col))
			{
				adjacentCellView.Unhighlight();
			}
		}
	}

	private void Highlight()
	{
		if (! m_model.highlighted && m_gameController.state != GameState.MOVING)
		{
			m_model.highlighted = true;
			DrawHighlight();
		}
	}

	/// <summary>
	/// Clears the whole bomb area when this cell started it, and only its own highlight otherwise.
	/// </summary>
	public void Unhighlight()
	{
		if (m_model.highlighted)
		{
			if (m_highlightedForBomb > 0)
			{
				UnhighlightForBomb();
			}
			else
			{
				m_model.highlighted = false;
				DrawHighlight();
			}
		}
	}

	/// <summary>
	/// Starts a press on this cell only when the pointer ray hits its own collider. During a
	/// tutorial, cells marked as tutor source or target accept the press in any game state; every
	/// other cell needs PLAYER_IDLE (or HELP, where the tap shows the help text). Records the press
	/// point so a later move can be measured against the drag threshold.
	/// </summary>
	private void TryStartTouch()
	{
		if (! IsMouseOnThisCell())
			return;

		if (! m_gameController.isTutorial || (m_model.tutorSource <= 0 && m_model.tutorTarget <= 0))
		{
			if (m_gameController.state != GameState.PLAYER_IDLE && m_gameController.state != GameState.HELP)
				return;
		}
		
		// Claims the press for this cell in the shared board state. Setting isDropHandled to false
		// means the end-of-frame check after release will reset the drag unless some cell accepts
		// the drop.
		m_boardCells.isTouchedCellViewSelected = false;
		m_boardCells.touchedCellView = this; 
		m_boardCells.isDropHandled = false;
		m_gameController.isHintNotAllowed = true;
		
		m_mouseDownPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
		// In HELP the press is recorded, but the controller is not notified.
		if (m_gameController.state == GameState.PLAYER_IDLE)
		{
			m_gameController.OnCellClick();
		}
	}
	
	void Update()
	{
		// Press and release events reach every cell; raycasts and the shared touched cell decide
		// which cell acts.
		if (Input.GetMouseButtonDown(0))
		{
			TryStartTouch();
			return;
		}
		
		if (Input.GetMouseButtonUp(0) && m_boardCells.touchedCellView != null)
		{
			if (m_boardCells.touchedCellView == this)
			{
				// The touched cell ends the drag and schedules the end-of-frame check. Waiting
				// lets every other cell's Update in this frame run first, so a cell under the ball
				// can set isDropHandled before the reset decides.
				m_boardBalls.EndDrag();
				m_boardCells.isTouchedCellViewSelected = false;
				StartCoroutine(ResetDraggedBallPositionAfter());
			}
			
			// The drop goes to the cell under the dragged ball, or to the cell under the pointer
			// when nothing is dragged. In a tutorial, only tutor source or target cells accept it.
			if ((m_boardBalls.HasDraggedBall() && IsBallOnThisCell()) ||
				(! m_boardBalls.HasDraggedBall() && IsMouseOnThisCell()))
			{
				if (m_model.tutorSource > 0 || m_model.tutorTarget > 0 || ! m_gameController.isTutorial)
				{
					m_boardCells.isDropHandled = true;
					m_gameController.isHintNotAllowed = false;
					m_boardCells.draggedCellView = null;
					m_boardCells.HideDragPath();
					
					if (m_boardBalls.HasDraggedBall())
					{
						m_boardBalls.SelectDraggedBallModel();
						HandleNewBallPosition();
					}
					else
					{
						OnCellClick();
					}
				}
			}
		}
		else if (Input.GetMouseButton(0))
		{
			// Movement threshold in world units, compared squared: moving 0.2 in both x and y
			// gives 0.08, which is below 0.09, so it still counts as a tap.
			float dragSensetivity = 0.3f;
			// No cell owns the press yet, for example when the button went down over a dialog or
			// in a blocked state, so claiming is retried while the button is held.
			if (! m_boardCells.isTouchedCellViewSelected && m_boardCells.touchedCellView == null && 
				! MenuController.instance.IsDialogOnScreen() && ! m_gameController.gameEvents.IsDialogOnScreen())
			{
				TryStartTouch();
			}
			else if (! m_boardCells.isTouchedCellViewSelected && m_boardCells.touchedCellView != null && m_boardCells.touchedCellView == this &&
				! MenuController.instance.IsDialogOnScreen() && ! m_gameController.gameEvents.IsDialogOnScreen() &&
				Vector3.SqrMagnitude(m_mouseDownPos - Camera.main.ScreenToWorldPoint(Input.mousePosition)) >= dragSensetivity * dragSensetivity)
			{
				// Past the threshold, a drag starts here if the ball can be selected. In a
				// tutorial, a tutor target cell refuses. A refusal, or having no selectable ball,
				// plays the lock effect on any ball here and releases the press as handled.
				if (IsMouseOnThisCell() && HasSelectableBallModel())
				{
					if (! m_gameController.isTutorial || m_model.tutorTarget == 0)
					{
						m_boardCells.isTouchedCellViewSelected = true;
					
						m_boardBalls.SetDraggedBallModel(m_model.row, m_model.col);
					
						if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_SOURCE
							&& m_model.tutorSource != 0)
						{
							m_gameController.state = GameState.TUTOR_PLAYER_SOURCE_SELECTED;
						}
					}
					else
					{
						BallModel ballModel = m_boardBalls.GetBallModel(m_model);
						if (ballModel != null)
						{
							m_boardBalls.LockedByCellEffect(ballModel);
						}
						
						m_boardCells.isTouchedCellViewSelected = false;
						m_boardCells.touchedCellView = null; 
						m_boardCells.draggedCellView = null;
						m_boardCells.isDropHandled = true;
						m_gameController.isHintNotAllowed = false;
					}
				}
				else
				{
					BallModel ballModel = m_boardBalls.GetBallModel(m_model);
					if (ballModel != null)
					{
						m_boardBalls.LockedByCellEffect(ballModel);
					}
					
					m_boardCells.isTouchedCellViewSelected = false;
					m_boardCells.touchedCellView = null; 
					m_boardCells.draggedCellView = null;
					m_boardCells.isDropHandled = true;
					m_gameController.isHintNotAllowed = false;
				}
			}
			else if (m_boardCells.isTouchedCellViewSelected && m_boardCells.touchedCellView == this)
			{
				Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				
				// The ball follows the pointer 3 units in front of the cell, offset by m_shift and
				// then m_ballShift.
				worldPos.z = transform.position.z - 3f;
				
				worldPos += m_shift;
				worldPos.x = SmartXCoord (worldPos.x);
				
				m_boardBalls.SetDraggedBallPosition(worldPos + m_ballShift);
				ShowDragHighlight(worldPos);
			}
		}
	}

	// I need give the ball more width along the near-edge Z-dimension
	private float SmartXCoord(float x)
	{
		// Stretches x away from the centre by 0.8 times x over halfDist. With halfDist 4, x 2
		// becomes 2.4 and x 4 becomes 4.8, while x 0 stays 0.
		return x + 0.8f * x / m_boardCells.halfDist;
	}
	
	/// <summary>
	/// True only when the first collider under the pointer belongs to this cell; with no hit,
	/// hit.transform is null and the result is false.
	/// </summary>
	private bool IsMouseOnThisCell()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		RaycastHit hit;
		Physics.Raycast(ray, out hit);
		return hit.transform == transform;
	}

	private bool IsBallOnThisCell()
	{
		BallModel draggedBall = m_boardBalls.draggedBallModel;
		if (draggedBall == null)
			return false;
		
		// Casts along +z from the ball position minus m_ballShift, the same point
		// ShowDragHighlight tests.
		Ray ray = new Ray(draggedBall.view.transform.position - m_ballShift, Vector3.forward);
		
		RaycastHit hit;
		Physics.Raycast(ray, out hit);
		return hit.transform == transform;
	}

	private CellView GetDraggedCell(Vector3 ballPos)
	{
		Ray ray = new Ray(ballPos, Vector3.forward);
		
		RaycastHit hit;
		Physics.Raycast(ray, out hit);
		if (hit.transform != null)
		{
			return hit.transform.GetComponent<CellView>();
		}
		
		return null;
	}

	/// <summary>
	/// Runs at most every 0.1 seconds. Moves the shared drag highlight to the cell under ballPos,
	/// or hides it. Outside tutorials it also shows a path to that cell when the cell is empty, and
	/// recomputes the path only when the target cell changes.
	/// </summary>
	private void ShowDragHighlight(Vector3 ballPos)
	{
		m_dragHighlightTime -= Time.deltaTime;
		if (m_dragHighlightTime > 0)
			return;
		m_dragHighlightTime = 0.1f;
		
		CellView draggedCell = GetDraggedCell(ballPos);
		if (draggedCell != null)
		{
			draggedCell.ShowDragHighlight();
		}
		else
		{
			m_boardCells.HideDragHighlight();
		}
		
		if (! CommonSpace.instance.gameController.isTutorial)
		{
			if (draggedCell != null && m_boardBalls.GetBallModel(draggedCell.model) == null)
			{
				if (m_boardCells.draggedCellView != draggedCell)
				{
					m_boardCells.draggedCellView = draggedCell;
					m_boardCells.ShowDragPathFromTo(m_boardBalls, m_boardCells.touchedCellView.model, draggedCell.model);
				}
			}
			else
			{
				m_boardCells.draggedCellView = null;
				m_boardCells.HideDragPath();
			}
		}
	}

	/// <summary>
	/// Places the board's single drag highlight at this cell's local x and y, at the drag highlight
	/// depth.
	/// </summary>
	public void ShowDragHighlight()
	{
		if (m_boardCells.dragHighlight == null)
			return;
		
		Vector3 pos = transform.localPosition;
		pos.z = LAYER_DRAG_HIGHLIGHT;
		m_boardCells.dragHighlight.transform.localPosition = pos;
		m_boardCells.dragHighlight.SetActive(true);
	}
	
	/// <summary>
	/// Runs after every Update in the release frame. If no cell accepted the drop, the ball snaps
	/// back, the drag is cleared and a tutorial target step returns to reselecting the source. The
	/// drag highlight is hidden either way.
	/// </summary>
	private IEnumerator ResetDraggedBallPositionAfter()
	{
		yield return new WaitForEndOfFrame();
		
		if (! m_boardCells.isDropHandled)
		{
			m_boardCells.isTouchedCellViewSelected = false;
			m_boardBalls.ResetDraggedBallPosition();
			m_boardBalls.ClearDraggedBallModel();
			m_boardCells.isDropHandled = true;
			m_gameController.isHintNotAllowed = false;
			ResetTutorStateOnDrop();
			m_boardCells.HideDragPath();
		}
		
		m_boardCells.HideDragHighlight();
	}
	
	private void ResetTutorStateOnDrop()
	{
		if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_TARGET)
		{
			m_gameController.state = GameState.TUTOR_PLAYER_RESELECT_SOURCE;
		}
	}
	
	private bool HasSelectableBallModel()
	{
		BallModel ballModel = m_boardBalls.GetBallModel(m_model);
		return ballModel != null && m_boardBalls.IsBallSelectable(ballModel);
	}
	
	/// <summary>
	/// Debounces with unscaled time, so it holds under any time scale: a click 0.3 seconds after
	/// the last accepted one is ignored. Dialogs on screen also block clicks, without updating the
	/// timer.
	/// </summary>
	private void OnCellClick()
	{
		if (Time.unscaledTime - m_lastClickTime < CLICK_INTERVAL)
			return;
		
		if (MenuController.instance.IsDialogOnScreen() || m_gameController.gameEvents.IsDialogOnScreen())
			return;
		
		m_lastClickTime = Time.unscaledTime;
		
		HandleNewBallPosition();
	}
	
	/// <summary>
	/// Acts on a tap or drop on this cell according to the game state. cleanState marks cases where
	/// no move is pending afterwards, so at the end the dragged ball is put back and the touched
	/// flag cleared.
	/// </summary>
	private void HandleNewBallPosition()
	{
		bool cleanState = false;
		
		bool hasDraggedBall = m_boardBalls.HasDraggedBall();
		// In tutorial states, only tutor-marked cells advance the script; any other tap ends with
		// cleanState.
		if (m_gameController.isTutorial)
		{
			if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_SOURCE
				&& m_model.tutorSource != 0)
			{
				cleanState = true;
				BallModel ballModel = m_boardBalls.GetBallModel(m_model);
				if (ballModel != null && ballModel.view != null)
				{
					ballModel.view.Click();
					if (ballModel.selected)
					{
						ClickEffect();
						m_gameController.state = GameState.TUTOR_PLAYER_SOURCE_SELECTED;
					}
				}
			}
			else if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_TARGET)
			{
				if (m_model.tutorTarget != 0)
				{
					if (m_boardBalls.CanMoveToCell(m_model))
					{
						ClickEffect();
						m_boardBalls.targetCell = m_model;
						m_gameController.state = GameState.TUTOR_PLAYER_TARGET_SELECTED;
					}
					else
					{
						cleanState = true;

						m_boardCells.NoPath(m_model.row, m_model.col);
						m_gameController.state = GameState.TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED;
					}
				}
				else
				{
					cleanState = true;
				}
			}
			else if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET)
			{
				cleanState = true;
				if (m_model.tutorTarget != 0)
				{
					BallModel ballModel = m_boardBalls.GetBallModel(m_model.row, m_model.col);
					if (ballModel != null && ballModel.view != null)
					{
						ballModel.view.Click();
						if (ballModel.selected && m_gameController.state != GameState.TUTOR_INVENTORY_START_MOVE)
						{
							ClickEffect();
							m_gameController.state = GameState.TUTOR_PLAYER_INVENTORY_TARGET_SELECTED;
						}
					}
					else if (ballModel == null && m_model.IsForBall())
					{
						if (Inventory.instance.selected == InventoryType.Bomb)
						{
							BombClick();
						}
						else if (Inventory.instance.selected == InventoryType.Flag)
						{
							FlagClick();
						}
						else if (Inventory.instance.selected == InventoryType.Reducer)
						{
							ReducerClick();
						}
					}
				}
			}
			else
			{
				cleanState = true;
			}
		}
		else if (m_gameController.state == GameState.PLAYER_IDLE)
		{
			// A click that opened a sub-inventory is ignored here, including the controller
			// notification below.
			if (m_gameController.gameEvents.isSubInventoryClicked)
				return;
			
			BallModel ballModel = m_boardBalls.GetBallModel(m_model);
			if (ballModel == null)
			{
				if (m_model.IsForBall())
				{
					bool isInventoryClicked = false;
					// Inventory tools apply only to taps on empty cells, not to drops of a dragged
					// ball.
					if (! hasDraggedBall)
					{
						if (Inventory.instance.selected == InventoryType.Bomb)
						{
							isInventoryClicked = true;
							BombClick();
						}
						else if (Inventory.instance.selected == InventoryType.Flag)
						{
							isInventoryClicked = true;
							FlagClick();
						}
						else if (Inventory.instance.selected == InventoryType.Reducer)
						{
							isInventoryClicked = true;
							ReducerClick();
						}
					}
					
					if (! isInventoryClicked)
					{
						// NormalClick returns true when a move to this cell has started; in that
						// case the state is kept for PLAYER_STEP.
						cleanState = ! NormalClick();
					}
				}
				else
				{
					cleanState = true;
				}
			}
			else
			{
				cleanState = true;
				
				// With a bomb selected, tapping an occupied cell targets the bomb here; otherwise
				// the ball handles its own selection.
				if (Inventory.instance.selected == InventoryType.Bomb)
				{
					BombClick();
				}
				else if (ballModel.view != null)
				{
					ballModel.view.Click();
					if (ballModel.selected)
					{
						ClickEffect();
					}
				}
			}
			
			m_gameController.OnCellClick();
		}
		else if (m_gameController.state == GameState.HELP)
		{
			cleanState = true;

			BallModel ballModel = m_boardBalls.GetBallModel(m_model.row, m_model.col);
			string tooltip = m_model.tooltip;
			// The help text is the ball's tooltip followed by the cell's, or only the cell's when
			// the cell is empty.
			string wholeTooltip = ballModel == null ? tooltip : ballModel.GetTooltip(m_gameController.boardData) + " " + tooltip;
			
			m_gameController.ShowHelp(wholeTooltip);
		}

		if (cleanState)
		{
			m_boardBalls.ResetDraggedBallPosition();
			m_boardCells.isTouchedCellViewSelected = false;
			ResetTutorStateOnDrop();
		}
	}

	/// <summary>
	/// Picks the tutorial or the normal inventory move state.
	/// </summary>
	private void SetInventoryStartMoveState()
	{
		if (m_gameController.isTutorial)
		{
			m_gameController.state = GameState.TUTOR_INVENTORY_START_MOVE;
		}
		else
		{
			m_gameController.state = GameState.INVENTORY_START_MOVE;
		}
	}
	
	/// <summary>
	/// Places a flag only on a cell that does not already have one.
	/// </summary>
	private void FlagClick()
	{
		if (m_model.flag)
		{
			return;
		}
		
		ClickEffect();
		m_boardBalls.SetInventoryTarget(m_model.row, m_model.col);
		SetInventoryStartMoveState();
	}
	
	/// <summary>
	/// A reducer that cannot be used clears the inventory selection and tells the controller it was
	/// deselected.
	/// </summary>
	private void ReducerClick()
	{
		if (m_boardBalls.CanUseReducer())
		{
			ClickEffect();
			SetInventoryStartMoveState();
		}
		else
		{
			Inventory.instance.ClearSelection();
			CommonSpace.instance.gameController.OnDeselectInventory(InventoryType.Reducer);
		}
	}
	
	/// <summary>
	/// A usable bomb highlights its area and starts the inventory move; otherwise the cell shows
	/// no-path feedback.
	/// </summary>
	private void BombClick()
	{
		if (m_boardBalls.CanUseBomb(m_model.row, m_model.col))
		{
			ClickEffect();
			HighlightForBomb();
			SetInventoryStartMoveState();
		}
		else
		{
			m_boardCells.NoPath(m_model.row, m_model.col);
		}
	}
	
	/// <summary>
	/// If the move is possible, marks this cell as selected, makes it the target and enters
	/// PLAYER_STEP. Otherwise it clears the selection and shows no-path feedback when
	/// HasSelectedBall reports a selected ball.
	/// </summary>
	private bool NormalClick()
	{
		bool normalClick = m_boardBalls.CanMoveToCell(m_model);
		if (normalClick)
		{
			ClickEffect();
		
			m_model.selected = true;
			m_boardBalls.targetCell = m_model;
			m_gameController.state = GameState.PLAYER_STEP;
		}
		else
		{
			m_boardBalls.ClearSelection();
			
			if (m_boardBalls.HasSelectedBall())
			{
				m_boardCells.NoPath(m_model.row, m_model.col);
			}
		}
		
		return normalClick;
	}

}
