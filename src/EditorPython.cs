/*
 * Keeps an ordered chain of ball models of one artefact type on the editor board, with index 0 as
 * the head and the last element as the tail. Add builds the chain one orthogonal neighbour at a
 * time. It sets each ball's direction toward its predecessor and each predecessor's back direction
 * toward its successor, and UpdateDirections later recomputes these for the whole chain. Move
 * steps the head one cell along its direction. When it eats a board ball the chain grows;
 * otherwise every segment slides into its predecessor's old cell; if it cannot move, the head only
 * turns. ToDict and FromDict save the chain as row/column pairs and rebuild it by looking those
 * cells up on the board.
 */
using System;
using System.Collections.Generic;

public class EditorPython
{
    //fields
    private IList<EditorBallModel> m_balls;
    /// <summary>
    /// Artefact type every added ball must match; FromDict can replace it from saved data.
    /// </summary>
    private ArtefactType m_type;

    //construct and destruct
    public EditorPython(ArtefactType type)
    {
        m_type = type;
        m_balls = new List<EditorBallModel>();
    }

    /// <summary>
    /// Defaults the chain type to Python.
    /// </summary>
    public EditorPython() : this(ArtefactType.Python)
    {
    }

    //properties
    public int Length
    {
        get
        {
            return m_balls.Count;
        }
    }

    //interface

    public bool Add(EditorBallModel bm)
    {
        //line : can add
        if (bm.isPython == false || bm.type != m_type)
        {
            // Balls not flagged as python segments, or of another artefact type, are rejected and
            // the chain is left unchanged.
            return false;
        }
        //line : check can link
        if (m_balls.Count > 0)
        {
            // A non-empty chain grows only at its tail. The new ball must be orthogonally next to
            // the current tail and must not be directly in front of the head; otherwise it is
            // rejected.
            EditorBallModel pBm = m_balls[m_balls.Count - 1]; //prev
            if (this.IsNeighbours(bm, pBm) == false)
            {
                return false;
            }
        }
        //line : actual add
        m_balls.Add(bm);

        // With a predecessor, the old tail's back direction now points at the new ball. The new
        // tail's direction and back direction both point back at the old tail, since a tail has
        // nothing behind it.
        if (m_balls.Count > 1)
        {
            EditorBallModel pBm = m_balls[m_balls.Count - 2];
            pBm.backDirection = EditorPython.DirectionFromTo(pBm, bm);
            bm.direction = bm.backDirection = EditorPython.DirectionFromTo(bm, pBm);
            pBm.UpdateView();
            bm.UpdateView();
        }
        else
        { // first element added is the head and has no 'back'
            // A lone ball is head and tail at once, so its back direction mirrors its facing.
            bm.backDirection = bm.direction;
            bm.UpdateView();
        }

        return true;
    }

    /// <summary>
    /// Maps the offset between two cells to a side: a column change wins, then a lower row gives
    /// Bottom, and a higher row or the same cell both fall through to Top. For example from row 2,
    /// col 3 to row 1, col 3 yields Bottom, matching GetForwardRowCol where Bottom decrements the
    /// row.
    /// </summary>
    public static Direction DirectionFromTo(EditorBallModel bmFrom, EditorBallModel bmTo)
    {
        var direction = Direction.Top;
        if (bmTo.col < bmFrom.col)
        {
            direction = Direction.Left;
        }
        else if (bmTo.col > bmFrom.col)
        {
            direction = Direction.Right;
        }
        else if (bmTo.row < bmFrom.row)
        {
            direction = Direction.Bottom;
        }

        return direction;
    }

    /// <summary>
    /// Refuses even adjacent cells when one ball is the head and the other sits in the cell the
    /// head faces, so the body never grows in front of the head. Add calls this only on a non-empty
    /// chain, so m_balls[0] is valid.
    /// </summary>
    private bool IsNeighbours(EditorBallModel bm1, EditorBallModel bm2)
    {
        int dCol = Math.Abs(bm1.col - bm2.col);
        int dRow = Math.Abs(bm1.row - bm2.row);
        bool isNeighbours = (dCol == 0 && dRow == 1) || (dCol == 1 && dRow == 0);
        
        if ((m_balls[0] == bm2 && InFrontOf(bm1, bm2)) || (m_balls[0] == bm1 && InFrontOf(bm2, bm1)))
        {
            isNeighbours = false;
        }
        return isNeighbours;
    }

    /// <summary>
    /// True when bm1 occupies the cell that bm2's direction points at.
    /// </summary>
    private bool InFrontOf(EditorBallModel bm1, EditorBallModel bm2)
    {
        return bm2.direction == DirectionFromTo(bm2, bm1);
    }

