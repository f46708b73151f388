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
        if (data == null)
        {
            Debug.LogError("튜토리얼 대사 파일을 찾을 수 없습니다: " + FILE_NAME);
            return null;
        }

        TutorialLines lines = JsonUtility.FromJson<TutorialLines>(data.text);
        LanguageLines set = type == TutorialType.Key ? lines.Key : lines.Component;
        if (set == null) return null;
        return language == "EN" ? set.EN : set.KR;
    }
}
