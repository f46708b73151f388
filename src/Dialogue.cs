/// <summary>
/// One story line: its stage (100 is the prologue), speaker, text, character, background, music
/// and cut scenes.
/// </summary>
[System.Serializable]
public class Dialogue
{
    public int stage;
    public string name;
    public string contexts;
    public int number;
    public int backgroundNumber;
    public int musicNumber;
    public string[] cutScene;
}