    public bool Contains(EditorBallModel bm)
    {
        return m_balls.Contains(bm);
    }

    public void Clear()
    {
        m_balls.Clear();
    }

    /// <summary>
    /// Cuts the chain at bm: bm and every segment after it are removed and returned tail first.
    /// Null means bm is not in this chain; cutting at the head empties the chain.
    /// </summary>
    public IList<EditorBallModel> DeleteTail(EditorBallModel bm)
    {
        //line : found head of tail
        int iHead = -1;
        for (int i = 0; i < m_balls.Count; i++)
        {
            if (m_balls[i] == bm)
            {
                iHead = i;
                break;
            }
        }

        if (iHead < 0)
        {
            return null;
        }

        //line : do the work, delete tail
        var lstTail = new List<EditorBallModel>(m_balls.Count - iHead);
        for (int i = m_balls.Count - 1; i >= iHead; i--)
        {
            lstTail.Add(m_balls[i]);
            m_balls.RemoveAt(i);
        }

        // The new last segment has nothing behind it, so its back direction is reset to its
        // facing.
        UpdateTailBackDirection();

        //line : return removed models
        return lstTail;
    }

    private void UpdateTailBackDirection()
    {
        if (m_balls.Count > 0)
        {
            var bmTail = m_balls[m_balls.Count - 1];
            bmTail.backDirection = bmTail.direction;
            bmTail.UpdateView();
        }
    }

    /// <summary>
    /// Only the head rotates: its direction advances one clockwise step. A second step is taken if
    /// the first equals the opposite of the second segment's direction. Returns false for any other
    /// ball so callers can try the next chain.
    /// </summary>
    public bool Rotate(EditorBallModel bm)
    {
        bool isProccessed = false;
        bool isHead = m_balls.Count > 0 && m_balls[0] == bm;
        if (isHead)
        {
            //line : get new direction
            Direction dir = ArtefactModel.GetNextClockwiseDirection(bm.direction);

            if (m_balls.Count > 1 && m_balls[1].direction == ArtefactModel.GetOppositeDirection(dir))
            {
                dir = ArtefactModel.GetNextClockwiseDirection(dir);
            }

            bm.direction = dir;
            if (m_balls.Count == 1)
            { // it's a tail of one : simple change of both directions
                bm.backDirection = bm.direction;
            }
            isProccessed = true;
        }
        return isProccessed;
    }

    public bool IsHead(EditorBallModel bm)
    {
        return m_balls.Count > 0 && m_balls[0] == bm;
    }

    public EditorBallModel Head
    {
        get
        {
            // Null when the chain is empty.
            return m_balls.Count > 0 ? m_balls[0] : null;
        }
    }

    /// <summary>
    /// Advances the chain one cell in the head's direction when CanMove allows it; otherwise it
    /// only turns the head via ChangeDir. Expects a non-empty chain, because GetForwardRowCol reads
    /// m_balls[0] before CanMove checks the count.
    /// </summary>
    public void Move(EditorBoardBalls boardBalls)
    {
        int row, col;
        GetForwardRowCol(out row, out col);
        if (CanMove(row, col))
        {
            //line : edge cases - eat other balls - move head and 
            EditorBallModel head = m_balls[0];

            //line : get previous old row, col, color
            int oldRow = head.row;
            // The head's old cell, facings and colour are captured before it moves. The eat branch
            // places a new segment there, and the shift branch hands them down the body.
            int oldCol = head.col;
            Direction oldDirection = head.direction;
            Direction oldBackDirection = head.backDirection;
            int oldColor = head.colorType;

            //line : get model to 'eat'
            EditorBallModel model = boardBalls.GetBallModel(row, col);
            //line : destroy it if there is such a model
            if (model != null)
            {
                // The eaten ball leaves the board; the head takes its colour only when both have a
                // colour type of zero or more.
                boardBalls.DeleteModel(model);

                //line : check if balls can change their colors while eating
                if (model.hasColorType && model.colorType >= 0 && head.hasColorType && head.colorType >= 0)
                {
                    head.colorType = model.colorType;
                }
            }

            //line : move actually head
            head.MoveByHand(row, col);
            head.UpdateView();

            if (model != null)
            { // eating -> add new tail model
                // Eating grows the chain: a new ball is created at the head's former cell with its
                // former directions and inserted right behind the head, so the rest of the body
                // stays put. The head then gets a new direction from ChangeDir.
                EditorBallModel newTail = boardBalls.MakeArtefactModel(oldRow, oldCol, oldColor, m_type);
                newTail.direction = oldDirection;
                newTail.backDirection = oldBackDirection;
                m_balls.Insert(1, newTail);
                boardBalls.AddView(newTail);
            
                head.backDirection = EditorPython.DirectionFromTo(head, newTail);
                ChangeDir();
            }
            else
            { // simple move with back shift
                // Without eating, each segment moves into the cell its predecessor just left and
                // takes that predecessor's old direction, carrying the old values forward one
                // index per step. For H(5,5), A(5,4), B(5,3) moving right, H goes to (5,6), A to
                // (5,5) and B to (5,4).
                for (int i = 1; i < m_balls.Count; i++)
                {
                    var bmNext = m_balls[i];
                    int nextOldRow = bmNext.row;
                    int nextOldCol = bmNext.col;
                    Direction nextOldDirection = bmNext.direction;

                    bmNext.direction = oldDirection;
                    if (i == m_balls.Count - 1)
                    {
                        // Sets the tail's back direction from the direction just assigned;
                        // UpdateDirections afterwards recomputes all facings from the new
                        // positions.
                        UpdateLastElementBackDirection();
                    }
                    bmNext.MoveByHand(oldRow, oldCol);

                    oldRow = nextOldRow;
                    oldCol = nextOldCol;
                    oldDirection = nextOldDirection;

                    bmNext.UpdateView();
                }

                UpdateDirections();
            }
        }
        else
        {
            ChangeDir();
        }
    }

