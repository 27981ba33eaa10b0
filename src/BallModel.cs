using System;
using System.Collections.Generic;
using UnityEngine;

public class BallModel
{
	protected int m_row;
	protected int m_col;
	// Type of the color of this ball, one of the ColortType class
	// values. Can be be also ColorType.NONE in which case the
	// view of this ball is sub-class dependent, usually it is
	// transparent.
	protected int m_colorType;
	protected bool m_selected;
	// True if the ball is scheduled for elimination/not yet
	// eliminated but already cannot be operated on.
	protected bool m_deleted;
	// True if the ball can be moved by the python.
	protected bool m_movable;
	// True if the ball can be selected (and unselected) by
	// the acid finger.
	protected bool m_selectable;
	protected bool m_isBreakable;
	protected bool m_isChainBuilder;
	protected bool m_canBeRecolored;
	protected bool m_canBeRemovedByLightning;
	protected bool m_canBeInvisible;
	protected bool m_isFood;
	protected bool m_isPythonFood;
	protected bool m_canReturn;
	// Similar to GameBall (changes color on swirl, may be exploded,
	// selected by acid finger, etc.).
	protected bool m_isLikeBall;
	// Ball with .hasAllColorTypes == true (if it is also
	// of GameBall) changes color on swirl without sweeping the area
	// around, explodes without sweeping, can be selected by the
	// acid finger, etc.
	protected bool m_hasAllColorTypes;
	// Set to false if the swirl cannot change the color of BallModel nor
	// destroy it.
	protected bool m_canActivateSwirl;
	// Set to true for Wizard
	protected bool m_isWizard;
	// Determines whether a plate is removed from the board when the ball is exploded.
	protected bool m_removesPlateOnExplode;
	// Determines whether the ball is collected (star) or not (collectable).
	protected bool m_collected;
	// Determines whether the ball is bunt (ice)
	protected bool m_burnt;
	// Determines whether the ball is a member of a figure vertex
	protected bool m_inFigure;
	// Modifier may hide the color of this ball
	protected BallModifier? m_ballModifier;

	protected BallView m_ballView;

	public BallModel(int row, int col, int colorType)
	{
		m_row = row;
		m_col = col;
		m_colorType = colorType;
		m_movable = true;
		m_selectable = true;
		m_isBreakable = true;
		m_isChainBuilder = true;
		m_canBeRecolored = true;
		m_canBeInvisible = true;
		m_isFood = true;
		m_isPythonFood = true;
		m_canReturn = true;
		m_isLikeBall = true;
		m_hasAllColorTypes = false;
		m_canActivateSwirl = true;
		m_isWizard = false;
		m_removesPlateOnExplode = true;
	}

	public int colorType { get { return m_colorType; } }

	public int row { get { return m_row; } }

	public int col { get { return m_col; } }

	public BallView view { get { return m_ballView; } set { m_ballView = value; } }

	public void UpdatePosition(int row, int col)
	{
		m_row = row;
		m_col = col;
		if (m_ballView != null)
		{
			m_ballView.OnModelPositionChanged(row, col);
		}
	}

	public bool selected { get { return m_selected; } set { m_selected = value; } }

	public bool deleted { get { return m_deleted; } set { m_deleted = value; } }

	public bool movable { get { return m_movable; } }

	public bool selectable { get { return m_selectable; } }

	public bool isBreakable { get { return m_isBreakable; } }

	public bool isChainBuilder { get { return m_isChainBuilder; } }

	public bool canBeRecolored { get { return m_canBeRecolored; } }

	public bool canBeInvisible { get { return m_canBeInvisible; } }

	public bool isFood { get { return m_isFood; } }

	public bool isPythonFood { get { return m_isPythonFood; } }

	public bool canReturn { get { return m_canReturn; } }

	public bool isLikeBall { get { return m_isLikeBall; } }

	public bool hasAllColorTypes { get { return m_hasAllColorTypes; } }

	public bool canActivateSwirl { get { return m_canActivateSwirl; } }

	public bool isWizard { get { return m_isWizard; } }

	public bool removesPlateOnExplode { get { return m_removesPlateOnExplode; } }

	public BallModifier? modifier { get { return m_ballModifier; } }

	public bool collected { get { return m_collected; } set { m_collected = value; } }

	public bool burnt { get { return m_burnt; } set { m_burnt = value; } }

	public bool inFigure { get { return m_inFigure; } set { m_inFigure = value; } }

