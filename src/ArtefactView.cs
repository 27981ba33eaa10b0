/*
 * Renders a board artefact on top of the base ball view and turns model changes into visuals.
 * SetModel is the main entry: it picks a per-type scale, facing and LeanTween move or rotate
 * tweens, snapping instantly when m_boardBalls is null, then clears m_isEating and the model's
 * isSelfMoving flag. Deletion goes through EffectDelete, which shows a health-point fly text once
 * and then routes to the monster or the artefact kill path. A negative m_deleteTime means no
 * delete effect has started yet. Colour, shader and alpha overrides reach named child renderers,
 * and the Animator helpers fire triggers only for certain artefact types.
 */
using UnityEngine;

public class ArtefactView : BallView
{
	public GameObject monsterKillSwordPrefab;
	public GameObject monsterKillEffectPrefab;
	public GameObject fxStoneBreakPrefab;
	public GameObject fxWizardAttackPrefab;
	public GUIText flyingTextPrefab;

	/// <summary>
	/// Set on the first EffectDelete call so the health-point fly text appears once, even if
	/// EffectDelete runs again.
	/// </summary>
	protected bool m_deleteHandled = false;
	
	/// <summary>
	/// Target rotations computed in SetModel: m_endRotation for the view object, m_endBackRotation
	/// for a python tail; m_endPoint is the board cell position, keeping the current z.
	/// </summary>
	protected Quaternion m_endRotation;
	protected Quaternion m_endBackRotation;
	protected Vector3    m_endPoint;
	protected GameObject m_tail;

	/// <summary>
	/// Only SetHead writes this; the class exposes it through isHead.
	/// </summary>
	protected bool m_isHead;
	/// <summary>
	/// Set by AnimateEat and cleared at the end of every SetModel; while true, a self-moving digger
	/// or piranha skips the move trigger right after its eat trigger.
	/// </summary>
	protected bool m_isEating;
	
	/// <summary>
	/// Non-movable artefacts get no selection effect at all.
	/// </summary>
	protected override void EffectSelected()
	{
		if(!m_model.movable)
		{
			return;
		}
		base.EffectSelected();
	}
	