    public void DeleteMarked()
    {
        //line : get old List for future correct changes
        bool isDeletionOccurred = false;
        // Snapshot of the chain before removal, used to give survivors the cells of the leading
        // old segments.
        IList<EditorBallModel> lstOld = new List<EditorBallModel>(m_balls);
        for (int i = m_balls.Count - 1; i >= 0; i--)
        {
            if (m_balls[i].marked)
            {
                m_balls.RemoveAt(i);
                isDeletionOccurred = true;
            }
        }

        //line : logically
        if (isDeletionOccurred)
        {
            //line : find first not deleted index for correct position and dir assignment
            int iFirstNotDeleted = -1;
            for (int i = 0; i < lstOld.Count; i++)
            {
                if (iFirstNotDeleted < 0 && lstOld[i].marked == false)
                {
                    iFirstNotDeleted = i;
                    break;
                }
            }

            // Survivor i takes the cell and directions of old element i plus the index of the
            // first unmarked one, so the chain closes up toward the head. For [A, B marked, C] the
            // offset is 0 and C takes B's old cell; for [A marked, B, C] the offset is 1 and
            // nothing moves. Walking backwards reads each reference before it can be overwritten,
            // and if all were marked this loop does not run.
            for (int i = m_balls.Count - 1; i >= 0; i--)
            {
                //line : change positions and directions by shifted neighbours
                EditorBallModel bm = m_balls[i];
                EditorBallModel bmRef = lstOld[i + iFirstNotDeleted];
                bm.UpdatePosition(bmRef.row, bmRef.col);
                bm.direction = bmRef.direction;
                bm.backDirection = bmRef.backDirection;
            }

            UpdateDirections();
        }
    }

    /// <summary>
    /// Picks a new head direction with GetRandomDirectionExclude, passing the current direction
    /// and, when there is a body, the opposite of the second segment's direction. A lone head also
    /// copies the result into its back direction.
    /// </summary>
    private void ChangeDir()
    {
        if (m_balls.Count > 0)
        {
            EditorBallModel bm = m_balls[0];
            Direction bodyDirection = bm.direction;
            if (m_balls.Count > 1)
            {
                bodyDirection = ArtefactModel.GetOppositeDirection(m_balls[1].direction);
            }
            bm.direction = ArtefactModel.GetRandomDirectionExclude(bm.direction, bodyDirection);
            if (m_balls.Count == 1)
            { // for tail of one - both directions are changed
                bm.backDirection = bm.direction;
            }
            bm.UpdateView();
        }
    }

    /// <summary>
    /// Converts the head's direction into the adjacent cell: Top raises the row, Bottom lowers it,
    /// Left and Right change the column.
    /// </summary>
    private void GetForwardRowCol(out int row, out int col)
    {
        var bm = m_balls[0];
        row = bm.row;
        col = bm.col;

        switch (bm.direction)
        {
            case Direction.Bottom:
                row--;
                break;
            case Direction.Top:
                row++;
                break;
            case Direction.Left:
                col--;
                break;
            case Direction.Right:
                col++;
                break;
        }
    }

