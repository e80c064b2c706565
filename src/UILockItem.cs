/*
 * Puts a lock message on one label. Both name-and-grade overloads format a localized text with the
 * name as argument 0 and the grade as argument 1, then pass it to Create(string).
 */
using UnityEngine;

public class UILockItem : MonoBehaviour 
{
    public UILabel UILabelGrade;

	void Awake () {	}
    void OnDestroy()
    {        
    }

	public void Create(string name,int grade)
    {
        Create(string.Format(Localization.Get("NeedBuildinGrade"), name, grade));
    }
    public void Create(string name, int grade, bool is_short)
    {
        string text = Localization.Get("NeedBuildinGrade");
        // is_short only swaps the localization key; the format arguments stay the same.
        if (is_short)
            text = Localization.Get("NeedBuildinGradeShort");
        Create(string.Format(text, name, grade));
    }

    public void Create(string text)
    {
        // With no label bound, the text is dropped.
        if (UILabelGrade != null)
        {
            UILabelGrade.text = text;
        }
    }
}
