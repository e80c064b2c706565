/*
 * Selectable UI item with an ID; each click selects it, or deselects it when allowed, and reports
 * the ID and new state through OnSelect.
 */
using UnityEngine;

public class UISelectableItem : MonoBehaviour
{
    public delegate void DgtOnSelect(int id, bool is_select);
    public DgtOnSelect OnSelect;
    [HideInInspector]
    public int ID;
    [HideInInspector]
    public bool IsSelected;
    public bool CanUnselect;

    private void Awake()
    {
        IsSelected = false;
    }

    public virtual void Create(int id)
    {
        ID = id;
    }

    /// <summary>
    /// With CanUnselect false, every click selects the item and still raises OnSelect.
    /// </summary>
    public virtual void OnClickSelect()
    {        
        if (IsSelected && CanUnselect)
        {
            IsSelected = false;
        }
        else
        {
            IsSelected = true;
        }

        if (OnSelect != null)
        {
            OnSelect(ID, IsSelected);
        }
    }
}