	public virtual bool CanBeMovedOnBall(BallModel targetBallModel)
	{
		return targetBallModel == null;
	}

	protected void SetModifier(BallModifier? modifier)
	{
		m_ballModifier = modifier;
	}

	public bool invisible { get { return m_ballModifier == BallModifier.Invisibility; } }

	/// <summary>
	/// A brush always counts as a modification, even when the ball already has that colour and the
	/// view is not refreshed.
	/// </summary>
	public bool ModifyByArtefact(ArtefactModel am)
	{
		var modified = false;
		if (am.type == ArtefactType.Brush)
		{
			if (Recolor(am.colorType))
			{
				m_ballView.ModelChanged();
			}
			modified = true;
		}
		return modified;
	}

	protected bool Recolor(int newColorType)
	{
		var modified = false;
		if (newColorType != m_colorType)
		{
			m_colorType = newColorType;
			modified = true;
		}
		return modified;
	}

	public bool CanBeModifiedByInventory(InventoryItem inventoryItem)
	{
		var canBeModified = false;
		// Recolouring takes priority: an item that recolours and also carries Invisibility only
		// recolours, matching ModifyByInventory.
		if (inventoryItem.isRecolor && canBeRecolored)
		{
			canBeModified = true;
		}
		else if (inventoryItem.ballModifier == BallModifier.Invisibility && m_ballModifier != BallModifier.Invisibility)
		{
			canBeModified = true;
		}
		return canBeModified;
	}

	/// <summary>
	/// Must use the same conditions as CanBeModifiedByInventory, which callers presumably check
	/// first; when neither applies, nothing happens.
	/// </summary>
	public void ModifyByInventory(InventoryItem inventoryItem)
	{
		if (inventoryItem.isRecolor && canBeRecolored)
		{
			if (Recolor(inventoryItem.colorType))
			{
				m_ballView.ModelChanged();
			}
		}
		else if (inventoryItem.ballModifier == BallModifier.Invisibility && m_ballModifier != BallModifier.Invisibility)
		{
			SetModifier(BallModifier.Invisibility);
			m_ballView.ModelChanged();
		}
	}

	public bool ClearModifier(BallModifier? modifier)
	{
		// Passing null never clears anything, since a ball with no modifier fails the HasValue
		// test.
		if (m_ballModifier.HasValue && m_ballModifier == modifier)
		{
			SetModifier(null);
			m_ballView.ModelChanged();
			return true;
		}
		return false;
	}

	/// <summary>
	/// A wildcard matches any non-negative colour type on the other ball, as does plain equality;
	/// negative types never match except wildcard to wildcard.
	/// </summary>
	public virtual bool IsEqualByColorType(BallModel bm)
	{
		var bmColorType = bm.m_colorType;
		var bmHasAllColorTypes = bm.m_hasAllColorTypes;
		// Two wildcards match each other whatever their stored colour types are.
		return (m_colorType >= 0 && m_colorType == bmColorType) ||
			(m_hasAllColorTypes && bmColorType >= 0) ||
			(bmHasAllColorTypes && m_colorType >= 0) ||
			(m_hasAllColorTypes && bmHasAllColorTypes);
	}

	/// <summary>
	/// Negative colour types never match, even for wildcard balls.
	/// </summary>
	public virtual bool ContainsColor(int cType)
	{
		return cType >= 0 && (m_colorType == cType || m_hasAllColorTypes);
	}

	public virtual void DeleteView()
	{
		if (m_ballView != null)
		{
			m_ballView.Delete();
		}
	}

	public override string ToString()
	{
		return string.Format(
			"[BallModel: m_row={0}, m_col={1}, m_colorType={2}, m_selected={3}, m_deleted={4}, m_ballModifier={5}]",
			m_row, m_col, m_colorType, m_selected, m_deleted, m_ballModifier);
	}

	/// <summary>
	/// Serialises only position and colour type; flags, selection and modifier are not included.
	/// </summary>
	public virtual IDictionary<string, object> ToDict()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["r"] = m_row;
		dict["c"] = m_col;
		dict["ct"] = m_colorType;
		return dict;
	}

	public virtual string GetTooltip(BoardData bd)
	{
		return "Colored ball.";
	}

	/// <summary>
	/// A negative colour type means no colour is shown.
	/// </summary>
	public virtual bool IsShowColor()
	{
		return m_colorType >= 0;
	}

	public enum BallModifier
	{
		Invisibility,
	}
}
