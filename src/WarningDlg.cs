using UnityEngine;

/// <summary>
/// A floating warning line. CommonNetwork.BeginWarning lifts the older lines with FloatUp when a
/// new one comes; each removes itself after DisplayTime seconds.
/// </summary>
public class WarningDlg : MonoBehaviour
{
    public UILabel LableWarningText;
    public float DisplayTime = 2f;
    public float FloatUpDistance = 40f;

    public void Create(string text)
    {
        LableWarningText.text = text;
        Invoke("CloseDlg", DisplayTime);
    }

    public void FloatUp()
    {
        transform.localPosition += new Vector3(0, FloatUpDistance, 0);
    }

    void CloseDlg()
    {
        Destroy(gameObject);
    }
}
