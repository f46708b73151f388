using UnityEngine;

/// <summary>
/// Language dropdown: 0 is Korean, 1 is English; the choice is saved at once.
/// </summary>
public class ChangeLanguage : MonoBehaviour
{
    public void OnDropdownEvent(int index)
    {
        DataManager.Instance.SetLanguageNum(index);
    }
}
