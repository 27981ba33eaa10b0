/*
 * Draws one cell of the board editor from an EditorCellModel and turns clicks, drags and touches
 * on the cell into edits of that model. SetModel binds the model once and then runs the Update*
 * methods. Each one creates or destroys a child GameObject from a prefab so that it matches one
 * model property, and puts the child at a fixed local z taken from the LAYER constants. ApplyTool
 * reads the controller's selected tool, changes the model and calls ModelChanged, which runs
 * SetModel again to bring the children back in line. In tutorial mode that path is blocked, and
 * releasing the mouse over the cell hands the cell to the controller's ApplyTutorialTool instead.
 */
using UnityEngine;

public class EditorCellView : MonoBehaviour
{
    public GameObject spawnPointPrefab;
    public GameObject monsterSpawnPointPrefab;
    public GameObject plateSpawnPointPrefab;
    public GameObject artefactDiggerSpawnPointPrefab;
    public GameObject artefactDragonSpawnPointPrefab;
    public GameObject sourcePrefab;
    public GameObject targetPrefab;
    public GameObject flagPrefab;
    public GameObject platePrefab;
    public GameObject swirlPrefab;
    public GameObject infoElementPrefab;
    public GameObject burningCellPrefab;
    public GameObject lockingCellPrefab;
    public GameObject directionPrefab;
    public GameObject shotUpPrefab;

    /// <summary>
    /// These are the local z offsets given to each child through localPosition; the more negative
    /// the value, the further toward -z the child sits. Move direction arrows are furthest at -2.2,
    /// and the burning and locking overlays are nearest the cell at -0.1. All five spawn point
    /// kinds share -0.5 because the cell keeps only one spawn point object at a time.
    /// </summary>
    public const float LAYER_BURNING = -0.1f;
	public const float LAYER_LOCKING = -0.1f;
	public const float LAYER_PLATE = -0.2f;
	public const float LAYER_SPAWN_POINT = -0.5f;
    public const float LAYER_MONSTER_SPAWN_POINT = -0.5f;
    public const float LAYER_PLATE_SPAWN_POINT = -0.5f;
    public const float LAYER_ARTEFACT_DIGGER_SPAWN_POINT = -0.5f;
    public const float LAYER_ARTEFACT_DRAGON_SPAWN_POINT = -0.5f;
    public const float LAYER_SHOT = -0.6f;
    public const float LAYER_FLAG = -1.0f;
    public const float LAYER_SWIRL = -1.1f;
    public const float LAYER_TARGET = -2.0f;
    public const float LAYER_SOURCE = -2.0f;
    public const float LAYER_INFO_ELEMENT = -2.1f;
	public const float LAYER_MOVE_DIRECTION = -2.2f;

    public float width = 1.5f;
    public float height = 1.5f;

    /// <summary>
    /// Set from outside through the controller property. Input handling reads it for the selected
    /// tool and the tutorial and blocked states.
    /// </summary>
    EditorController m_controller;
    EditorCellModel m_model;
    GameObject m_spawnPoint;
    /// <summary>
    /// Set by ApplyTool and cleared in Update, so a press and an enter event that arrive before the
    /// next Update apply the tool only once.
    /// </summary>
    bool m_isMouseHandled = false;
    GameObject m_source;
    GameObject m_target;
    GameObject m_flag;
    GameObject m_plate;
    GameObject m_infoElement;
    GameObject m_burningCell;
    GameObject m_lockingCell;
    GameObject m_direction;
    /// <summary>
    /// Holds one slot per shot direction, indexed 0 to 3 in the same order as cellShot.directions;
    /// the index also sets each shot's rotation.
    /// </summary>
    GameObject[] m_shots = new GameObject[4];
    GameObject m_swirl;

    public EditorController controller
    {
        set
        {
			m_controller = value;
        }

        get
        {
			return m_controller;
        }
    }

    public EditorCellModel model
    {
        get 
        {
            return m_model;
        }
    }

    void Update()
    {
        m_isMouseHandled = false;
    }

