/*
 * Text-entry dialog. Create sets the prompt, the prefilled text, the length limit and the minimum
 * length, and Start prefills and focuses the box. The Yes handler checks the minimum length before
 * it passes the text to OnDlgInput and destroys the dialog.
 */
using UnityEngine;

public class InputDlg : MonoBehaviour
{
    public delegate void DgtOnDlgInput(string inputText);
    public DgtOnDlgInput OnDlgInput;

    public UILabel      Tips;
    public UIInput      InputBox;
    public UIButton     UIBtnClose;

    private string m_default_text;
    private int m_intputLimit;
    private int m_inputMin;

    /// <summary>
    /// Must run before Start, because Start reads the stored default text. inputLimit becomes the
    /// box's character limit, and the Enter key submits.
    /// </summary>
    public void Create(string tip, string cur_text, int inputLimit, int minChar)
    {
        Tips.text = tip;
        m_default_text = cur_text;
        InputBox.onReturnKey = UIInput.OnReturnKey.Submit;
        m_intputLimit = inputLimit;
        InputBox.characterLimit = m_intputLimit;
        m_inputMin = minChar;
    }

    void Start()
    {
		Common.Instance.ShowMask (false);
        if (!string.IsNullOrEmpty(m_default_text))
        {
            InputBox.defaultText = m_default_text;
            InputBox.value = m_default_text;
            InputBox.selectionStart = 0;
            InputBox.selectionEnd = m_default_text.Length - 1;
        }
        InputBox.isSelected = true;
    }

    public void OnClickYes()
    {
        // The length check counts characters. With a minimum of 3, "ab" raises the formatted
        // warning, and the dialog stays open without calling OnDlgInput.
        if (m_inputMin > InputBox.value.Length)
        {
            // not enough word
            string fail_string = System.String.Format(Localization.Get("NeedInputMore"), m_inputMin);
            CommonNetwork.Instance.BeginWarning(fail_string);
            return;
        }
        if (OnDlgInput != null) { OnDlgInput(InputBox.value); }
        CloseUI();
    }

    public void OnClickClose()
    {
        CloseUI();
    }

    /// <summary>
    /// Both Yes and close end here: the mask is closed and the whole dialog object is destroyed.
    /// </summary>
    private void CloseUI()
    {
		Common.Instance.CloseMask ();
        Object.Destroy(this.gameObject);
    }
}
