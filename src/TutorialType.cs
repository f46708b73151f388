/// <summary>
/// Chooses which tutorial's line set TutorialJsonReader.GetLines returns.
/// </summary>
public enum TutorialType
{
    Key,
    Component
}