    public void SetModel(EditorCellModel model)
    {
        // Null is ignored, and once a model is bound any other model is refused. Passing the same
        // model again is allowed, and ModelChanged relies on that to refresh the children.
        if (model == null || (m_model != null && m_model != model))
        {
            return;
        }

        m_model = model;
		// Only the cell's own renderer follows IsActive; the child markers below are synced
		// whether or not the cell is active.
		renderer.enabled = m_model.IsActive();
        UpdateDirection();
        UpdateModifier();
        UpdatePlate();
        UpdateSpawnPoint();
        UpdateFlag();
        UpdateSwirl();
        UpdateTarget();
        UpdateSource();
        UpdateInfoElement();
        UpdateCellShot();
    }

    void UpdateSpawnPoint()
    {
        // The spawn marker is always destroyed and rebuilt, unlike the other markers, so the
        // m_spawnPoint == null tests below always pass. At most one of the five kinds ends up
        // present, and SpawnPointType.None or a missing prefab leaves the cell with none.
        if (m_spawnPoint != null)
        {
            Destroy(m_spawnPoint);
            m_spawnPoint = null;
        }

        if (m_model.spawnPoint == (int)SpawnPointType.Ball && m_spawnPoint == null 
            && spawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(spawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
			m_spawnPoint.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_SPAWN_POINT);
            m_spawnPoint.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else if (m_model.spawnPoint == (int)SpawnPointType.Monster && m_spawnPoint == null
            && monsterSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(monsterSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_MONSTER_SPAWN_POINT);
            m_spawnPoint.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else if (m_model.spawnPoint == (int)SpawnPointType.Plate && m_spawnPoint == null
            && plateSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(plateSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_PLATE_SPAWN_POINT);
            m_spawnPoint.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else if (m_model.spawnPoint == (int)SpawnPointType.ArtefactDigger && m_spawnPoint == null
            && artefactDiggerSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(artefactDiggerSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_ARTEFACT_DIGGER_SPAWN_POINT);
            m_spawnPoint.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else if (m_model.spawnPoint == (int)SpawnPointType.ArtefactDragon && m_spawnPoint == null
            && artefactDragonSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(artefactDragonSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_ARTEFACT_DRAGON_SPAWN_POINT);
            m_spawnPoint.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }

    void UpdateFlag()
    {
		// The flag is created once when the value becomes nonzero and is kept while it stays
		// nonzero, so a change between two nonzero values does not rebuild it; zero removes it.
		// Plate, swirl, target, source and info element follow the same pattern.
		if (m_model.flag == 0)
		{
            if (m_flag != null)
            {
                Destroy(m_flag);
                m_flag = null;
            }
		}
		else if (m_flag == null && flagPrefab != null)
		{
			m_flag = Instantiate(flagPrefab) as GameObject;
			m_flag.transform.parent = transform;
			m_flag.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_FLAG);
		}
    }

    void UpdatePlate()
    {
        if (m_model.plate == 0)
        {
            if (m_plate != null)
            {
				Destroy(m_plate);
				m_plate = null;
            }
        }
        else if (m_plate == null && platePrefab != null)
        {
            m_plate = Instantiate(platePrefab) as GameObject;
            m_plate.transform.parent = transform;
            m_plate.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_PLATE);
        }
    }

    void UpdateSwirl()
    {
		if (!m_model.cellSwirl.active)
		{
			if (m_swirl != null)
			{
				Destroy(m_swirl);
				m_swirl = null;
			}
		}
		else if (m_swirl == null && swirlPrefab != null)
		{
			m_swirl = Instantiate(swirlPrefab) as GameObject;
			m_swirl.transform.parent = transform;
			m_swirl.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_SWIRL);
		}
    }

    void UpdateTarget()
    {
        if (m_model.target == 0)
        {
            if (m_target != null)
            {
				Destroy(m_target);
				m_target = null;
            }
        }
        else if (m_target == null && targetPrefab != null)
        {
            m_target = Instantiate(targetPrefab) as GameObject;
            m_target.transform.parent = transform;
            m_target.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_TARGET);
            // Target and source are both shrunk to 0.7 of the prefab size.
            m_target.transform.localScale = Vector3.one * 0.7f;
        }
    }

    void UpdateSource()
    {
        if (m_model.source == 0)
        {
            if (m_source != null)
            {
                Destroy(m_source);
                m_source = null;
            }
        }
        else if (m_source == null && sourcePrefab != null)
        {
            m_source = Instantiate(sourcePrefab) as GameObject;
            m_source.transform.parent = transform;
            // The source is also raised 0.35 along local y from the cell centre, while the target
            // stays centred.
            m_source.transform.localPosition = new Vector3(0.0f, 0.35f, LAYER_SOURCE);
            m_source.transform.localScale = Vector3.one * 0.7f;
        }
    }

    void UpdateInfoElement()
    {
        if (m_model.infoElement == 0)
        {
            if (m_infoElement != null)
            {
                Destroy(m_infoElement);
                m_infoElement = null;
            }
        }
        else if (m_infoElement == null && infoElementPrefab != null)
        {
            m_infoElement = Instantiate(infoElementPrefab) as GameObject;
            m_infoElement.transform.parent = transform;
            m_infoElement.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_INFO_ELEMENT);
        }
    }

