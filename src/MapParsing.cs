/*
 * Reads one stage's puzzle from a space-separated text asset in Resources and fills a Link, which
 * Map.InitPilot then copies into its per-pilot state. The stage number selects the line. Fields 2
 * to 12 carry the limits, rotation, start and move points, and the flattened 9x9 and 4x4 grids.
 * The start point is rotated here so that it matches the rotated grids Map builds.
 */
using UnityEngine;

/// <summary>
/// Link 클래스 (CSV 파일에서 읽어온 퍼즐 데이터) - Map 씬에서만 사용
/// </summary>
public class Link
{
    public int answer_limit;
    public int carve_limit;
    public int discover_limit;
    public int rotation;
    public int perfect_clear_limit;
    public int player_row;
    public int player_col;
    public int move_row;
    public int move_col;
    public int numberOfTile;


    /// <summary>
    /// 좌표 및 정답 배열 (9x9)
    /// </summary>
    public int[,] coordinate_real = new int[9, 9];
    public int[,] answer_real = new int[9, 9];

    //mini map, mini answer
    public int[,] mini_map = new int[4, 4];
    public int[,] mini_answer = new int[4, 4];
}

/// <summary>
/// CSV 파일을 읽어 스테이지별 Link 데이터를 생성
/// </summary>
public class MapParsing : MonoBehaviour
{
    /// <summary>
    /// index is both the line to read and the value its first field must hold. On a mismatch the
    /// returned Link keeps zero limits and all-zero grids. fields[1] is not read.
    /// </summary>
    public Link Parse(string _CSVFileName, int index)//Map 씬
    {
        TextAsset csvAsset = Resources.Load<TextAsset>(_CSVFileName);
        if (csvAsset == null)
        {
            Debug.LogError("CSV 파일을 찾을 수 없습니다: " + _CSVFileName + ". 'Resources' 폴더에 있는지 확인하세요.");
            return new Link();
        }

        string[] lines = csvAsset.text.Split('\n');

        Link link = new Link();
        string[] fields = lines[index].Split(' ');
        if (int.Parse(fields[0]) == index)
        {

            link.answer_limit = int.Parse(fields[2]);
            link.carve_limit = int.Parse(fields[3]);
            link.discover_limit = int.Parse(fields[4]);
            link.perfect_clear_limit = int.Parse(fields[5]);
            link.rotation = int.Parse(fields[6]);

            string[] startPoint = fields[7].Split(',');
            // Only the start point is rotated; move_row and move_col are stored as written.
            int[] rotatedStart = rotate_value(startPoint, link.rotation);
            link.player_row = rotatedStart[0];
            link.player_col = rotatedStart[1];

            string[] movePoint = fields[8].Split(',');
            link.move_row = int.Parse(movePoint[0]);
            link.move_col = int.Parse(movePoint[1]);

            // Each grid field holds 81 comma-separated values in row-major order: value k goes to
            // row k / 9, column k % 9.
            string[] coordinateValues = fields[9].Split(',');
            string[] answerValues = fields[10].Split(',');
            int index2 = 0;
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    link.coordinate_real[i, j] = int.Parse(coordinateValues[index2]);
                    link.answer_real[i, j] = int.Parse(answerValues[index2]);
                    index2++;
                }
            }


            // 미니맵 좌표, 미니맵 정답 좌표
            index2 = 0;
            string[] miniMapValues = fields[11].Split(',');
            string[] miniAnswerValues = fields[12].Split(',');
            // Counted on the unrotated grid, since rotation does not change how many cells are
            // non-zero.
            link.numberOfTile = CalculateNumberOfTile(link.coordinate_real);

            // mini map 구현
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    link.mini_map[i, j] = int.Parse(miniMapValues[index2]);
                    link.mini_answer[i, j] = int.Parse(miniAnswerValues[index2]);
                    index2++;
                }
            }
        }

        return link;
    }

    /// <summary>
    /// Turns "row,col" into a quarter-turn-rotated position on a 9x9 grid, the same mapping
    /// Map.RotatePosition gives with size 9. For rotation 1, (2,5) becomes (5,6). Rotation values
    /// other than 0 to 3 return (0,0).
    /// </summary>
    private int[] rotate_value(string[] value, int rotation) // 시작 지점 rotate를 위한 함수
    {
        int[] position = new int[2];
        position[0] = int.Parse(value[0]);
        position[1] = int.Parse(value[1]);

        int[] rotated = new int[2];
        switch (rotation)
        {
            case 0:
                return position;
            case 1:
                rotated[0] = position[1];
                rotated[1] = 8 - position[0];
                break;
            case 2:
                rotated[0] = 8 - position[0];
                rotated[1] = 8 - position[1];
                break;
            case 3:
                rotated[0] = 8 - position[1];
                rotated[1] = position[0];
                break;
        }
        return rotated;
    }

    // CalculateNumberOfTile: coordinate_real 배열에서 0이 아닌 타일의 개수를 계산
    private int CalculateNumberOfTile(int[,] tile)
    {
        int count = 0;
        int rows = tile.GetLength(0);
        int cols = tile.GetLength(1);

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                if (tile[i, j] != 0)
                {
                    count++;
                }
            }
        }

        return count;
    }
}
