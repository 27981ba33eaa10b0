/*
 * Models a special board piece built on BallModel. The static constructor fills one lookup set per
 * capability, and each instance copies its memberships into flags when it is constructed. After
 * that, behaviour depends on the type fixed at construction, except for the pearl's flags, which
 * change with age. StepUpdate dispatches on the type to colour changes, ageing, removal or
 * movement, and AfterStepUpdate re-aims directional movers; both return true when they acted.
 * Movement goes through Move, CanMoveToDir, CanMoveFromTo and WallBetween, and every visible
 * change is sent to BoardBalls or signalled to the view through ModelChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ArtefactModel : BallModel {
	/// <summary>
	/// Capability sets keyed by type, filled once in the static constructor and only read
	/// afterwards. The constructor copies membership into per-instance flags, so editing a set
	/// affects only models created after the edit.
	/// </summary>
	protected static HashSet<ArtefactType> s_forTerminatorOnly;
	protected static HashSet<ArtefactType> s_isMultiCell;
	/// <summary>
	/// Array form of the monster list, kept so GetMonsters can hand out a fresh copy in declaration
	/// order; s_monsters holds the same members for lookups.
	/// </summary>
	protected static ArtefactType[] s_arrMonsters;
	protected static HashSet<ArtefactType> s_monsters;
	protected static HashSet<ArtefactType> s_turnsOnDelete;
	protected static HashSet<ArtefactType> s_bombs;
	protected static HashSet<ArtefactType> s_wizards;
	protected static HashSet<ArtefactType> s_movables;
	protected static HashSet<ArtefactType> s_breakables;
	protected static HashSet<ArtefactType> s_chainSideRemoveables;
	protected static HashSet<ArtefactType> s_chainBuilders;
	protected static HashSet<ArtefactType> s_movesOnBall;
	protected static HashSet<ArtefactType> s_movesOnEmptyCell;
	protected static HashSet<ArtefactType> s_canBeInvisible;
	protected static HashSet<ArtefactType> s_canBeRecolored;
	protected static HashSet<ArtefactType> s_givesInventory;
	protected static HashSet<ArtefactType> s_hasColorType;
	protected static HashSet<ArtefactType> s_hasNextColorType;
	protected static HashSet<ArtefactType> s_hasAllColorTypes;
	protected static HashSet<ArtefactType> s_hasDirection;
	protected static HashSet<ArtefactType> s_hasHorizontalDirection;
	protected static HashSet<ArtefactType> s_isNotAFood;
	protected static HashSet<ArtefactType> s_isPythonFood;
	protected static HashSet<ArtefactType> s_canReturn;
	protected static HashSet<ArtefactType> s_isLikeBall;
	protected static HashSet<ArtefactType> s_canActivateSwirl;
	
	/// <summary>
	/// Set by NeedPostInit and consumed once by PostInit, so the deferred chameleon colour pick
	/// runs at most once per flag set.
	/// </summary>
	protected bool m_isNeedPostInit;
	protected ArtefactType m_type;
	/// <summary>
	/// Type at construction; UpdateOnDelete may later change m_type while this keeps the original.
	/// </summary>
	protected ArtefactType m_oldType;
	protected bool m_isMonster;
	/// <summary>
	/// Cached separately because CanBeEaten switches to the python food set when it is true.
	/// </summary>
	protected bool m_isPython;
	protected bool m_isChainSideRemovable;
	protected bool m_isBomb;
	protected bool m_movesOnBall;
	protected bool m_movesOnEmptyCell;
	protected bool m_givesInventory;
	protected bool m_turnsOnDelete;
	/// <summary>
	/// Health gives +1, Skull -1, every other type 0; the Health and Skull tooltips print this
	/// value.
	/// </summary>
	protected int m_healthPoints;
	/// <summary>
	/// Step counter shared by several types: ice and pearl count up towards m_maxAge, while a
	/// dragon counts down to its next fire.
	/// </summary>
	protected int m_age;
	/// <summary>
	/// Ceiling for m_age: Ice 2, Pearl 1, others 0.
	/// </summary>
	protected int m_maxAge;
	
	/// <summary>
	/// -1 means no pending colour; only a Mutable fills it through GenerateNextColorType.
	/// </summary>
	protected int m_nextColorType = -1;
	/// <summary>
	/// Current facing, read by Move and DragonFire and rotated by the direction-search loops.
	/// </summary>
	protected Direction m_dir;
	/// <summary>
	/// Only written through UpdateBackDirection; nothing in this class reads it.
	/// </summary>
	protected Direction m_backDir;
	/// <summary>
	/// Direction actually used for the last move attempt, while m_dir may already face the next
	/// step's way.
	/// </summary>
	protected Direction m_beforeMoveDir;
	/// <summary>
	/// Set from the result of the last Move in most movers; the horse sets it to true when it jumps
	/// and leaves it as it was otherwise.
	/// </summary>
	protected bool m_isSelfMoving;
	
	/// <summary>
	/// Builds every capability set once, before the first use of the class. A type missing from a
	/// set simply lacks that capability, because every query is a Contains test.
	/// </summary>
	static ArtefactModel() {
		ArtefactType[] arrForTerminatorOnly = new ArtefactType[] {
			ArtefactType.Monster1, ArtefactType.Monster2,
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2, ArtefactType.ColorFrog,
			ArtefactType.Turtle,
			ArtefactType.Digger, ArtefactType.ColorDigger,
			ArtefactType.Lizard, ArtefactType.ColorLizard,
			ArtefactType.Horse, ArtefactType.ColorHorse,
			ArtefactType.Python, ArtefactType.ColorPython,
			ArtefactType.Dragon, ArtefactType.ColorDragon
		};
		s_forTerminatorOnly = new HashSet<ArtefactType>(arrForTerminatorOnly);
		
		s_isMultiCell = new HashSet<ArtefactType>{ArtefactType.Python, ArtefactType.ColorPython};
		
		s_arrMonsters = new ArtefactType[] {
			ArtefactType.Monster1, ArtefactType.Monster2,
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2, ArtefactType.ColorFrog,
			ArtefactType.Turtle,
			ArtefactType.Digger, ArtefactType.ColorDigger,
			ArtefactType.Lizard, ArtefactType.ColorLizard,
			ArtefactType.Horse, ArtefactType.ColorHorse,
			ArtefactType.Python, ArtefactType.ColorPython,
			ArtefactType.Dragon, ArtefactType.ColorDragon
		};
		s_monsters = new HashSet<ArtefactType>(s_arrMonsters);
		
		s_turnsOnDelete = new HashSet<ArtefactType> {
			ArtefactType.Monster2, ArtefactType.ColorMonster2, ArtefactType.TweenBall
		};
		
		s_bombs = new HashSet<ArtefactType> {
			ArtefactType.Bomb, ArtefactType.ColorBomb
		};
		
		s_wizards = new HashSet<ArtefactType> {
			ArtefactType.ColorXWizard
		};
		
		s_movables = new HashSet<ArtefactType> {
			ArtefactType.Brush, ArtefactType.Chameleon, ArtefactType.Mutable,
			ArtefactType.Lightning, ArtefactType.Hammer,
			ArtefactType.ColorBomb, ArtefactType.ColorXWizard,
			ArtefactType.TweenBall, ArtefactType.SwapBall, ArtefactType.Joker
		};
		
		s_breakables = new HashSet<ArtefactType> {
			ArtefactType.Monster1, ArtefactType.Monster2,
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2, ArtefactType.ColorFrog,
			ArtefactType.Turtle,
			ArtefactType.Digger, ArtefactType.ColorDigger,
			ArtefactType.Lizard, ArtefactType.ColorLizard,
			ArtefactType.Horse, ArtefactType.ColorHorse,
			ArtefactType.Python, ArtefactType.ColorPython,
			ArtefactType.Dragon, ArtefactType.ColorDragon,
			ArtefactType.Health, ArtefactType.Brush, ArtefactType.Chameleon,
			ArtefactType.Stone, ArtefactType.MovingStone,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.Skull, ArtefactType.Pearl, ArtefactType.Ice,
			ArtefactType.Lightning, ArtefactType.Chest,
			ArtefactType.Hammer,
			ArtefactType.Bomb, ArtefactType.ColorBomb, ArtefactType.ColorXWizard,
			ArtefactType.TweenBall, ArtefactType.SwapBall,
			ArtefactType.Piranha, ArtefactType.ColorPiranha, ArtefactType.WhiteDigger, ArtefactType.WhiteDragon, ArtefactType.Joker
		};
		
		s_chainSideRemoveables = new HashSet<ArtefactType> {
			ArtefactType.Monster1, ArtefactType.Monster2,
			ArtefactType.Turtle, ArtefactType.Digger, ArtefactType.Lizard, ArtefactType.Horse,
			ArtefactType.Python, ArtefactType.Dragon, ArtefactType.Health,
			ArtefactType.Stone, ArtefactType.MovingStone,
			ArtefactType.Skull, ArtefactType.Pearl, ArtefactType.Ice,
			ArtefactType.Chest, ArtefactType.Bomb, ArtefactType.Lightning,
			ArtefactType.Hammer
		};
		
		s_chainBuilders = new HashSet<ArtefactType> {
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2,
			ArtefactType.ColorFrog, ArtefactType.ColorDigger,
			ArtefactType.ColorLizard, ArtefactType.ColorHorse,
			ArtefactType.ColorPython, ArtefactType.ColorDragon,
			ArtefactType.Brush, ArtefactType.Chameleon, ArtefactType.Pearl,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.ColorBomb, ArtefactType.ColorXWizard, ArtefactType.TweenBall,
			ArtefactType.SwapBall, ArtefactType.ColorPiranha, ArtefactType.Joker
		};
		
		s_movesOnBall = new HashSet<ArtefactType> {
			ArtefactType.Brush, ArtefactType.Lightning, ArtefactType.Hammer, ArtefactType.SwapBall
		};
		
		s_movesOnEmptyCell = new HashSet<ArtefactType> {
			ArtefactType.Chameleon, ArtefactType.Mutable,
			ArtefactType.ColorBomb, ArtefactType.ColorXWizard, ArtefactType.TweenBall,
			ArtefactType.SwapBall, ArtefactType.Joker
		};
		
		s_canBeInvisible = new HashSet<ArtefactType> {
			ArtefactType.Health, ArtefactType.Brush, ArtefactType.Chameleon,
			ArtefactType.Stone, ArtefactType.MovingStone,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.Skull, ArtefactType.Pearl, ArtefactType.Ice,
			ArtefactType.Lightning, ArtefactType.Chest, ArtefactType.Hammer,
			ArtefactType.Bomb, ArtefactType.ColorBomb, ArtefactType.ColorXWizard,
			ArtefactType.TweenBall, ArtefactType.SwapBall, ArtefactType.Joker,
			ArtefactType.Piranha, ArtefactType.ColorPiranha, ArtefactType.WhiteDigger, ArtefactType.WhiteDragon
		};
		
		s_canBeRecolored = new HashSet<ArtefactType> {
			ArtefactType.Chameleon, ArtefactType.Lock,
			ArtefactType.Mutable, ArtefactType.Pearl,
			ArtefactType.ColorBomb, ArtefactType.ColorXWizard, ArtefactType.TweenBall,
			ArtefactType.SwapBall, ArtefactType.ColorPiranha, ArtefactType.Joker,
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2,
			ArtefactType.ColorFrog, ArtefactType.ColorDigger,
			ArtefactType.ColorLizard, ArtefactType.ColorHorse,
			ArtefactType.ColorPython, ArtefactType.ColorDragon
		};
		
		s_givesInventory = new HashSet<ArtefactType> {
			ArtefactType.Chest
		};
		
		s_hasColorType = new HashSet<ArtefactType> {
			ArtefactType.ColorMonster1,
			ArtefactType.ColorMonster2, ArtefactType.ColorFrog,
			ArtefactType.ColorDigger,
			ArtefactType.ColorLizard, ArtefactType.ColorHorse,
			ArtefactType.ColorPython, ArtefactType.ColorDragon,
			ArtefactType.Brush, ArtefactType.Chameleon, ArtefactType.Lock,
			ArtefactType.Mutable, ArtefactType.Pearl, ArtefactType.ColorBomb,
			ArtefactType.ColorXWizard, ArtefactType.TweenBall, ArtefactType.SwapBall, ArtefactType.ColorPiranha
		};
		
		s_hasNextColorType = new HashSet<ArtefactType> {
			ArtefactType.Mutable
		};
		
		s_hasAllColorTypes = new HashSet<ArtefactType> {
			ArtefactType.Joker
		};
		
		s_hasDirection = new HashSet<ArtefactType> {
			ArtefactType.ColorFrog, ArtefactType.Turtle,
			ArtefactType.Lizard, ArtefactType.ColorLizard,
			ArtefactType.Python, ArtefactType.ColorPython,
			ArtefactType.MovingStone
		};
		
		s_hasHorizontalDirection = new HashSet<ArtefactType> {
			ArtefactType.Digger, ArtefactType.ColorDigger,
			ArtefactType.Piranha, ArtefactType.ColorPiranha, ArtefactType.WhiteDigger,
			ArtefactType.Dragon, ArtefactType.ColorDragon, ArtefactType.WhiteDragon
		};
		
		s_isNotAFood = new HashSet<ArtefactType> {
			ArtefactType.Monster1, ArtefactType.Monster2,
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2, ArtefactType.ColorFrog,
			ArtefactType.Turtle,
			ArtefactType.Digger, ArtefactType.ColorDigger,
			ArtefactType.Lizard, ArtefactType.ColorLizard,
			ArtefactType.Horse, ArtefactType.ColorHorse,
			ArtefactType.Python, ArtefactType.ColorPython,
			ArtefactType.Dragon, ArtefactType.ColorDragon,
			ArtefactType.Piranha, ArtefactType.ColorPiranha, ArtefactType.WhiteDigger, ArtefactType.WhiteDragon
		};
		
		s_isPythonFood = new HashSet<ArtefactType> {
			ArtefactType.Brush, ArtefactType.Chameleon,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.Pearl, ArtefactType.TweenBall, ArtefactType.SwapBall,
			ArtefactType.Piranha, ArtefactType.ColorPiranha, ArtefactType.Joker
		};
		
		s_canReturn = new HashSet<ArtefactType> {
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2,
			ArtefactType.ColorFrog, ArtefactType.ColorDigger,
			ArtefactType.ColorLizard, ArtefactType.ColorHorse,
			ArtefactType.ColorPython, ArtefactType.ColorDragon,
			ArtefactType.Brush, ArtefactType.Chameleon,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.Pearl, ArtefactType.TweenBall, ArtefactType.SwapBall,
			ArtefactType.ColorPiranha, ArtefactType.ColorXWizard, ArtefactType.Joker
		};
		
		s_isLikeBall = new HashSet<ArtefactType> {
			ArtefactType.Brush, ArtefactType.Chameleon,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.Pearl, ArtefactType.TweenBall, ArtefactType.SwapBall,
			ArtefactType.ColorXWizard, ArtefactType.Joker
		};
		
		s_canActivateSwirl = new HashSet<ArtefactType> {
			ArtefactType.ColorMonster1, ArtefactType.ColorMonster2,
			ArtefactType.ColorFrog, ArtefactType.ColorDigger,
			ArtefactType.ColorLizard, ArtefactType.ColorHorse,
			ArtefactType.ColorPython, ArtefactType.ColorDragon,
			ArtefactType.Monster1, ArtefactType.Monster2,
			ArtefactType.Turtle, ArtefactType.Digger, ArtefactType.Lizard, ArtefactType.Horse,
			ArtefactType.Python, ArtefactType.Dragon,
			ArtefactType.Brush, ArtefactType.Chameleon,
			ArtefactType.Lock, ArtefactType.Mutable,
			ArtefactType.Pearl, ArtefactType.TweenBall, ArtefactType.SwapBall,
			ArtefactType.ColorPiranha, ArtefactType.ColorXWizard, ArtefactType.Joker
		};
	}

	/// <summary>
	/// Stores position and colour through the base class, then derives every capability flag from
	/// the type. The flags are not refreshed later, so a type change made elsewhere keeps the old
	/// flags.
	/// </summary>
	public ArtefactModel(int row, int col, ArtefactType type, int colorType, int age, int nextColorType, Direction dir) :
		base(row, col, colorType)
	{
		m_type = type;
		m_dir = dir;
		// Starts equal to dir so views reading beforeMoveDir see a valid value before any move has
		// happened.
		m_beforeMoveDir = dir;
		m_age = age;
		m_nextColorType = nextColorType;
		// Equal to m_type here; the two only differ after UpdateOnDelete changes the type.
		m_oldType = m_type;
		
		m_isMonster = s_monsters.Contains(m_type);
		m_isPython = m_type == ArtefactType.Python || m_type == ArtefactType.ColorPython;
		m_isBomb = s_bombs.Contains(m_type);
		m_isWizard = s_wizards.Contains(m_type);
		m_movable = s_movables.Contains(m_type);
		// Only movable artefacts can be selected by the player.
		m_selectable = m_movable;
		m_isBreakable = s_breakables.Contains(m_type);
		m_isChainSideRemovable = s_chainSideRemoveables.Contains(m_type);
		m_isChainBuilder = s_chainBuilders.Contains(m_type);
		m_movesOnBall = s_movesOnBall.Contains(m_type);
		m_movesOnEmptyCell = s_movesOnEmptyCell.Contains(m_type);
		m_canBeRecolored = s_canBeRecolored.Contains(m_type);
		m_canBeInvisible = s_canBeInvisible.Contains(m_type);
		// Stored inverted: every type outside s_isNotAFood counts as food, including types added
		// later to the enum.
		m_isFood = !s_isNotAFood.Contains(m_type);
		m_isPythonFood = s_isPythonFood.Contains(m_type);
		m_turnsOnDelete = s_turnsOnDelete.Contains(m_type);
		m_canReturn = s_canReturn.Contains(m_type);
		m_isLikeBall = s_isLikeBall.Contains(m_type);
		m_givesInventory = s_givesInventory.Contains(m_type);
		
		m_healthPoints = (type == ArtefactType.Health ? 1 : (type == ArtefactType.Skull ? -1 : 0));
		m_maxAge = (type == ArtefactType.Ice ? 2 : (type == ArtefactType.Pearl ? 1 : 0));
		m_hasAllColorTypes = s_hasAllColorTypes.Contains(m_type);
		m_canActivateSwirl = s_canActivateSwirl.Contains(m_type);
		// Colourless artefacts, whose colour type is negative, do not clear plates when exploding
		// unless they carry all colours, as the Joker does.
		m_removesPlateOnExplode = m_colorType >= 0 || m_hasAllColorTypes;
		
		// A pearl's chain flags depend on its age, so they are corrected right after the generic
		// flags were set.
		if (m_type == ArtefactType.Pearl) {
			UpdatePearlProperties();
		}
	}
	
	/// <summary>
	/// Copies only the constructor inputs (position, type, colour, age, next colour, direction);
	/// the flags are rebuilt from the type. backDir, selection and view are not carried over, and
	/// oldType restarts as the clone's current type.
	/// </summary>
	public ArtefactModel(ArtefactModel clone) : this(
		clone.row, clone.col, clone.type, clone.colorType, clone.age, clone.nextColorType, clone.dir) { }

	/// <summary>
	/// Defaults of age 0, no next colour (-1) and direction Top; these are the values ToDict leaves
	/// out when serialising.
	/// </summary>
	public ArtefactModel(int row, int col, ArtefactType type, int colorType) :
		this(row, col, type, colorType, 0, -1, Direction.Top) { }
	
	public static bool ForTerminatorOnly(ArtefactType type) {
		return s_forTerminatorOnly.Contains(type);
	}
	
	public static IList<ArtefactType> GetMonsters() {
		return new List<ArtefactType>(s_arrMonsters);
	}
	
	/// <summary>
	/// Enum.GetValues returns an ArtefactType array at run time, which is why the cast to the
	/// generic enumerable succeeds.
	/// </summary>
	protected static System.Collections.IEnumerable EnumerateArtefactType() {
		return (IEnumerable<ArtefactType>)Enum.GetValues(typeof(ArtefactType));
	}
	
	/// <summary>
	/// Every enum value not listed in s_forTerminatorOnly, in enum declaration order.
	/// </summary>
	public static IList<ArtefactType> GetSurvivalArtefacts() {
		IList<ArtefactType> result = new List<ArtefactType>(30);
		foreach (ArtefactType type in EnumerateArtefactType()) {
			if (!ForTerminatorOnly(type)) {
				result.Add(type);
			}
		}
		return result;
	}
	
	/// <summary>
	/// Every enum value that is not a monster, in enum declaration order.
	/// </summary>
	public static IList<ArtefactType> GetTerminatorArtefacts() {
		IList<ArtefactType> result = new List<ArtefactType>(30);
		foreach (ArtefactType type in EnumerateArtefactType()) {
			if (!s_monsters.Contains(type)) {
				result.Add(type);
			}
		}
		return result;
	}
	
	public static bool IsMultiCell(ArtefactType type) {
		return s_isMultiCell.Contains(type);
	}
	
	public static bool IsLikeBall(ArtefactType type) {
		return s_isLikeBall.Contains(type);
	}
	
	public static bool IsFood(ArtefactType type) {
		return !s_isNotAFood.Contains(type);
	}
	
	public static bool IsPythonFood(ArtefactType type) {
		return s_isPythonFood.Contains(type);
	}
	
	public static bool HasAllColorTypes(ArtefactType type) {
		return s_hasAllColorTypes.Contains(type);
	}
	
	public static bool HasColorType(ArtefactType type) {
		return s_hasColorType.Contains(type);
	}
	
	public static bool HasNextColorType(ArtefactType type) {
		return s_hasNextColorType.Contains(type);
	}
	
	public static bool HasDirection(ArtefactType type) {
		return s_hasDirection.Contains(type);
	}
	
	public static bool HasHorizontalDirection(ArtefactType type) {
		return s_hasHorizontalDirection.Contains(type);
	}
	
	public static Direction GetRandomDirection() {
		// Unity's integer Random.Range excludes the upper bound, so r is 0 to 3 and the default
		// branch is never reached.
		int r = UnityEngine.Random.Range(0, 4);
		switch (r) {
		case 0: {
			return Direction.Top;
		}
		case 1: {
			return Direction.Right;
		}
		case 2: {
			return Direction.Bottom;
		}
		case 3: {
			return Direction.Left;
		}
		default: {
			return Direction.Top;
		}
		}
	}
	
	/// <summary>
	/// Draws until the result differs from both excluded directions; dir starts as wrongDir so at
	/// least one draw always happens. With two distinct exclusions each draw has a 2 in 4 chance to
	/// end the loop. Passing the same direction twice leaves 3 in 4.
	/// </summary>
	public static Direction GetRandomDirectionExclude(Direction wrongDir, Direction wrongDir2) {
		Direction dir = wrongDir;
		while (dir == wrongDir || dir == wrongDir2) {
			int r = UnityEngine.Random.Range(0, 4);
			switch (r) {
			case 0: {
				dir = Direction.Top;
				break;
			}
			case 1: {
				dir = Direction.Right;
				break;
			}
			case 2: {
				dir = Direction.Bottom;
				break;
			}
			case 3: {
				dir = Direction.Left;
				break;
			}
			}
		}
		return dir;
	}
	
	public static Direction GetRandomHorizontalDirection() {
		// Range(0, 2) yields 0 or 1, so Left and Right are equally likely.
		int r = UnityEngine.Random.Range(0, 2);
		switch (r) {
		case 0: {
			return Direction.Left;
		}
		case 1: {
			return Direction.Right;
		}
		default: {
			return Direction.Left;
		}
		}
	}
	
	/// <summary>
	/// Turns a quarter clockwise: Left to Top, Top to Right, Right to Bottom, Bottom to Left. Four
	/// calls return the start direction, which is what lets the four-pass search loops try every
	/// side exactly once.
	/// </summary>
	public static Direction GetNextClockwiseDirection(Direction fromDir) {
		switch (fromDir) {
		case Direction.Left: {
			return Direction.Top;
		}
		case Direction.Top: {
			return Direction.Right;
		}
		case Direction.Right: {
			return Direction.Bottom;
		}
		case Direction.Bottom: {
			return Direction.Left;
		}
		default: {
			return Direction.Top;
		}
		}
	}
	
	/// <summary>
	/// Any value outside the four sides maps to Top, the same fallback the other direction helpers
	/// use.
	/// </summary>
	public static Direction GetOppositeDirection(Direction fromDir) {
		switch (fromDir) {
		case Direction.Left: {
			return Direction.Right;
		}
		case Direction.Right: {
			return Direction.Left;
		}
		case Direction.Top: {
			return Direction.Bottom;
		}
		case Direction.Bottom: {
			return Direction.Top;
		}
		default: {
			return Direction.Top;
		}
		}
	}
	
	/// <summary>
	/// An unripe pearl (age 0) can only be cleared by an adjacent chain. Once ripe (age above 0) it
	/// joins chains, can be recoloured and can return, and it stops being side-removable. Each flag
	/// also still needs the type to be in the matching set.
	/// </summary>
	private void UpdatePearlProperties() {
		m_isChainBuilder = s_chainBuilders.Contains(m_type) && m_age > 0;
		m_canBeRecolored = s_canBeRecolored.Contains(m_type) && m_age > 0;
		m_canReturn = s_canReturn.Contains(m_type) && m_age > 0;
		m_isChainSideRemovable = s_chainSideRemoveables.Contains(m_type) && m_age == 0;
	}
	
	public ArtefactType type { get { return m_type; } }
	public ArtefactType oldType { get { return m_oldType; } }
	public bool isMonster { get { return m_isMonster; } }
	public bool isPython { get { return m_isPython; } }
	public bool isBomb { get { return m_isBomb; } }
	public bool isChainSideRemovable { get { return m_isChainSideRemovable; } }
	public bool movesOnBall { get { return m_movesOnBall; } }
	public bool movesOnEmptyCell { get { return m_movesOnEmptyCell; } }
	public bool givesInventory { get { return m_givesInventory; } }
	public bool turnsOnDelete { get { return m_turnsOnDelete; } }
	public int healthPoints { get { return m_healthPoints; } }
	public int age { get { return m_age; } }
	public int nextColorType { get { return m_nextColorType; } }
	public Direction dir { get { return m_dir; } }
	public Direction backDir { get { return m_backDir; } }
	public Direction beforeMoveDir { get { return m_beforeMoveDir; } }
	/// <summary>
	/// The only flag with a public setter, so code outside this class can reset it between steps.
	/// </summary>
	public bool isSelfMoving { get { return m_isSelfMoving; } set { m_isSelfMoving = value; } }

	public void UpdateDirection(Direction d) {
		m_dir = d;
	}
	
	public void UpdateBackDirection(Direction d) {
		m_backDir = d;
	}
	
	public void UpdateColorType(int newColorType) {
		m_colorType = newColorType;
	}
	
	public void UpdateNextColorType(int newNextColorType) {
		m_nextColorType = newNextColorType;
	}
	
	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, this reads as two alternatives. A moves-on-ball
	/// tool needs a different, non-null target that suits its own type. A moves-on-empty-cell piece
	/// needs a null target. SwapBall is in both sets, so it passes with a movable ball or with an
	/// empty cell.
	/// </summary>
	public override bool CanBeMovedOnBall(BallModel targetBallModel) {
		return m_movesOnBall && targetBallModel != null && targetBallModel != this &&
			((m_type == ArtefactType.Brush && targetBallModel.canBeRecolored) ||
			(m_type == ArtefactType.Hammer && targetBallModel.isBreakable) ||
			(m_type == ArtefactType.Lightning && targetBallModel.isBreakable && targetBallModel.IsShowColor()) ||
			(m_type == ArtefactType.SwapBall && targetBallModel.movable)) ||
			m_movesOnEmptyCell && targetBallModel == null;
	}
	
	/// <summary>
	/// Returns true when the piece survives deletion in a changed form: a TweenBall is replaced by
	/// a plain ball, and a second-stage monster drops to its first stage. The check reads m_type,
	/// so a Monster1 made here returns false on its next deletion.
	/// </summary>
	public bool UpdateOnDelete(BoardBalls boardBalls) {
		if (m_type == ArtefactType.TweenBall) {
			boardBalls.ReplaceArtefactWithBall(this);
			return true;
		} else if (m_type == ArtefactType.Monster2) {
			m_type = ArtefactType.Monster1;
			boardBalls.ChangeArtefactType(this);
			return true;
		} else if (m_type == ArtefactType.ColorMonster2) {
			m_type = ArtefactType.ColorMonster1;
			boardBalls.ChangeArtefactType(this);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs one type-specific step and returns true when something happened that the caller should
	/// wait for. The chameleon always updates, with isPlayerSuccess only deciding whether its
	/// colour change is free. Every other handled type acts only when isPlayerSuccess is false.
	/// removedPlates is passed by reference to the movers that go through Move.
	/// </summary>
	public bool StepUpdate(BoardData boardData, BoardBalls boardBalls, bool isPlayerSuccess, ref int removedPlates) {
		bool needWait = false;
		switch (m_type) {
		case ArtefactType.Chameleon: {
			ChangeChameleonColorType(boardData, boardBalls, !isPlayerSuccess);
			needWait = true;
			break;
		}
		case ArtefactType.Mutable: {
			if (!isPlayerSuccess) {
				ChangeMutableColorType(boardData, boardBalls);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Ice: {
			if (!isPlayerSuccess) {
				StepUpdateIce(boardData, boardBalls);
				needWait = true;
			}
			break;
		}
		case ArtefactType.MovingStone: {
			if (!isPlayerSuccess) {
				StepUpdateMovingStone(boardData, boardBalls, ref removedPlates);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Pearl: {
			if (!isPlayerSuccess) {
				StepUpdatePearl(boardData, boardBalls);
				needWait = true;
			}
			break;
		}
		case ArtefactType.ColorFrog: {
			if (!isPlayerSuccess) {
				StepUpdateFrog(boardData, boardBalls, ref removedPlates);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Turtle: {
			if (!isPlayerSuccess) {
				StepUpdateTurtle(boardData, boardBalls, ref removedPlates);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Digger:
		case ArtefactType.ColorDigger:
		case ArtefactType.WhiteDigger: {
			if (!isPlayerSuccess) {
				StepUpdateDigger(boardData, boardBalls, ref removedPlates);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Piranha:
		case ArtefactType.ColorPiranha: {
			if (!isPlayerSuccess) {
				StepUpdatePiranha(boardData, boardBalls, ref removedPlates);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Lizard:
		case ArtefactType.ColorLizard: {
			if (!isPlayerSuccess) {
				StepUpdateLizard(boardData, boardBalls, ref removedPlates);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Horse:
		case ArtefactType.ColorHorse: {
			if (!isPlayerSuccess) {
				StepUpdateHorse(boardData, boardBalls);
				needWait = true;
			}
			break;
		}
		case ArtefactType.Dragon:
		case ArtefactType.ColorDragon:
		case ArtefactType.WhiteDragon: {
			if (!isPlayerSuccess) {
				StepUpdateDragon(boardData, boardBalls);
				needWait = true;
			}
			break;
		}
		}
		return needWait;
	}
	
	/// <summary>
	/// Runs after the step's moves and only re-aims the facing of lizards, frogs, turtles and
	/// moving stones, so their direction reflects the board as other pieces left it.
	/// </summary>
	public bool AfterStepUpdate(BoardData boardData, BoardBalls boardBalls) {
		bool needWait = false;
		switch (m_type) {
		case ArtefactType.Lizard:
		case ArtefactType.ColorLizard: {
			AfterStepUpdateLizard(boardData, boardBalls);
			needWait = true;
			break;
		}
		case ArtefactType.ColorFrog:
		case ArtefactType.Turtle:
		case ArtefactType.MovingStone: {
			AfterStepUpdateFrog(boardData, boardBalls);
			needWait = true;
			break;
		}
		}
		return needWait;
	}
	
	/// <summary>
	/// Only a Mutable gets a next colour. It draws uniformly in [0, numColors) until the result
	/// differs from the current colour. Example: with 3 colours and current colour 1, it keeps
	/// drawing until it gets 0 or 2. With one colour or none, the next colour stays equal to the
	/// current one, which avoids an endless loop.
	/// </summary>
	protected void GenerateNextColorType(BoardData boardData, BoardBalls boardBalls) {
		if (m_type == ArtefactType.Mutable) {
			int numColors = boardData.parameters.numColors;
			m_nextColorType = m_colorType;
			if (numColors > 1) {
				while (m_nextColorType == m_colorType) {
					m_nextColorType = UnityEngine.Random.Range(0, numColors);
				}
			}
		}
	}
	
	public override bool IsShowColor() {
		// An unripe pearl (age 0) hides its colour even though it has one.
		return base.IsShowColor() && (m_type != ArtefactType.Pearl || m_age > 0);
	}
	
	/// <summary>
	/// Must run before the first ChangeMutableColorType, otherwise a Mutable would switch to the -1
	/// placeholder.
	/// </summary>
	public void Init(BoardData boardData, BoardBalls boardBalls) {
		GenerateNextColorType(boardData, boardBalls);
	}
	
	public void NeedPostInit() {
		m_isNeedPostInit = true;
	}
	
	/// <summary>
	/// Call after the board is filled, because the chameleon looks at its neighbours; -1 as the
	/// colour to avoid lets the first random draw always succeed.
	/// </summary>
	public void PostInit(BoardData boardData, BoardBalls boardBalls) {
		if (m_isNeedPostInit) {
			m_isNeedPostInit = false;
			if (m_type == ArtefactType.Chameleon) {
				m_colorType = FindNextChameleonColorType(boardData, boardBalls, -1, true);
				// Assumes a view is attached; every ModelChanged call in this class dereferences
				// m_ballView without a null check.
				m_ballView.ModelChanged();
			}
		}
	}
	
	/// <summary>
	/// Candidate colours come from adjacent chain-building pieces, skipping other chameleons so
	/// that they do not copy each other. With no candidates and isFree set, a random colour other
	/// than avoidColorType is drawn if another colour exists. With candidates, the colour changes when isFree is set or when
	/// the current colour is not among them. Otherwise avoidColorType is returned unchanged.
	/// </summary>
	protected int FindNextChameleonColorType(BoardData boardData, BoardBalls boardBalls, int avoidColorType, bool isFree) {
		int newColorType = avoidColorType;
		IList<BallModel> adjacentBallModels = boardBalls.GetAdjacentBallModels(m_row, m_col, boardData.type == GameType.Lines, false);
		IList<int> avoidColorTypeList = new List<int>();
		bool isColorTypeInList = false;
		foreach (BallModel bm in adjacentBallModels) {
			if (bm.isChainBuilder) {
				if (!(bm is ArtefactModel && (bm as ArtefactModel).type == ArtefactType.Chameleon)) {
					avoidColorTypeList.Add(bm.colorType);
					if (m_colorType == bm.colorType) {
						isColorTypeInList = true;
					}
				}
			}
		}
		if (avoidColorTypeList.Count == 0) {
			// The guard prevents an endless loop. When avoidColorType is a real colour and only
			// one colour exists, no draw could ever differ. When avoidColorType is negative, as
			// with -1 from PostInit, the first draw already differs and the loop exits.
			if (isFree && (avoidColorType < 0 || boardData.parameters.numColors > 1)) {
				while (newColorType == avoidColorType) {
					newColorType = UnityEngine.Random.Range(0, boardData.parameters.numColors);
				}
			}
		} else if (isFree || !isColorTypeInList) {
			// Duplicates are kept, so a colour held by more neighbours is more likely. Example:
			// neighbour colours [2, 2, 5] give colour 2 a 2/3 chance and colour 5 a 1/3 chance.
			newColorType = avoidColorTypeList[UnityEngine.Random.Range(0, avoidColorTypeList.Count)];
		}
		return newColorType;
	}
	
	/// <summary>
	/// Called with isFree = !isPlayerSuccess, so after a successful player move a chameleon only
	/// changes colour when no chain-building neighbour matches its current colour.
	/// </summary>
	protected void ChangeChameleonColorType(BoardData boardData, BoardBalls boardBalls, bool isFree) {
		m_colorType = FindNextChameleonColorType(boardData, boardBalls, m_colorType, isFree);
		m_ballView.ModelChanged();
	}
	
	protected void ChangeMutableColorType(BoardData boardData, BoardBalls boardBalls) {
		// Takes the colour announced in the previous step, then announces a new one, so the view
		// can always show what comes next.
		m_colorType = m_nextColorType;
		GenerateNextColorType(boardData, boardBalls);
		m_ballView.ModelChanged();
	}
	
	/// <summary>
	/// With m_maxAge 2 the trace is: age 0 to 1, 1 to 2, then removal on the third failed step.
	/// That matches the "Exists maxAge+1 steps" tooltip.
	/// </summary>
	protected void StepUpdateIce(BoardData boardData, BoardBalls boardBalls) {
		if (m_age < m_maxAge) {
			m_age++;
			m_ballView.ModelChanged();
		} else {
			boardBalls.RemoveArtefact(this);
		}
	}
	
	/// <summary>
	/// With m_maxAge 1, the first failed step ripens the pearl to age 1, which reveals its colour
	/// and switches its chain flags. The next failed step replaces it with a plain ball.
	/// </summary>
	protected void StepUpdatePearl(BoardData boardData, BoardBalls boardBalls) {
		if (m_age < m_maxAge) {
			m_age++;
			UpdatePearlProperties();
			m_ballView.ModelChanged();
		} else {
			boardBalls.ReplaceArtefactWithBall(this);
		}
	}
	
	/// <summary>
	/// Moving stone, frog and turtle share the same one-cell walk that never eats; they differ only
	/// in which sets list them.
	/// </summary>
	protected void StepUpdateMovingStone(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) {
		StepUpdate4DirMovingArtefact(1, false, false, boardData, boardBalls, ref removedPlates);
	}
	
	protected void StepUpdateFrog(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) {
		StepUpdate4DirMovingArtefact(1, false, false, boardData, boardBalls, ref removedPlates);
	}
	
	protected void StepUpdateTurtle(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) {
		StepUpdate4DirMovingArtefact(1, false, false, boardData, boardBalls, ref removedPlates);
	}
	
	/// <summary>
	/// Moves one cell along m_dir, eating edible balls, and reverses when blocked. Only a reversal
	/// changes direction, so a digger starting left or right stays horizontal.
	/// </summary>
	protected void StepUpdateDigger(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) {
		m_isSelfMoving = Move(1, boardData, boardBalls, true, false, ref removedPlates);
		if (!m_isSelfMoving) {
			m_dir = GetOppositeDirection(m_dir);
		}
		m_ballView.ModelChanged();
	}
	
	/// <summary>
	/// Same walk as a digger, but a blocked piranha is removed from the board instead of turning
	/// round.
	/// </summary>
	protected void StepUpdatePiranha(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) {
		m_isSelfMoving = Move(1, boardData, boardBalls, true, false, ref removedPlates);
		if (m_isSelfMoving) {
			m_ballView.ModelChanged();
		} else {
			boardBalls.RemoveArtefact(this);
		}
	}
	
	/// <summary>
	/// The distance of 100 is far more than a board row, so the lizard runs until a blocker stops
	/// it. Passing 100 also triggers the always-turn branch in StepUpdate4DirMovingArtefact.
	/// </summary>
	protected void StepUpdateLizard(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) {
		StepUpdate4DirMovingArtefact(100, false, false, boardData, boardBalls, ref removedPlates);
	}
	
	/// <summary>
	/// First finds an open side, trying the current facing first and then turning clockwise. With
	/// no open side the piece stays put, and neither the view nor m_isSelfMoving is updated. After
	/// moving it re-aims for the next step, so the view can show m_dir while m_beforeMoveDir keeps
	/// the direction just used.
	/// </summary>
	protected void StepUpdate4DirMovingArtefact(
		int distance, bool eatBalls, bool eatPlates, BoardData boardData, BoardBalls boardBalls, ref int removedPlates)
	{
		bool isMovingPossible = false;
		Direction dir = m_dir;
		m_beforeMoveDir = m_dir;
		for (int i = 0; i < 4; i++) {
			if (CanMoveToDir(m_row, m_col, dir, boardData, boardBalls, eatBalls)) {
				isMovingPossible = true;
				m_dir = dir;
				m_beforeMoveDir = dir;
				break;
			}
			dir = GetNextClockwiseDirection(dir);
		}
		if (!isMovingPossible) {
			return;
		}
		
		m_isSelfMoving = Move(distance, boardData, boardBalls, eatBalls, eatPlates, ref removedPlates);
		
		dir = m_dir;
		// Short-range movers keep their facing while the next cell stays open. A long-range mover
		// always re-aims, starting one turn clockwise. Example: a lizard facing Top tries Right,
		// Bottom, Left and then Top.
		if (distance >= 100 || !CanMoveToDir(m_row, m_col, dir, boardData, boardBalls, eatBalls)) {
			for (int i = 0; i < 4; i++) {
				dir = GetNextClockwiseDirection(dir);
				if (CanMoveToDir(m_row, m_col, dir, boardData, boardBalls, eatBalls)) {
					m_dir = dir;
					break;
				}
			}
		}
		
		m_ballView.ModelChanged();
	}
	
	/// <summary>
	/// Same search as the start of StepUpdate4DirMovingArtefact, without moving; m_beforeMoveDir is
	/// overwritten even when every side is blocked.
	/// </summary>
	protected void AfterStepUpdateLizard(BoardData boardData, BoardBalls boardBalls) {
		bool isMovingPossible = false;
		Direction dir = m_dir;
		m_beforeMoveDir = m_dir;
		for (int i = 0; i < 4; i++) {
			if (CanMoveToDir(m_row, m_col, dir, boardData, boardBalls, false)) {
				isMovingPossible = true;
				m_dir = dir;
				m_beforeMoveDir = dir;
				break;
			}
			dir = GetNextClockwiseDirection(dir);
		}
		if (!isMovingPossible) {
			return;
		}
		
		m_ballView.ModelChanged();
	}
	
	protected void AfterStepUpdateFrog(BoardData boardData, BoardBalls boardBalls) {
		bool isMovingPossible = false;
		Direction dir = m_dir;
		m_beforeMoveDir = m_dir;
		for (int i = 0; i < 4; i++) {
			if (CanMoveToDir(m_row, m_col, dir, boardData, boardBalls, false)) {
				isMovingPossible = true;
				m_dir = dir;
				m_beforeMoveDir = dir;
				break;
			}
			dir = GetNextClockwiseDirection(dir);
		}
		if (!isMovingPossible) {
			return;
		}
		
		m_ballView.ModelChanged();
	}
	
	/// <summary>
	/// The eight knight offsets, as paired row and column deltas. Only board bounds, the cell's
	/// moving-artefact flag and emptiness are checked. Walls are not consulted, so a horse can jump
	/// over them.
	/// </summary>
	protected void StepUpdateHorse(BoardData boardData, BoardBalls boardBalls) {
		int[] rows = new int[]{2, 1, -1, -2, -2, -1, 1, 2};
		int[] cols = new int[]{1, 2, 2, 1, -1, -2, -2, -1};
		IList<int> jumpsPossible = new List<int>(rows.Length);
		for (int ind = 0; ind < rows.Length; ind++) {
			int row = m_row + rows[ind];
			int col = m_col + cols[ind];
			if (row < 0 || row >= boardData.rows || col < 0 || col >= boardData.cols) {
				continue;
			}
			CellModel cell = boardBalls.boardCells.GetCellModel(row, col);
			if (cell.IsForMovingArtefact() && boardBalls.GetBallModel(row, col) == null) {
				jumpsPossible.Add(ind);
			}
		}
		if (jumpsPossible.Count > 0) {
			m_isSelfMoving = true;
			// A uniform pick among the legal jumps; with no legal jump the horse stays and
			// m_isSelfMoving keeps its previous value.
			int rnd = jumpsPossible[UnityEngine.Random.Range(0, jumpsPossible.Count)];
			boardBalls.MoveBallToAnotherCell(this, m_row + rows[rnd], m_col + cols[rnd]);
			m_ballView.ModelChanged();
		}
	}
	
	/// <summary>
	/// Countdown cycle, starting from age 0. The first step drops age to -1, which draws a new age
	/// of 1 or 2. Each later step counts down, and reaching 0 fires and may flip the facing.
	/// Example with a draw of 2: -1 becomes 2, then 1, then 0 and it fires, so it fires every third
	/// step. A draw of 1 fires every second step.
	/// </summary>
	protected void StepUpdateDragon(BoardData boardData, BoardBalls boardBalls) {
		m_age--;
		if (m_age < 0) {
			MakeDragonAge();
		} else if (m_age == 0) {
			DragonFire(3, boardData, boardBalls);
			DragonFlip();
			m_ballView.ModelChanged();
		}
		// Signals the view one step before firing, including right after a draw of 1.
		if (m_age == 1) {
			m_ballView.ModelChanged();
		}
	}
	
	private void MakeDragonAge() {
		// Integer Range excludes the upper bound, so the age is 1 or 2.
		m_age = UnityEngine.Random.Range(1, 3);
	}
	
	private void DragonFlip() {
		if (UnityEngine.Random.value < 0.5f) {
			m_dir = GetOppositeDirection(m_dir);
		}
	}
	
	/// <summary>
	/// Walks up to maxLength cells from the dragon along m_dir and burns every food ball it
	/// reaches. The board edge or a wall ends the flame, and the cell before the blocker becomes
	/// the returned length. Only Left and Right move the column; any other facing leaves col on the
	/// dragon's own cell.
	/// </summary>
	private int DragonFire(int maxLength, BoardData boardData, BoardBalls boardBalls) {
		int length = maxLength;
		int row = m_row;
		int oldCol = m_col;
		int col = m_col;
		int num = 0;
		for (int i = 1; i <= maxLength; i++) {
			switch (m_dir) {
			case Direction.Left: {
				oldCol = col;
				col = m_col - i;
				break;
			}
			case Direction.Right: {
				oldCol = col;
				col = m_col + i;
				break;
			}
			}
			if (col < 0 || col >= boardData.cols || WallBetween(row, row, oldCol, col, boardData, boardBalls)) {
				length = i - 1;
				break;
			}
			BallModel bm = boardBalls.GetBallModel(row, col);
			if (bm != null && CanBeBurnt(bm)) {
				num++;
				boardBalls.BurnBall(bm);
			}
		}
		return length;
	}
	
	private bool CanBeBurnt(BallModel bm) {
		return bm.isFood;
	}
	
	/// <summary>
	/// Walks up to maxLength cells along m_dir. It stops early on an edible ball when eating, moves
	/// onto the last open cell, and moves only if at least one cell was open. Example: maxLength
	/// 100 with three open cells before a wall means i = 4 fails, and the piece lands on the third
	/// cell. A first-cell failure returns false and the piece does not move.
	/// </summary>
	protected bool Move(
		int maxLength, BoardData boardData, BoardBalls boardBalls, bool eatBalls, bool eatPlates, ref int removedPlates) {
		int oldRow = m_row;
		int oldCol = m_col;
		int row = m_row;
		int col = m_col;
		bool needMove = false;
		BallModel serveBallModel = null;
		for (int i = 1; i <= maxLength; i++) {
			oldRow = row;
			oldCol = col;
			// Top increases the row and Bottom decreases it, the same convention CanMoveToDir and
			// WallBetween rely on.
			switch (m_dir) {
			case Direction.Bottom: {
				row = m_row - i;
				break;
			}
			case Direction.Top: {
				row = m_row + i;
				break;
			}
			case Direction.Left: {
				col = m_col - i;
				break;
			}
			case Direction.Right: {
				col = m_col + i;
				break;
			}
			}
			bool canMove = CanMoveFromTo(oldRow, row, oldCol, col, boardData, boardBalls, eatBalls);
			if (eatBalls && canMove) {
				// The cell already passed CanMoveFromTo with eating enabled, so any ball found
				// here is edible for this piece.
				serveBallModel = boardBalls.GetBallModel(row, col);
				if (serveBallModel != null) {
					needMove = true;
					break;
				}
			}
			// For maxLength 1 this is the only way to move: the single cell is open.
			if (i == maxLength && canMove) {
				needMove = true;
				break;
			} else if (!canMove) {
				if (i > 1) {
					row = oldRow;
					col = oldCol;
					needMove = true;
				}
				break;
			}
		}
		if (needMove) {
			bool needPostUpdate = false;
			// Plates are cleared only when eatPlates is set, and only on the landing cell, not on
			// cells passed through.
			if (eatPlates && boardBalls.boardCells.GetCellModel(row, col).plate) {
				CellView cellView = boardBalls.boardCells.GetCell(row, col);
				cellView.model.plate = false;
				cellView.plateRemoved = true;
				cellView.ModelChanged();
				++removedPlates;
				needPostUpdate = true;
			}
			if (serveBallModel != null) {
				// The eaten ball is removed before this piece is moved into its cell, so the
				// destination is free when MoveBallToAnotherCell runs.
				boardBalls.EatBall(serveBallModel);
				needPostUpdate = true;
			}
			// The eat animation needs an ArtefactView; the null check lets the model move without
			// a view attached.
			if (needPostUpdate && m_ballView != null) {
				(m_ballView as ArtefactView).AnimateEat();
			}
			boardBalls.MoveBallToAnotherCell(this, row, col);
		}
		return needMove;
	}
	
	/// <summary>
	/// Tests the single neighbouring cell in dir, using the same Top = row + 1 convention as Move.
	/// </summary>
	public bool CanMoveToDir(int oldRow, int oldCol, Direction dir, BoardData boardData, BoardBalls boardBalls, bool eatBalls) {
		int row = oldRow;
		int col = oldCol;
		switch (dir) {
		case Direction.Bottom: {
			row = oldRow - 1;
			break;
		}
		case Direction.Top: {
			row = oldRow + 1;
			break;
		}
		case Direction.Left: {
			col = oldCol - 1;
			break;
		}
		case Direction.Right: {
			col = oldCol + 1;
			break;
		}
		}
		return CanMoveFromTo(oldRow, row, oldCol, col, boardData, boardBalls, eatBalls);
	}
	
	/// <summary>
	/// Order matters: bounds are checked before GetCellModel is called, so out-of-range indices
	/// never reach the cell lookups. The wall test comes last, after the cell and occupant checks.
	/// </summary>
	public bool CanMoveFromTo(
		int oldRow, int row, int oldCol, int col, BoardData boardData, BoardBalls boardBalls, bool eatBalls)
	{
		if (row < 0 || row >= boardData.rows || col < 0 || col >= boardData.cols) {
			return false;
		}
		CellModel cell = boardBalls.boardCells.GetCellModel(row, col);
		if (!cell.IsForMovingArtefact()) {
			return false;
		}
		BallModel bm = boardBalls.GetBallModel(row, col);
		if (bm != null) {
			// An occupied cell is passable only when this move eats and the occupant is edible for
			// this piece.
			if (!eatBalls || !CanBeEaten(bm)) {
				return false;
			}
		}
		return !WallBetween(oldRow, row, oldCol, col, boardData, boardBalls);
	}
	
	protected bool CanBeEaten(BallModel bm) {
		// Pythons use their own food set; every other mover eats any ball whose type is food.
		return m_isPython ? bm.isPythonFood : bm.isFood;
	}
	
	/// <summary>
	/// Treats a cell's leftWall as the border with its left neighbour and its bottomWall as the
	/// border with the row below, and checks every border crossed. Example: from column 5 to 3 it
	/// checks the left walls of cells 4 and 5, the same borders as going from 3 to 5. Moves that
	/// change both row and column, or that stay in the same cell, report no wall.
	/// </summary>
	protected bool WallBetween(int oldRow, int row, int oldCol, int col, BoardData boardData, BoardBalls boardBalls) {
		bool wall = false;
		if (oldRow == row) {
			if (col > oldCol) {
				for (; col > oldCol; col--) {
					if (boardBalls.boardCells.GetRoomModel(row, col).leftWall != RoomModel.WallType.Free) {
						wall = true;
						break;
					}
				}
			} else if (col < oldCol) {
				// Skips the destination cell itself, because its left wall lies beyond the path.
				++col;
				for (; col <= oldCol; col++) {
					if (boardBalls.boardCells.GetRoomModel(row, col).leftWall != RoomModel.WallType.Free) {
						wall = true;
						break;
					}
				}
			}
		} else if (oldCol == col) {
			if (row > oldRow) {
				for (; row > oldRow; row--) {
					if (boardBalls.boardCells.GetRoomModel(row, col).bottomWall != RoomModel.WallType.Free) {
						wall = true;
						break;
					}
				}
			} else if (row < oldRow) {
				// Same shift as in the column case: the lowest cell's bottom wall lies outside the
				// path.
				++row;
				for (; row <= oldRow; row++) {
					if (boardBalls.boardCells.GetRoomModel(row, col).bottomWall != RoomModel.WallType.Free) {
						wall = true;
						break;
					}
				}
			}
		}
		return wall;
	}
	
	public override string ToString() {
		return string.Format(
			"[ArtefactModel: m_row={0}, m_col={1}, m_colorType={2}, m_nextColorType={3}, m_selected={4}, m_deleted={5}, m_type={6}, m_movable={7}, m_isMonster={8}, m_dir={9}]",
			m_row, m_col, m_colorType, m_nextColorType, m_selected, m_deleted, m_type, m_movable, m_isMonster, m_dir);
	}
	
	/// <summary>
	/// Omits age 0, next colour -1 and direction Top. These are the defaults the four-argument
	/// constructor supplies, so a reader can rebuild the model without those keys.
	/// </summary>
	public override IDictionary<string, object> ToDict() {
		IDictionary<string, object> r = base.ToDict();
		r["at"] = m_type.ToString();
		if (m_age > 0) r["a"] = m_age;
		if (m_nextColorType >= 0) r["nct"] = m_nextColorType;
		if (m_dir != Direction.Top) r["dir"] = m_dir.ToString();
		return r;
	}
	
	/// <summary>
	/// Returns null for types without text, such as ColorXWizard and the dragons, and for those no
	/// type prefix is added.
	/// </summary>
	public override string GetTooltip(BoardData bd) {
		string result = null;
		switch (m_type) {
		case ArtefactType.Health: {
			result = "Give +" + m_healthPoints + " attempt(s) to player, when removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Brush: {
			result = "Recolor selected ball. Can be collected as part of chain.";
			break;
		}
		case ArtefactType.Chameleon: {
			result = "Changes own color to nearest ball color every step. Can be collected as part of chain.";
			break;
		}
		case ArtefactType.Lock: {
			result = "Can not be moved, but can be collected as part of chain.";
			break;
		}
		case ArtefactType.Stone: {
			result = "Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.MovingStone: {
			result = "Moves on 1 cell, if possible, or changes direction every step. Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Monster1: {
			result = "Must be removed by the adjacent chain to pass the level.";
			break;
		}
		case ArtefactType.Monster2: {
			result = "Must be removed by the adjacent chain to pass the level. Turns to another monster, when destroyed.";
			break;
		}
		case ArtefactType.ColorMonster1: {
			result = "Must be collected as part of chain to pass the level.";
			break;
		}
		case ArtefactType.ColorMonster2: {
			result = "Must be collected as part of chain to pass the level. Turns to another monster, when destroyed.";
			break;
		}
		case ArtefactType.ColorFrog: {
			result = "Jumps on " + 1 + " cell, if possible, or changes direction every step. " +
				"Has color and must be collected as part of chain to pass the level.";
			break;
		}
		case ArtefactType.Turtle: {
			result = "Jumps on " + 1 + " cell, if possible, or changes direction every step. " +
				"Must be removed by the adjacent chain to pass the level.";
			break;
		}
		case ArtefactType.Digger: {
			result = "Moves " + 1 + " cell right or left every step, eating balls on this cell. " +
				"Must be removed by the adjacent chain to pass the level.";
			break;
		}
		case ArtefactType.ColorDigger: {
			result = "Moves " + 1 + " cell right or left every step, eating balls on this cell. " +
				"Has color and must be collected as part of chain to pass the level.";
			break;
		}
		case ArtefactType.Lizard: {
			result = "Jumps through all empty cells, if possible, or changes direction every step. " +
				"Must be removed by the adjacent chain to pass the level.";
			break;
		}
		case ArtefactType.ColorLizard: {
			result = "Jumps through all empty cells, if possible, or changes direction every step. " +
				"Has color and must be collected as part of chain to pass the level.";
			break;
		}
		case ArtefactType.Horse: {
			result = "Jump as chess horse every step, if possible. " +
				"Must be removed by the adjacent chain to pass the level.";
			break;
		}
		case ArtefactType.ColorHorse: {
			result = "Jump as chess horse every step, if possible. " +
				"Has color and must be collected as part of chain to pass the level.";
			break;
		}
		case ArtefactType.Python: {
			result = "Moves on 1 cell, if possible, eating balls on this cell, or changes direction every step. " +
				"Must be removed by the adjacent chain to pass the level.";
			break;
		}
		case ArtefactType.ColorPython: {
			result = "Moves on 1 cell, if possible, eating balls on this cell, or changes direction every step. " +
				"Has color and must be collected as part of chain to pass the level.";
			break;
		}
		case ArtefactType.Mutable: {
			result = "Changes own color every step. Can be collected as part of chain.";
			break;
		}
		case ArtefactType.Skull: {
			result = "Takes " + (-m_healthPoints) + " attempt(s) from player, when removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Pearl: {
			// With m_maxAge 1 this reads "On step 3".
			result = "On step " + (m_maxAge + 2) + " turns into normal ball. " +
				"Can be removed by the adjacent chain (when color is unknown) or collected as part of chain (when color is known).";
			break;
		}
		case ArtefactType.Ice: {
			result = "Exists " + (m_maxAge + 1) + " steps. Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Lightning: {
			result = "Removes all balls colored as target ball. Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Chest: {
			result = "Can give some inventory when deleted. Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Hammer: {
			result = "Removes target ball. Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.Bomb: {
			result = "Removes all balls in 3x3 square when deleted. Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.ColorBomb: {
			result = "Removes all balls in 3x3 square when deleted. Can be collected as part of chain.";
			break;
		}
		case ArtefactType.TweenBall: {
			result = "Turns to regular ball when deleted. Can be collected as part of chain.";
			break;
		}
		case ArtefactType.SwapBall: {
			result = "Acts as normal ball and in addition can be swapped with another movable ball (counts as move).";
			break;
		}
		case ArtefactType.Piranha: {
			result = "Moves " + 1 + " cell int right or left direction every step, eating balls on this cell, and disappears at the end. " +
				"Can be removed by the adjacent chain.";
			break;
		}
		case ArtefactType.ColorPiranha: {
			result = "Moves " + 1 + " cell int right or left direction every step, eating balls on this cell, and disappears at the end. " +
				"Can be collected as part of chain.";
			break;
		}
		case ArtefactType.WhiteDigger: {
			result = "Moves " + 1 + " cell right or left every step, eating balls on this cell. " +
				"Can not be removed and must be avoided by to pass the level.";
			break;
		}
		case ArtefactType.Joker: {
			result = "Acts as normal ball and has all colors inside";
			break;
		}
		}
		
		if (result != null) {
			// The prefix is the spaced type name in capitals, for example "COLOR MONSTER1. Must be
			// collected ...".
			result = GetTypeString().ToUpper() + ". " + result;
		}
		return result;
	}
	
	/// <summary>
	/// Puts a space before each capital letter except the first; digits never get one. Example:
	/// "ColorMonster1" becomes "Color Monster1".
	/// </summary>
	protected string GetTypeString() {
		string text = m_type.ToString();
		StringBuilder sb = new StringBuilder();
		foreach (char c in text) {
			if (Char.IsUpper(c) && sb.Length > 0) { sb.Append(' '); }
			sb.Append(c);
		}
		return sb.ToString();
	}
}
