using UnityEngine;

/// <summary>
/// Shows the speaking character of a dialogue line; number picks the entry, any other hides all.
/// </summary>
public class CharacterManager : MonoBehaviour
{
    public GameObject[] characters;

    public void ShowCharacter(int number)
    {
        for (int i = 0; i < characters.Length; i++)
        {
            characters[i].SetActive(i == number);
        }
    }
}
