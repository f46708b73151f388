/*
 * Methods that set DataManager's shared isMulti flag to false for single mode or true for multi
 * mode.
 */
using UnityEngine;

public class SelectMode : MonoBehaviour
{
    public void SingleMode()
    {
        DataManager.Instance.isMulti = false;
    }
    public void MultiMode()
    {
        DataManager.Instance.isMulti = true;
    }
}