    void UpdateDirection()
    {
        // Unlike the other markers, an existing arrow is kept but its rotation is applied again on
        // every call, so a change of direction only turns it.
        if (m_model.direction == Direction.None)
        {
			if (m_direction != null)
			{
				Destroy(m_direction);
				m_direction = null;
			}	
        }
		else if (directionPrefab != null)
		{
			if (m_direction == null)
			{
				m_direction = Instantiate(directionPrefab) as GameObject;
				m_direction.transform.parent = transform;
				m_direction.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_MOVE_DIRECTION);
			}
			
			// Top leaves rot at 0. Each later step in the order Right, Bottom, Left adds -90
			// degrees, so Left gives rot 3 and a z angle of -270.
			int rot = 0;
			switch (m_model.direction)
			{
			case Direction.Right:
				rot = 1;
				break;
			case Direction.Bottom:
				rot = 2;
				break;
			case Direction.Left:
				rot = 3;
				break;
			}
			
			m_direction.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -90.0f * rot);
		}
    }

    void UpdateModifier()
    {
        // Removal runs before creation, so each overlay follows its own flag; burning and locking
        // can both be present at once.
        if (!m_model.isBurning && m_burningCell != null)
        {
            DestroyItem(ref m_burningCell);
        }

		if (!m_model.isLocking && m_lockingCell != null)
		{
			DestroyItem(ref m_lockingCell);
		}

        if (m_model.isBurning && m_burningCell == null && burningCellPrefab != null)
        {
            m_burningCell = Instantiate(burningCellPrefab) as GameObject;
            m_burningCell.transform.parent = transform;
            m_burningCell.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_BURNING);
			// Random.Range with int arguments returns 0 to 3, so the z turn is 0, 90, 180 or 270
			// degrees. It is chosen only when the overlay is created, so a refresh does not spin
			// it.
			m_burningCell.transform.localEulerAngles = new Vector3(180.0f, 0.0f, 90.0f * Random.Range(0, 4));
        }

		if (m_model.isLocking && m_lockingCell == null && lockingCellPrefab != null)
		{
			m_lockingCell = Instantiate(lockingCellPrefab) as GameObject;
			m_lockingCell.transform.parent = transform;
			m_lockingCell.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_LOCKING);
            m_lockingCell.transform.localEulerAngles = new Vector3(180.0f, 0.0f, 90.0f * Random.Range(0, 4));
        }
    }

    void UpdateCellShot()
    {
        // Without the prefab this returns before m_shots is touched, so any shots already shown
        // are left as they are. The loop reads four entries of directions.
        if (shotUpPrefab == null)
        {
            return;
        }

        bool[] directions = m_model.cellShot.directions;
        for (int dir=0; dir<4; dir++)
        {
            if (m_shots[dir] != null && !directions[dir])
            {
                GameObject shot = m_shots[dir];
                // DestroyItem nulls only the local copy, so the slot is cleared explicitly on the
                // next line.
                DestroyItem(ref shot);
                m_shots[dir] = null;
            }
            else if (m_shots[dir] == null && directions[dir])
            {
				GameObject shot = Instantiate(shotUpPrefab) as GameObject;
				m_shots[dir] = shot;
                shot.transform.parent = transform;
                shot.transform.localPosition = new Vector3(0.0f, 0.0f, LAYER_SHOT);
                // Slot 0 is left unrotated, and each later slot turns a further -90 degrees; for
                // example, dir 2 gives -180.
                shot.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -90.0f * dir);
            }
        }
    }

    /// <summary>
    /// Runs SetModel again with the bound model. SetModel accepts this because the model is the
    /// same one.
    /// </summary>
    public void ModelChanged()
    {
        SetModel(m_model);
    }

    void OnMouseEnter()
    {
        // Fires when the pointer enters the cell while Fire1 is held, so a drag paints the tool
        // across every cell it passes.
        if (Input.GetButton("Fire1"))
        {
			ApplyTool();
        }
    }

    void OnMouseDown()
    {
        if (Input.GetButtonDown("Fire1"))
        {            
            if (ValidateTouch()) ApplyTool();
        }
    }

    /// <summary>
    /// With no touches the event came from a mouse and is accepted. With touches, it is accepted
    /// only if a touch that began this frame casts a ray from the main camera that hits this cell's
    /// collider within 100 units. Moved or stationary touches are ignored.
    /// </summary>
    bool ValidateTouch()
    {
        if (Input.touchCount <= 0)
        {
            return true;
        }

        for (int i = 0; i < Input.touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(i).position);
                RaycastHit hit;

                if (collider.Raycast(ray, out hit, 100.0f))
                {
                    return true;
                }   
            }
        }

        return false;
    }

    void OnMouseUpAsButton()
    {
        // Tutorial edits act on release over the cell rather than on press or drag. Outside
        // tutorial mode this does nothing.
        if (!m_controller.isTutorial)
        {
            return;
        }

        m_controller.ApplyTutorialTool(this);
    }

    void ApplyTool()
    {
        if (m_isMouseHandled)
        {
            return;
        }
        // The flag is set before the remaining guards, so an attempt that is then ignored still
        // uses up the single application allowed before the next Update.
        m_isMouseHandled = true;

        if (m_controller == null)
        {
            return;
        }

        if (m_controller.isTutorial || m_controller.isBlocked)
        {
            return;
        }

		// Source and Target are not applied here; the controller turns cell colliders off while
		// either of them is selected.
		if (m_controller.selectedCellType == (int)EditorInventoryItemType.Source
            || m_controller.selectedCellType == (int)EditorInventoryItemType.Target)
        {
            return;
        }

        print("ApplyTool " + m_controller.selectedCellType + ", " 
            + (m_model != null ? "" + m_model.row + ", " + m_model.col : "model=null"));

        // Each spawn tool is a toggle. Applying the kind already present clears it, and applying a
        // different kind replaces the current one, because the model holds a single spawn point
        // value.
        if (m_controller.selectedCellType == (int)EditorInventoryItemType.SpawnBall)
        {
            if (m_model.spawnPoint == (int)SpawnPointType.Ball)
            {
                m_model.spawnPoint = (int)SpawnPointType.None;
            }
            else
            {
                m_model.spawnPoint = (int)SpawnPointType.Ball;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.SpawnMonster)
        {
            if (m_model.spawnPoint == (int)SpawnPointType.Monster)
            {
                m_model.spawnPoint = (int)SpawnPointType.None;
            }
            else
            {
                m_model.spawnPoint = (int)SpawnPointType.Monster;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.SpawnPlate)
        {
            if (m_model.spawnPoint == (int)SpawnPointType.Plate)
            {
                m_model.spawnPoint = (int)SpawnPointType.None;
            }
            else
            {
                m_model.spawnPoint = (int)SpawnPointType.Plate;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.SpawnArtefactDigger)
        {
            if (m_model.spawnPoint == (int) SpawnPointType.ArtefactDigger)
            {
                m_model.spawnPoint = (int) SpawnPointType.None;
            }
            else
            {
                m_model.spawnPoint = (int)SpawnPointType.ArtefactDigger;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.SpawnArtefactDragon)
        {
            if (m_model.spawnPoint == (int)SpawnPointType.ArtefactDragon)
            {
                m_model.spawnPoint = (int)SpawnPointType.None;
            }
            else
            {
                m_model.spawnPoint = (int)SpawnPointType.ArtefactDragon;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.ShootTop)
        {
            // Each shoot tool passes exactly one true flag to cellShot.Toggle, for its own
            // direction.
            m_model.cellShot.Toggle(true, false, false, false);
            ModelChanged();
        }
		else if (m_controller.selectedCellType == (int)EditorInventoryItemType.ShootRight)
		{
			m_model.cellShot.Toggle(false, true, false, false);
            ModelChanged();
        }
		else if (m_controller.selectedCellType == (int)EditorInventoryItemType.ShootBottom)
		{
			m_model.cellShot.Toggle(false, false, true, false);
            ModelChanged();
        }
		else if (m_controller.selectedCellType == (int)EditorInventoryItemType.ShootLeft)
		{
			m_model.cellShot.Toggle(false, false, false, true);
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.ArrowCW)
        {
            // An empty cell becomes a wall first. The direction then steps clockwise: None goes to
            // Top, and Left wraps back to Top, so this tool never returns a cell to None. Ground
            // or Wall is needed to clear the arrow.
            if (m_model.type == (int)CellType.Empty)
            {
                m_model.type = (int)CellType.Wall;
            }

            switch (m_model.direction)
            {
                case Direction.None:
                    m_model.direction = Direction.Top;
                    break;
                case Direction.Top:
                    m_model.direction = Direction.Right;
                    break;
                case Direction.Right:
                    m_model.direction = Direction.Bottom;
                    break;
                case Direction.Bottom:
                    m_model.direction = Direction.Left;
                    break;
                case Direction.Left:
                    m_model.direction = Direction.Top;
                    break;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.Ground)
        {
            // Ground and Wall also reset the direction and the modifier, not just the type.
            m_model.type = (int)CellType.Empty;
            m_model.direction = Direction.None;
            m_model.modifier = (int)CellModifier.None;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == (int)EditorInventoryItemType.Wall)
        {
            m_model.type = (int)CellType.Wall;
            m_model.direction = Direction.None;
            m_model.modifier = (int)CellModifier.None;
            ModelChanged();
        }
        else
        {
            // Any other tool is handled as a modifier toggle. Applying the modifier the cell
            // already has sets None and leaves the type alone. Applying a different one stores it
            // and makes the cell a wall. For example, Burn on an unmodified cell stores Burn's
            // value and sets type Wall; Burn again sets None.
            int modelModifier = SelectedCellTypeToModelModifier(m_controller.selectedCellType);
            if (modelModifier == m_model.modifier)
            {
                m_model.modifier = (int)CellModifier.None;
            }
            else
            {
                m_model.modifier = modelModifier;
                m_model.type = (int)CellType.Wall;
            }
            ModelChanged();
        }
    }

    int SelectedCellTypeToModelModifier(int selectedCellType)
    {
        // Burn and Lock return their own numeric value, so the stored modifier equals the
        // inventory item value. Every other tool returns CellModifier.None.
        int ret = (int)CellModifier.None;
        switch (selectedCellType)
        {
            case (int)EditorInventoryItemType.Burn:
			case (int)EditorInventoryItemType.Lock:
				ret = selectedCellType;
				break;
        }

		return ret;
    }

	public void EnableWallSelection(bool enable)
	{
		// Passing true turns this cell's collider off, so the cell gets no mouse events and no
		// raycast hits; passing false turns the collider back on.
		collider.enabled = !enable;
	}

    void DestroyItem(ref GameObject o)
    {
        // Null-safe destroy. Because o is passed by ref, the caller's field is cleared as well.
        if (o != null)
        {
            Destroy(o);
            o = null;
        }
    }

    void OnDestroy()
    {
        // Reading renderer.material gives the renderer its own material instance, and that
        // instance is destroyed here along with the cell.
        DestroyImmediate(renderer.material);

        DestroyItem(ref m_direction);
		DestroyItem(ref m_burningCell);
		DestroyItem(ref m_lockingCell);

		DestroyItem(ref m_flag);
		DestroyItem(ref m_plate);
        DestroyItem(ref m_source);
		DestroyItem(ref m_target);
        DestroyItem(ref m_infoElement);

        // Each shot slot is destroyed and cleared before the array itself is dropped.
        for (int i=0; i<m_shots.Length; i++)
        {
            DestroyItem(ref m_shots[i]);
            m_shots[i] = null;
        }
        m_shots = null;

        m_controller = null;
        m_model = null;
    }
}
