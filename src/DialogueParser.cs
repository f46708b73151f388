using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads a dialogue script from Resources. After a header line, each line is
/// stage,number,backgroundNumber,musicNumber,cutScenes,name,contexts; cut scenes are split by '/',
/// an empty one is none, and the text may hold commas.
/// </summary>
public class DialogueParser : MonoBehaviour
{
    private const int FIELD_COUNT = 7;

    public Dialogue[] Parse(string fileName)
    {
        List<Dialogue> dialogues = new List<Dialogue>();
        TextAsset data = Resources.Load<TextAsset>(fileName);
        if (data == null)
        {
            Debug.LogError("대사 파일을 찾을 수 없습니다: " + fileName);
            return dialogues.ToArray();
        }

        string[] lines = data.text.Split('\n');
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].Trim('\r');
            if (string.IsNullOrWhiteSpace(line)) continue;

            string[] row = line.Split(new[] { ',' }, FIELD_COUNT);

            string[] cutScenes = row[4].Split('/');
            for (int c = 0; c < cutScenes.Length; c++)
            {
                if (cutScenes[c] == "") cutScenes[c] = null;
            }

            dialogues.Add(new Dialogue
            {
                stage = int.Parse(row[0]),
                number = int.Parse(row[1]),
                backgroundNumber = int.Parse(row[2]),
                musicNumber = int.Parse(row[3]),
                cutScene = cutScenes,
                name = row[5],
                contexts = row[6]
            });
        }
        return dialogues.ToArray();
    }
}