    /// <summary>
    /// Returns false for an empty chain; otherwise the head's CanMoveFromTo decides the step from
    /// its cell to the target.
    /// </summary>
    private bool CanMove(int newRow, int newCol)
    {
        if (m_balls.Count == 0)
        {
            return false;
        }

        var bm = m_balls[0];
        return bm.CanMoveFromTo(bm.row, newRow, bm.col, newCol, true);
    }

    /// <summary>
    /// Recomputes all facings from current cells: each segment points at its predecessor, and each
    /// predecessor's back direction points at its successor. Views are refreshed for all but the
    /// tail, which UpdateLastElementBackDirection then fixes and refreshes.
    /// </summary>
    private void UpdateDirections()
    {
        if (m_balls.Count == 0)
        {
            return;
        }

        //line : shift these directions
        for (int i = m_balls.Count - 1; i >= 1; i--)
        {
            var bmTo = m_balls[i];
            var bmFrom = m_balls[i - 1];
            bmTo.direction = EditorPython.DirectionFromTo(bmTo, bmFrom);
            bmFrom.backDirection = EditorPython.DirectionFromTo(bmFrom, bmTo);
        }

        //line : update directions and views (back-directions of all, and directions from tail[2] to all)
        for (int i = m_balls.Count - 2; i >= 0; i--)
        {
            var bm = m_balls[i];
            bm.UpdateView();
        }
        UpdateLastElementBackDirection();
    }

    private void UpdateLastElementBackDirection()
    {
        if (m_balls.Count == 0)
        {
            return;
        }
        var bmTail = m_balls[m_balls.Count - 1];
        bmTail.backDirection = bmTail.direction;
        bmTail.UpdateView();
    }

    /// <summary>
    /// True when every consecutive pair is orthogonally adjacent; an empty or single-ball chain
    /// counts as linked.
    /// </summary>
    private bool ValidateCohesion()
    {
        //line : go through all bm
        bool isCohesion = true;
        if (m_balls.Count > 0)
        {
            EditorBallModel bmPrev = m_balls[0];
            for (int i = 1; i < m_balls.Count; i++)
            {
                var bm = m_balls[i];
                if (IsLinked(bmPrev, bm))
                {
                    bmPrev = bm;
                }
                else
                {
                    isCohesion = false;
                    break;
                }
            }
        }

        return isCohesion;
    }

    private bool IsLinked(EditorBallModel bm1, EditorBallModel bm2)
    {
        int dRow = bm1.row - bm2.row;
        int dCol = bm1.col - bm2.col;
        return (dRow == 0 && (dCol == 1 || dCol == -1)) || (dCol == 0 && (dRow == 1 || dRow == -1));
    }

    /// <summary>
    /// Stores the type name under "t" and, under "m", an array of row/column dictionaries in
    /// head-to-tail order, which FromDict reads back.
    /// </summary>
    public IDictionary<string, object> ToDict()
    {
        IDictionary<string, object> dict = new Dictionary<string, object>();

        //line : type of python
        dict["t"] = m_type.ToString();
        //line : models
        dict["m"] = ToArray();

        return dict;
    }

    //transform array - model is small class, needs an array
    private IDictionary<string, object>[] ToArray()
    {
        var lst = new List<IDictionary<string, object>>();
        foreach (var bm in m_balls)
        {
            lst.Add(ToRowColDict(bm));
        }

        return lst.ToArray();
    }

    private IDictionary<string, object> ToRowColDict(EditorBallModel bm)
    {
        IDictionary<string, object> dict = new Dictionary<string, object>();

        dict["r"] = bm.row;
        dict["c"] = bm.col;

        return dict;
    }

    /// <summary>
    /// Rebuilds the chain by looking up each saved cell on the board and passing it through Add, so
    /// facings come from positions. A missing ball, a parse or cast failure, or a broken chain
    /// throws inside the try. The catch swallows it and empties the chain, so callers detect
    /// failure by a zero Length.
    /// </summary>
    public void FromDict(EditorBoardBalls boardBalls, IDictionary<string, object> dict)
    {
        //line : get type
        try
        {
            string sType = dict["t"].ToString();
            m_type = (ArtefactType)Enum.Parse(typeof(ArtefactType), sType);

            //line : get models and from them
            var lstMs = (IList<object>)dict["m"];
            foreach (IDictionary<string, object> dictM in lstMs)
            {
                int row = Helper.ToInt(dictM["r"]);
                int col = Helper.ToInt(dictM["c"]);
                var bmModel = boardBalls.GetBallModel(row, col);
                if (bmModel != null)
                {
                    this.Add(bmModel);
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }

            if (!ValidateCohesion())
            {
                throw new System.Exception("editor python not linked");
            }

            //line : update directions when loaded
            UpdateDirections();
        }
        catch
        {
            this.Clear();
        }
    }
}
