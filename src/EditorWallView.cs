/*
 * Shows one wall, left or bottom, of an editor room and lets the user toggle it with the mouse.
 * Init binds the view to its room and controller and must run first, since UpdateModel and the
 * mouse handlers read them. A click, or dragging onto the wall with Fire1 held, applies the
 * controller's selected cell type to the room's wall value and redraws.
 */
using UnityEngine;
using System;

public class EditorWallView : MonoBehaviour
{
    //FIELDS
    //internals
    public enum Type
    {
        Left,
        Bottom
    }
    protected Type m_type;
    //references
    protected EditorRoomModel m_roomModel;
    protected EditorController m_controller;
    //flags&data
    protected int m_model;

    //interface

    private void OnDestroy()
    {
        m_roomModel = null;
        m_controller = null;
    }

    private void OnMouseEnter()
    {
        // Held but not pressed this frame: dragging across walls paints them, while the press
        // frame is left to OnMouseDown so it is not applied twice.
        if (Input.GetButton("Fire1") && !Input.GetButtonDown("Fire1"))
        {
            ApplyInventory();
        }
    }

    private void OnMouseDown()
    {
        ApplyInventory();
    }

    public override string ToString()
    {
        return
            string.Format(
                "[EditorWallView: m_type={0}, m_row={1}, m_col={2}]",
                m_type,
                m_roomModel == null ? -1 : m_roomModel.row,
                m_roomModel == null ? -1 : m_roomModel.col
           );
    }

    private void ApplyInventory()
    {
        if (m_roomModel == null)
        {
            return;
        }

        // Only selected cell types 20 and 21 edit walls; any other selection leaves the wall
        // untouched.
        int type = m_controller.selectedCellType;
        if (type != 20 && type != 21)
        {
            return;
        }

        //line : assign cookies or destroy wall if it has cokies
        int cookiesWallModel = (type == 20 ? 1 : 0);

        // Type 20 targets wall value 1 and toggles it, so 0 becomes 1 and 1 becomes 0. Type 21
        // targets 0, so any value becomes 0; any other stored value is replaced by the target.
        switch (m_type)
        {
            case Type.Left:
                int old = m_roomModel.leftWall;
                m_roomModel.leftWall = (old == cookiesWallModel ? 0 : cookiesWallModel);
                if (m_roomModel.leftWallView != null)
                {
                    // Redraws through the room's view for this side rather than through this
                    // component directly.
                    m_roomModel.leftWallView.UpdateModel();
                }
                break;
            case Type.Bottom:
                int old1 = m_roomModel.bottomWall;
                m_roomModel.bottomWall = (old1 == cookiesWallModel ? 0 : cookiesWallModel);
                if (m_roomModel.bottomWallView != null)
                {
                    m_roomModel.bottomWallView.UpdateModel();
                }
                break;
        }
    }

    //init
    public void Init(Type type, EditorRoomModel roomModel, EditorController controller)
    {
        m_type = type;
        m_roomModel = roomModel;
        m_controller = controller;
        UpdateModel();
    }

    public void UpdateModel()
    {
        switch (m_type)
        {
            case Type.Left:
                SetModel(m_roomModel.leftWall);
                break;
            case Type.Bottom:
                SetModel(m_roomModel.bottomWall);
                break;
        }
    }

    public Type type
    {
        get
        {
            return m_type;
        }
    }

    public void SetModel(int model)
    {
        m_model = model;
        // Nonzero shows the wall. With no renderer on this object, the first child is shown or
        // hidden instead, which needs at least one child.
        if (renderer != null)
        {
            renderer.enabled = m_model != 0;
        }
        else
        {
            GameObject go = transform.GetChild(0).gameObject;
            go.gameObject.SetActive(m_model != 0);
        }
    }

    public void SetEditMode(bool isEdit)
    {
        collider.enabled = isEdit;
    }
}
