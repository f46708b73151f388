using UnityEngine;

/// <summary>
/// Reads the tutorial lines from the TutorialLines resource, by tutorial and language ("KR" or
/// "EN").
/// </summary>
public static class TutorialJsonReader
{
    private const string FILE_NAME = "TutorialLines";

    [System.Serializable]
    private class LanguageLines
    {
        public string[] KR;
        public string[] EN;
    }

    [System.Serializable]
    private class TutorialLines
    {
        public LanguageLines Key;
        public LanguageLines Component;
    }

    public static string[] GetLines(TutorialType type, string language)
    {
        TextAsset data = Resources.Load<TextAsset>(FILE_NAME);
        TutorialLines lines = JsonUtility.FromJson<TutorialLines>(data.text);
        LanguageLines set = type == TutorialType.Key ? lines.Key : lines.Component;
        return language == "EN" ? set.EN : set.KR;
    }
}