	protected override void Start()
	{
		base.Start();
	}
    /// <summary>
    /// Reading renderer.material gives each object its own material instance in Unity; this
    /// releases it, preferring the view object's renderer and falling back to this object's own.
    /// </summary>
    protected override void OnDestroy()
    {
        if (m_viewObject != null && m_viewObject.renderer != null)
        {
            DestroyImmediate(m_viewObject.renderer.material);
        }
        else if (renderer != null)
        {
            DestroyImmediate(renderer.material);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Mutable takes its shader from the "ball_outer" child; if that child is missing, m_baseShader
    /// stays unchanged.
    /// </summary>
    protected override void SaveBaseShader()
    {
        if (m_model == null)
        {
            return;
        }
        ArtefactType type = (m_model as ArtefactModel).type;
        if (type == ArtefactType.Mutable)
        {
            Transform tr = m_viewObject.transform.FindChild("ball_outer");
            if (tr != null)
            {
                m_baseShader = tr.renderer.material.shader;
            }
        }
        else
        {
            base.SaveBaseShader();
        }
    }

	/// <summary>
	/// Every branch keys on the artefact type. Off the board (m_boardBalls null), rotations are
	/// applied at once. On the board, tweens are chained with delays. The flags reset at the end
	/// mean self-motion is applied only in the SetModel call that follows the model setting
	/// isSelfMoving.
	/// </summary>
	public override void SetModel(BallModel model)
	{
		base.SetModel(model);
		
		ArtefactModel m = m_model as ArtefactModel;
		
		// A negative nextColorType means no next colour; SetNextColor only acts on Mutable.
		if(m.nextColorType >= 0)
		{
			SetNextColor();
		}
		// The python branch below overrides this to false.
		m_effectAppearMove = m.isMonster || m.isLikeBall;
		
		// Age 0 takes its scale from SELECTED_CYCLE_PAUSE, age 1 gives 0.6, and any other age
		// leaves the scale alone.
		if(m.type == ArtefactType.Pearl)
		{
			float newScale = 0.0f;
			switch(m.age)
			{
			case 0:
				newScale = SELECTED_CYCLE_PAUSE;
				break;
			case 1:
				newScale = 0.6f;
				break;
			}
			if(newScale > 0.0f)
			{
				m_localScale = new Vector3(newScale, newScale, newScale);
				// Pearls are only snapped smaller here; a smaller current scale is left for the
				// m_updateScale path.
				if(transform.localScale.x > m_localScale.x)
				{
					transform.localScale = m_localScale;
				}
				m_updateScale = true;
			}
		}
		else if(m.type == ArtefactType.Ice)
		{
			float newScale = 0.0f;
			switch(m.age)
			{
			case 0:
				break;
			case 1:
				newScale = 0.7f;
				break;
			case 2:
				newScale = 0.5f;
				break;
			}
			if(newScale > 0.0f)
			{
				m_localScale = new Vector3(newScale, newScale, newScale);
				// Ice is only snapped larger: current 0.5 with target 0.7 jumps to 0.7 at once,
				// while current 0.7 with target 0.5 is left to m_updateScale.
				if(transform.localScale.x < m_localScale.x)
				{
					transform.localScale = m_localScale;
				}
				m_updateScale = true;
			}
		}
		else if(m.type == ArtefactType.ColorFrog || m.type == ArtefactType.Turtle || m.type == ArtefactType.MovingStone)
		{
			float oldAngle = 0.0f;
			switch(m.beforeMoveDir)
			{
			case Direction.Top   : oldAngle = 0.0f;   break;
			case Direction.Right : oldAngle = 90.0f;  break;
			case Direction.Bottom: oldAngle = 180.0f; break;
			case Direction.Left  : oldAngle = 270.0f; break;
			}
			
			if(m.type == ArtefactType.MovingStone)
			{
				oldAngle = 180.0f;
				if(oldAngle >= 360.0f)
				{
					oldAngle -= 360.0f;
				}
			}
			
			// Only the z Euler angle is replaced, so x and y tilt survive; q2 holds the facing
			// before the move.
			Quaternion q1 = m_viewObject.transform.rotation;
			Vector3    v1 = q1.eulerAngles;
			v1.z = oldAngle;
			q1.eulerAngles = v1;
			Quaternion q2 = q1;
			
			float newAngle = 0.0f;
			switch(m.dir)
			{
			case Direction.Top   : newAngle = 0.0f;   break;
			case Direction.Right : newAngle = 90.0f;  break;
			case Direction.Bottom: newAngle = 180.0f; break;
			case Direction.Left  : newAngle = 270.0f; break;
			}
			
			if(m.type == ArtefactType.MovingStone)
			{
				newAngle = 180.0f;
				if(newAngle >= 360.0f)
				{
					newAngle -= 360.0f;
				}
			}
			
			q1 = m_viewObject.transform.rotation;
			v1 = q1.eulerAngles;
			v1.z = newAngle;
			q1.eulerAngles = v1;
			m_endRotation = q1;
			
			if(m_boardBalls == null)
			{
				m_viewObject.transform.rotation = m_endRotation;
			}
			else
			{
				m_endPoint   = m_boardBalls.boardCells.GetPosition(m.row, m.col);
				m_endPoint.z = transform.position.z; // save z after fall effect
				
				float totalTime  = 0.0f;
				float delay      = 0.0f;
				float cycleTime  = 0.0f;

				// Three chained steps. If the view has drifted more than 5 degrees from the
				// pre-move facing, it turns back over SELECTED_CYCLE_PAUSE and everything after
				// waits that long. A self-move then runs for 0.5 s. Finally a direction change
				// rotates after totalTime + delay. Example with all three: realign at 0, move from
				// SELECTED_CYCLE_PAUSE, turn at SELECTED_CYCLE_PAUSE + 0.5.
				if(Quaternion.Angle(m_viewObject.transform.rotation, q2) > 5.0f)
				{
					cycleTime = SELECTED_CYCLE_PAUSE;
					delay = cycleTime;
					LeanTween.rotateZ(m_viewObject, oldAngle, cycleTime).setEase(LeanTweenType.easeInOutSine);
					AnimatorMove();
				}
				
				if(m.isSelfMoving)
				{
					// Cancels tweens already running on the root object so an earlier move doesn't
					// compete with this one.
					LeanTween.cancel(gameObject);
					float distance = Vector3.Magnitude(m_endPoint - transform.position);
					if(distance > 0.1f)
					{
						totalTime = 0.5f;
						LeanTween.move(gameObject, m_endPoint, totalTime).setDelay(delay).setEase(LeanTweenType.easeOutSine);
						AnimatorMove();
					}
				}
				
				if(Quaternion.Angle(q2, m_endRotation) > 5.0f)
				{
					cycleTime = SELECTED_CYCLE_PAUSE;
					LeanTween.rotateZ(m_viewObject, newAngle, cycleTime).setDelay(totalTime + delay).setEase(LeanTweenType.easeInOutSine);
					AnimatorMove();
				}
			}
		}
		else if(m.type == ArtefactType.Lizard || m.type == ArtefactType.ColorLizard)
		{
			float rotateAngle = 37.0f;
			Vector3 rotateAxis = Vector3.up;

			float oldAngle_X = 0.0f;
			float newAngle_X = 0.0f;

			float oldAngle_Y = 0.0f;
			float newAngle_Y = 0.0f;
			
			switch(m.beforeMoveDir)
			{
			case Direction.Top   :
				rotateAxis = Vector3.right;
				
				oldAngle_X = rotateAngle;
				oldAngle_Y = 0.0f;
				break;
				
			case Direction.Right :
				rotateAxis = Vector3.down;
				
				oldAngle_X = 0.0f;
				oldAngle_Y = -rotateAngle;
				break;
				
			case Direction.Bottom:
				rotateAxis = Vector3.left;
				
				oldAngle_X = -rotateAngle;
				oldAngle_Y = 0.0f;
				break;
				
			case Direction.Left  :
				rotateAxis = Vector3.up;
				
				oldAngle_X = 0.0f;
				oldAngle_Y = rotateAngle;
				break;
			}
			
			Quaternion q1 = m_viewObject.transform.rotation;
			Vector3    v1 = q1.eulerAngles;
			v1.x = oldAngle_X;
			v1.y = oldAngle_Y;
			q1.eulerAngles = v1;
			Quaternion q2 = q1;

			switch(m.dir)
			{
			case Direction.Top   :
				newAngle_X = rotateAngle;
				newAngle_Y = 0.0f;
				break;
				
			case Direction.Right :
				newAngle_X = 0.0f;
				newAngle_Y = -rotateAngle;
				break;
				
			case Direction.Bottom:
				newAngle_X = -rotateAngle;
				newAngle_Y = 0.0f;
				break;
				
			case Direction.Left  :
				newAngle_X = 0.0f;
				newAngle_Y = rotateAngle;
				break;
			}
			
			q1 = m_viewObject.transform.rotation;
			v1 = q1.eulerAngles;
			v1.x = newAngle_X;
			v1.y = newAngle_Y;
			q1.eulerAngles = v1;
			m_endRotation = q1;
			
			if(m_boardBalls == null)
			{
				m_viewObject.transform.rotation = m_endRotation;
			}
			else
			{
				m_endPoint   = m_boardBalls.boardCells.GetPosition(m.row, m.col);
				m_endPoint.z = transform.position.z; // save z after fall effect
				
				float totalTime  = 0.0f;
				float delay      = 0.0f;
				float cycleTime  = 0.0f;
				
				if(Quaternion.Angle(m_viewObject.transform.rotation, q2) > 5.0f)
				{
					// Realignment here is a fixed 0.2 s linear turn, shorter than the turn in the
					// frog branch.
					cycleTime = 0.2f;
					delay = cycleTime;
					LeanTween.rotate(m_viewObject, q2.eulerAngles, cycleTime).setEase(LeanTweenType.linear);
				}
				
				if(m.isSelfMoving)
				{
					LeanTween.cancel(gameObject);
					float distance = Vector3.Magnitude(m_endPoint - transform.position);
					if(distance > 0.1f)
					{
						// Move time grows with distance at 0.08 s per unit. Example: distance 3.2
						// gives 0.256 s and round(3.2 / 1.6) = 2 full turns, 720 degrees. Distance
						// 0.7 rounds to 0 turns, so the piece slides without rolling.
						totalTime = distance * 0.08f;
						LeanTween.move(gameObject, m_endPoint, totalTime).setDelay(delay).setEase(LeanTweenType.linear);
						LeanTween.rotateAround(gameObject, rotateAxis, Mathf.Round(distance / 1.6f)*360.0f, totalTime).setDelay(delay);
					}
				}
				
				if(Quaternion.Angle(q2, m_endRotation) > 5.0f)
				{
					cycleTime = SELECTED_CYCLE_PAUSE;
					LeanTween.rotate(m_viewObject, m_endRotation.eulerAngles, cycleTime).setDelay(totalTime + delay).setEase(LeanTweenType.easeInOutSine);
				}
			}
		}
		else if(m.type == ArtefactType.Digger      || m.type == ArtefactType.ColorDigger || 
		        m.type == ArtefactType.Piranha     || m.type == ArtefactType.ColorPiranha || 
		        m.type == ArtefactType.WhiteDigger)
		{
			if(m_boardBalls == null)
			{
				AnimatorIdle();
			}
			else
			{
				m_endPoint   = m_boardBalls.boardCells.GetPosition(m.row, m.col);
				m_endPoint.z = transform.position.z; // save z after fall effect
				
				if(m.isSelfMoving)
				{
					LeanTween.cancel(gameObject);
					if(Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
					{
						float totalTime = 1.0f;
						LeanTween.move(gameObject, m_endPoint, totalTime).setEase(LeanTweenType.easeOutExpo);
					}
					// Skipped right after AnimateEat so the eat trigger is not followed by a move
					// trigger.
					if(!m_isEating)
					{
						AnimatorMove();
					}
				}
				else
				{
					// AnimatorIdle only fires for Left or Right facing; other directions trigger
					// nothing.
					AnimatorIdle();
				}
			}
		}
		else if(m.type == ArtefactType.Dragon      || m.type == ArtefactType.ColorDragon || m.type == ArtefactType.WhiteDragon)
		{
			float newScale = 1.0f;
			switch(m.age)
			{
			case 1:
				newScale = 1.4f;
				break;
			}
			if(newScale > 0.0f)
			{
				m_localScale = new Vector3(newScale, newScale, newScale);
				m_updateScale = true;
			}

			float newAngle = 0.0f;
			
			switch(m.dir)
			{
			case Direction.Left:
				newAngle = 180.0f;
				break;
			default:
				break;
			}
			
			Quaternion q = m_viewObject.transform.rotation;
			Vector3    v = q.eulerAngles;
			v.y = newAngle;
			q.eulerAngles = v;
			m_endRotation = q;

			// Only age 0 on the board animates the turn: 1 s, after a 1 s delay, and only when
			// more than 10 degrees off. Every other case snaps.
			if(m_boardBalls == null || m.age != 0)
			{
				m_viewObject.transform.rotation = m_endRotation;
			}
			else
			{
				float delay = 1.0f;
				if(Quaternion.Angle(m_viewObject.transform.rotation, m_endRotation) > 10.0f)
				{
					LeanTween.rotateY(m_viewObject, newAngle, 1.0f).setDelay(delay).setEase(LeanTweenType.easeOutExpo);
				}
			}
		}
		else if(m.type == ArtefactType.Horse      || m.type == ArtefactType.ColorHorse)
		{
			if(m_boardBalls != null)
			{
				m_endPoint   = m_boardBalls.boardCells.GetPosition(m.row, m.col);
				m_endPoint.z = transform.position.z; // save z after fall effect
				
				float totalTime = 0.0f;
				if(m.isSelfMoving)
				{
					LeanTween.cancel(gameObject);
					if(Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
					{
						totalTime = 1.0f;
						LeanTween.move(gameObject, m_endPoint, totalTime).setEase(LeanTweenType.easeOutExpo);
					}
				}
			}
		}
		else if(m.isPython)
		{
			m_effectAppearMove = false;
			
			// The view object must have a child named "tail"; FindChild returns null otherwise and
			// .gameObject would throw.
			m_tail = m_viewObject.transform.FindChild("tail").gameObject;
			
			// Head: Top 270, Right 0, Bottom 90, Left 180. The tail maps Right to 180 and Left to
			// 0, mirroring the head; unmatched directions stay at 180.
			float headAngle = 180.0f;
			float tailAngle = 180.0f;
			
			switch(m.dir)
			{
			case Direction.Top   : headAngle = 270.0f; break;
			case Direction.Right : headAngle = 0.0f;   break;
			case Direction.Bottom: headAngle = 90.0f;  break;
			case Direction.Left  : headAngle = 180.0f; break;
			}
			
			switch(m.backDir)
			{
			case Direction.Top   : tailAngle = 270.0f; break;
			case Direction.Right : tailAngle = 180.0f; break;
			case Direction.Bottom: tailAngle = 90.0f;  break;
			case Direction.Left  : tailAngle = 0.0f;   break;
			}
			
			Quaternion q = m_viewObject.transform.rotation;
			Vector3    v = q.eulerAngles;
			v.z = headAngle;
			q.eulerAngles = v;
			m_endRotation = q;
			
			q = m_tail.transform.rotation;
			v = q.eulerAngles;
			v.z = tailAngle;
			q.eulerAngles = v;
			m_endBackRotation = q;

			if(m_boardBalls == null)
			{
				m_viewObject.transform.rotation = m_endRotation;
				m_tail.transform.rotation = m_endBackRotation;
			}
			else
			{
				m_endPoint   = m_boardBalls.boardCells.GetPosition(m.row, m.col);
				m_endPoint.z = transform.position.z; // save z after fall effect
				
				float delay = 0.0f;
				
				// Unlike the other branches, the python always cancels root tweens and moves, over
				// 1 s, whenever it is farther than about 0.316 units from its cell.
				LeanTween.cancel(gameObject);
				if(Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
				{
					delay = 1.0f;
					LeanTween.move(gameObject, m_endPoint, delay).setEase(LeanTweenType.easeOutExpo);
				}
				
				// Only the head keeps the 1 s delay, turning after its move; other segments turn
				// immediately.
				if(m_boardBalls == null || m_model == null || !m_boardBalls.pythons.IsHead(m_model as ArtefactModel))
				{
					delay = 0.0f;
				}
				
				if(Quaternion.Angle(m_viewObject.transform.rotation, m_endRotation) > 10.0f)
				{
					LeanTween.rotateZ(m_viewObject, headAngle, 1.0f).setDelay(delay).setEase(LeanTweenType.easeOutExpo);
				}
				
				if(delay > 0.0f)
				{
					LeanTween.rotateZ(m_tail, tailAngle, 1.0f).setDelay(0.0f).setEase(LeanTweenType.easeOutExpo);
				}
				LeanTween.rotateZ(m_tail, tailAngle, 1.0f).setDelay(delay).setEase(LeanTweenType.easeOutExpo);
			}
		}
		
		// Reset after every branch so the eating and self-moving states apply to one SetModel call
		// only.
		m_isEating = false;
		m.isSelfMoving = false;
	}
	
	/// <summary>
	/// Unmatched directions fall back to up.
	/// </summary>
	protected Vector3 GetDirVector(Direction dir)
	{
		switch(dir)
		{
		case Direction.Top   : return Vector3.up;
		case Direction.Right : return Vector3.right;
		case Direction.Bottom: return Vector3.down;
		case Direction.Left  : return Vector3.left;
		}
		return Vector3.up;
	}
	
	/// <summary>
	/// Each coloured type tints named child parts, and a missing child makes SetChildColor throw.
	/// ColorPython tints both the root and its tail. Pearl is tinted only when IsShowColor is true.
	/// </summary>
	protected override void SetColor()
	{
		ArtefactType type = (m_model as ArtefactModel).type;
		if(type == ArtefactType.ColorMonster1)
		{
			SetChildColor("monster_colored_body", m_model.colorType);
		}
		else if(type == ArtefactType.Lock)
		{
			SetChildColor("cubeman", m_model.colorType);
		}
		else if(type == ArtefactType.Brush)
		{
			SetChildColor("Paint", m_model.colorType);		
		}
		else if(type == ArtefactType.Mutable)
		{
			SetChildColor("ball_outer", m_model.colorType);		
		}
		else if(type == ArtefactType.TweenBall)
		{
			SetChildColor("BallTest1", m_model.colorType);		
			SetChildColor("BallTest2", m_model.colorType);		
		}
		else if(type == ArtefactType.ColorDigger || type == ArtefactType.ColorPiranha)
		{
			SetChildColor("digger_col_body", m_model.colorType);		
		}
		else if(type == ArtefactType.ColorFrog)
		{
			SetChildColor("Jellyfish_Colored", m_model.colorType);		
		}
		else if(type == ArtefactType.ColorLizard)
		{
			SetChildColor("Rolling-Body", m_model.colorType);		
		}
		else if(type == ArtefactType.ColorXWizard)
		{
			SetChildColor("bomber_dress_mesh", m_model.colorType);		
			SetChildColor("bomber_magic_ball", m_model.colorType);		
		}
		else if(type == ArtefactType.ColorPython)
		{
			SetColorSimple();
			SetChildColor("tail", m_model.colorType);		
		}
		else if(type == ArtefactType.Pearl)
		{
			if(m_model.IsShowColor())
			{
				SetColorSimple();		
			}
		}
		else
		{
			SetColorSimple();
		}
	}
	
	protected void SetNextColor()
	{
		ArtefactType type = (m_model as ArtefactModel).type;
		if(type == ArtefactType.Mutable)
		{
			SetChildColor("ball_inner", (m_model as ArtefactModel).nextColorType);		
		}
	}

	
	/// <summary>
	/// Precondition: m_viewObject has a child with that exact name and a renderer; the colour comes
	/// from BallColors.ColorByType.
	/// </summary>
	protected void SetChildColor(string childName, int colorType)
	{
		m_viewObject.transform.FindChild(childName).renderer.material.color = BallColors.ColorByType(colorType);
	}
	
	/// <summary>
	/// Brush and Mutable are multi-part, so after the base call every renderer found by
	/// GetComponentsInChildren, the view object included, gets the shader too.
	/// </summary>
	protected override void SetShader(Shader shader)
	{
		base.SetShader(shader);
		ArtefactType type = (m_model as ArtefactModel).type;
		if(type == ArtefactType.Brush || type == ArtefactType.Mutable)
		{
			Renderer[] renderers = m_viewObject.transform.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in renderers)
			{
				r.material.shader = shader;
			}
		}
	}
	
	/// <summary>
	/// Same renderer set as SetShader; rgb is kept and only alpha changes.
	/// </summary>
	protected override void SetAlpha(float alpha)
	{
		base.SetAlpha(alpha);

		ArtefactType type = (m_model as ArtefactModel).type;
		if(type == ArtefactType.Brush || type == ArtefactType.Mutable)
		{
			Renderer[] renderers = m_viewObject.transform.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in renderers)
			{
				Color c = r.material.color;
				c.a = alpha;
				r.material.color = c;
			}
		}
	}
	
	/// <summary>
	/// Monsters skip the base reaction to position changes; every other artefact uses it.
	/// </summary>
	public override void OnModelPositionChanged(int newRow, int newCol)
	{
		if(!(m_model as ArtefactModel).isMonster)
		{
			base.OnModelPositionChanged(newRow, newCol);
		}
	}
	
	protected override void DestroyThis()
	{
		Destroy(gameObject);
	}
	
	/// <summary>
	/// healthPoints drives the text: 3 shows "+3" in the good colour, -2 shows "-2" in the bad one,
	/// and 0 shows nothing. Monsters that don't turn on delete take the monster path; everything
	/// else, including a null model, takes the artefact path.
	/// </summary>
	protected override void EffectDelete()
	{
		ArtefactModel m = m_model as ArtefactModel;
		if(m != null && !m_deleteHandled)
		{
			m_deleteHandled = true;
			int delta = m.healthPoints;
			if(delta != 0)
			{
				string flyText = (delta > 0 ? "+" : string.Empty) + delta;
				FlyText(flyText, delta > 0);
			}
		}
		
		if(m != null && m.isMonster && !m.turnsOnDelete)
		{
			EffectDeleteMonster();
		}
		else
		{
			EffectDeleteArtefact();
		}
	}
	
	/// <summary>
	/// Stones run once while m_deleteTime is negative: particles only when hit by hammer,
	/// lightning, bomb or shot, then the break effect, a 0.1 s shrink to zero and destruction after
	/// 0.1 s. Other artefacts start the kill animation once but call base.EffectDelete on every
	/// call.
	/// </summary>
	protected void EffectDeleteArtefact()
	{
		ArtefactModel m = m_model as ArtefactModel;
		if(m != null && (m.type == ArtefactType.Stone || m.type == ArtefactType.MovingStone))
		{
			if(m_deleteTime < 0.0f)
			{
                if (m_hammer || m_lightning || m_bomb || m_shot)
                {
                    TryEmitParticles();
                }

				EffectBreakStone();
				
				m_deleteTime = 0.1f;
				LeanTween.scale(gameObject, Vector3.zero, m_deleteTime);
				Destroy(gameObject, m_deleteTime);
			}
		}
		else
		{
			if(m_deleteTime < 0.0f)
			{
				AnimatorKill();
			}
			base.EffectDelete();
		}
	}
	
	/// <summary>
	/// Timeline from the call: particles and the kill trigger at 0 s; at 0.7 s a 1080-degree spin
	/// and a 1 s path flight toward GetEndPosition; at 0.85 s effect particles. Setting
	/// m_deleteTime to 0 blocks re-entry.
	/// </summary>
	protected void EffectDeleteMonster()
	{
		if(m_deleteTime < 0.0f)
		{
            TryEmitParticles();

			LeanTween.cancel(gameObject);
			
			deleteTime = 1.0f;
			
			m_deleteTime = 0.0f;

			AnimatorKill();

			float effectDelay = 0.7f;
			float moveTime    = deleteTime;

			LeanTween.rotateAround(gameObject, Vector3.forward, 720.0f + 360.0f, 1.0f).setDelay(effectDelay);
			LeanTween.move(gameObject, MakePath(transform.position, GetEndPosition(), 0.8f, 0.2f, 0.8f, 0.2f), moveTime).setDelay(effectDelay).setEase(LeanTweenType.linear).setOnComplete(
				(x) =>
				{
					if(m_effectFly != null)
					{
						m_effectFly.transform.parent = null;
						m_effectFly.particleEmitter.emit = false;
						Destroy(m_effectFly, 3.0f);
					}
					Destroy(gameObject);
				}
			);

			// Invoke looks the method up by name, so renaming EmitEffectParticles breaks this call
			// without a compile error.
			Invoke("EmitEffectParticles", effectDelay + 0.15f);

			if(!m_hammer && !m_lightning && !m_bomb)
			{
	            MonsterKillSwordEffect();
	            MonsterKillEffect();
			}
		}
	}
	
    /// <summary>
    /// Spawned under the same parent, pushed 1 unit along its own z axis, removed after 1 s;
    /// nothing happens without a prefab.
    /// </summary>
    private void MonsterKillSwordEffect()
    {
        if (monsterKillSwordPrefab != null)
        {
            GameObject swordEffect = Instantiate(monsterKillSwordPrefab, transform.position, monsterKillSwordPrefab.transform.rotation) as GameObject;
            swordEffect.transform.parent = transform.parent;
            swordEffect.transform.Translate(0.0f, 0.0f, 1.0f);
            Destroy(swordEffect, 1.0f);
        }
    }

	/// <summary>
	/// Optional effect with a 2 s lifetime, parented beside this object.
	/// </summary>
	private void MonsterKillEffect()
	{
		if(monsterKillEffectPrefab != null)
		{
			GameObject killEffect = Instantiate(monsterKillEffectPrefab, transform.position, monsterKillEffectPrefab.transform.rotation) as GameObject;
			killEffect.transform.parent = transform.parent;
			Destroy(killEffect, 2.0f);
		}
	}
	
	/// <summary>
	/// Skipped when no prefab is set; otherwise it lives 2 s under this object's parent.
	/// </summary>
	private void EffectBreakStone()
	{
		if(fxStoneBreakPrefab == null)
		{
			return;
		}
		
		GameObject fxStoneBreak = Instantiate(fxStoneBreakPrefab, transform.position, fxStoneBreakPrefab.transform.rotation) as GameObject;
		fxStoneBreak.transform.parent = transform.parent;
		Destroy(fxStoneBreak, 2.0f);
	}
	
    /// <summary>
    /// Optional effect with a 3 s lifetime, parented beside this object.
    /// </summary>
    private void EffectWizardAttack()
    {
        if (fxWizardAttackPrefab == null)
        {
            return;
        }

        GameObject fx = Instantiate(fxWizardAttackPrefab, transform.position, fxWizardAttackPrefab.transform.rotation) as GameObject;
        fx.transform.parent = transform.parent;
        Destroy(fx, 3.0f);
    }

	/// <summary>
	/// GUIText is placed in viewport fractions, so the screen point is divided by the screen size:
	/// (480, 320) on 960x640 becomes (0.5, 0.5). The text fades from 1 to 0 and drifts to the GUI
	/// point over 1.6 s, and is destroyed at 2 s.
	/// </summary>
	protected void FlyText(string text, bool isGood)
	{
		if(flyingTextPrefab != null)
		{
			GUIText t = Instantiate(flyingTextPrefab) as GUIText;
			Vector3 v = Camera.main.WorldToScreenPoint(transform.position);
			v.x /= Screen.width;
			v.y /= Screen.height;
			t.transform.position = v;
			t.text = text;
			t.color = isGood ? new Color(0.0f, 0.25f, 0.0f) : new Color(0.5f, 0.0f, 0.0f);
			t.fontSize = (int)(40.0f * ScreenSettings.instance.factor);
			t.fontStyle = FontStyle.Normal;

			Vector3 bottomLeft = m_gameController.GetGUIPoint(true, 0.0f);
			
			// setOnUpdateParam hands t to UpdateGUITextAlpha as its object argument.
			LeanTween.value(t.gameObject, UpdateGUITextAlpha, 1.0f, 0.0f, 1.6f).setOnUpdateParam(t);
			LeanTween.move(t.gameObject, bottomLeft, 1.6f);
			Destroy(t.gameObject, 2.0f);
		}
	}
	
	private void UpdateGUITextAlpha(float value, object obj)
	{
		GUIText t = obj as GUIText;
		if(t != null)
		{
			Color c = t.color;
			t.color = new Color(c.r, c.g, c.b, value);
		}
	}
	
	/// <summary>
	/// Keys on oldType, not type; unlisted types use the base colour.
	/// </summary>
	protected override Color FindParticleColor()
	{
		ArtefactType type = (m_model as ArtefactModel).oldType;
		switch(type)
		{
		case ArtefactType.Monster1:
			return Color.green;
		case ArtefactType.Monster2:
			return Color.red;
		case ArtefactType.Health:
			return Color.red;
		case ArtefactType.Skull:
			return Color.black;
		case ArtefactType.Ice:
			return Color.white;
		}
		return base.FindParticleColor();
	}
	
	/// <summary>
	/// Digger types get the eat trigger; any other type gets a 0.5 s punch scale after 0.1 s
	/// instead.
	/// </summary>
	public void AnimateEat()
	{
		if(!AnimatorEat())
		{
	        LeanTween.scale(gameObject, Vector3.one * 1.0f, 0.5f).setDelay(0.1f).setEase(LeanTweenType.punch);
		}
		m_isEating = true;
	}
    
	protected override void EffectCollected()
	{
		if(m_deleteTime < 0.0f && m_model.deleted && m_model.collected)
		{
			// In Survival, a piece holding all colours sends a copy to every other open target;
			// index 0 is left to the piece itself.
			if(m_model.hasAllColorTypes && m_gameController.boardData.kind == GameKind.Survival)
			{
				// With one position or none, no clones are made and only the base effect runs.
				Vector3[] allPositions = m_gameController.GetAllOpenTargetPositions();
				if(allPositions.Length > 1)
				{
					float delayTime = 1.0f;
					for(int i = 1; i < allPositions.Length; i++)
					{
						// Each clone copies this whole object, flies for 1 s along MakePath to its
						// target and is destroyed on arrival. fxFly is declared inside the loop,
						// so every closure holds its own clone's effect.
						GameObject clone = Instantiate(gameObject, transform.position, transform.rotation) as GameObject;
						GameObject fxFly = null;
						if(effectAppearPrefab != null)
						{
							fxFly = Instantiate(effectAppearPrefab, clone.transform.position, clone.transform.rotation) as GameObject;
							fxFly.transform.parent        = clone.transform;
							fxFly.transform.localPosition = new Vector3(0.0f, 0.0f, 0.5f);
							LeanTween.delayedCall(clone, 0.7f, () => 
							{
								fxFly.particleEmitter.emit = true;
							});
						}
						LeanTween.move(clone, MakePath(transform.position, allPositions[i], 0.8f, SELECTED_CYCLE_PAUSE, 0.8f, SELECTED_CYCLE_PAUSE), delayTime).setEase(LeanTweenType.easeInExpo).setOnComplete(
							(x) =>
							{
								if(fxFly != null)
								{
									fxFly.transform.parent = null;
									fxFly.particleEmitter.emit = false;
									Destroy(fxFly, 3.0f);
								}
								Destroy(clone);
							}
						);
					}
				}
				base.EffectCollected();
			}
			else
			{
				base.EffectCollected();
			}
		}
	}

    /// <summary>
    /// Wizards show the attack effect on deletion unless hammer, lightning or bomb removed them,
    /// and only before the delete effect starts.
    /// </summary>
    protected override void EffectBeforeDelete()
    {
        if (m_deleteTime < 0.0f && m_model != null && m_model.isWizard && m_model.deleted && !m_hammer && !m_lightning && !m_bomb)
        {
            EffectWizardAttack();
        }
    }

    /// <summary>
    /// Looked up on every access; types that fire triggers need an Animator on the view object, or
    /// SetTrigger throws.
    /// </summary>
    private Animator animator
    {
        get { return m_viewObject.GetComponent<Animator>(); }
    }
    
	/// <summary>
	/// Each Animator helper returns whether a trigger fired, so callers such as AnimateEat can fall
	/// back when it returns false.
	/// </summary>
	private bool AnimatorIdle()
	{
		bool state = false;
		ArtefactModel model = m_model as ArtefactModel;
		if(model != null)
		{
			if(model.type == ArtefactType.Digger ||
			   model.type == ArtefactType.ColorDigger ||
			   model.type == ArtefactType.Piranha ||
			   model.type == ArtefactType.ColorPiranha ||
			   model.type == ArtefactType.WhiteDigger)
			{
				if(model.dir == Direction.Left)
				{
					StartAnimation(AnimatorId.instance.left);
					state = true;
				}
				else if(model.dir == Direction.Right)
				{
					StartAnimation(AnimatorId.instance.right);
					state = true;
				}
			}
		}
		return state;
	}

	/// <summary>
	/// Fires for digger types and for ColorFrog and Turtle; MovingStone calls from SetModel do
	/// nothing.
	/// </summary>
	private bool AnimatorMove()
	{
		bool state = false;
		ArtefactModel model = m_model as ArtefactModel;
		if(model != null)
		{
			if(model.type == ArtefactType.Digger ||
			   model.type == ArtefactType.ColorDigger ||
			   model.type == ArtefactType.Piranha ||
			   model.type == ArtefactType.ColorPiranha ||
			   model.type == ArtefactType.WhiteDigger)
			{
				StartAnimation(AnimatorId.instance.move);
				state = true;
			}
			else if(model.type == ArtefactType.ColorFrog ||
			        model.type == ArtefactType.Turtle)
			{
				StartAnimation(AnimatorId.instance.move);
				state = true;
			}
		}
		return state;
	}
	
	private bool AnimatorEat()
	{
		bool state = false;
		ArtefactModel model = m_model as ArtefactModel;
		if(model != null)
		{
			if(model.type == ArtefactType.Digger ||
			   model.type == ArtefactType.ColorDigger ||
			   model.type == ArtefactType.Piranha ||
			   model.type == ArtefactType.ColorPiranha ||
			   model.type == ArtefactType.WhiteDigger)
			{
				StartAnimation(AnimatorId.instance.eat);
				state = true;
			}
		}
		return state;
	}
	
	/// <summary>
	/// Same type set as AnimatorMove.
	/// </summary>
	private bool AnimatorKill()
	{
		bool state = false;
		ArtefactModel model = m_model as ArtefactModel;
		if(model != null)
		{
			if(model.type == ArtefactType.Digger ||
			   model.type == ArtefactType.ColorDigger ||
			   model.type == ArtefactType.Piranha ||
			   model.type == ArtefactType.ColorPiranha ||
			   model.type == ArtefactType.WhiteDigger)
			{
				StartAnimation(AnimatorId.instance.kill);
				state = true;
			}
			else if(model.type == ArtefactType.ColorFrog ||
			        model.type == ArtefactType.Turtle)
			{
				StartAnimation(AnimatorId.instance.kill);
				state = true;
			}
		}
		return state;
	}

	/// <summary>
	/// Trigger ids come from the shared AnimatorId instance.
	/// </summary>
	private void StartAnimation(int animId)
	{
		animator.SetTrigger(animId);
	}
	
	public bool isHead
	{
		get { return m_isHead; }
	}
	
	public void SetHead()
	{
		m_isHead   = true;
	}
}
