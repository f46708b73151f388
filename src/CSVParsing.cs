/*
 * Builds a MapData for one map from one line of a space-separated text asset in Resources. Parse
 * loads the asset and picks a line by position. It checks the line, reads the scalar fields and
 * four comma lists, and passes the two 9×9 grids to CreateTiles, which rotates them before
 * building TileData. The player start cell goes through RotateValue with the same rotation. Each
 * failed check logs an error and returns the zeroed result of CreateEmptyMapData.
 */
using UnityEngine;

public class CSVParsing
{
    public MapData Parse(string csvFileName, int index)
    {
        TextAsset textAsset = Resources.Load<TextAsset>(csvFileName);
        if (textAsset == null)
        {
            Debug.LogError("CSV 파일을 찾을 수 없습니다: " + csvFileName + ". 'Resources' 폴더에 있는지 확인하세요.");
            return CreateEmptyMapData();
        }

        string[] lines = textAsset.text.Split('\n');
        if (index < 0 || index >= lines.Length)
        {
            Debug.LogError($"CSV 인덱스가 범위를 벗어났습니다. index: {index}");
            return CreateEmptyMapData();
        }

        // Trim also drops a trailing '\r' from Windows line endings, which would otherwise stick
        // to the last field.
        string csvLine = lines[index].Trim();
        if (string.IsNullOrEmpty(csvLine))
        {
            Debug.LogError($"CSV {index}번째 줄이 비어 있습니다.");
            return CreateEmptyMapData();
        }

        // Fields are split on single spaces, so a doubled space yields an empty field and shifts
        // every later index; fields 0, 3, 6, 7, 9, 10, 11 and 12 are read.
        string[] row = csvLine.Split(' ');
        if (row.Length < 13)
        {
            Debug.LogError($"CSV 데이터 형식이 올바르지 않습니다. index: {index}");
            return CreateEmptyMapData();
        }

        // 숫자 파싱
        int parsedIndex;
        if (!int.TryParse(row[0], out parsedIndex) || parsedIndex != index)
        {
            Debug.LogError($"CSV 첫 번째 값과 index가 일치하지 않습니다. row[0]={row[0]}, index={index}");
            return CreateEmptyMapData();
        }

        // From here on values go through int.Parse, which throws on a non-numeric field instead of
        // returning the empty map.
        int rotation = int.Parse(row[6]);
        // Quarter turns that bring rotation back to zero: 0→0, 1→3, 2→2, 3→1.
        int unrotation = (4 - rotation) % 4;
        int carveLimit = int.Parse(row[3]);
        string[] startPoint = row[7].Split(',');
        int[] rotatedStart = RotateValue(startPoint, rotation);
        int playerRow = rotatedStart[0];       // 행 번호
        int playerCol = rotatedStart[1];       // 열 번호

        // 타일과 정답 맵 생성
        int[,] coordinateReal = new int[9, 9];
        int[,] answerReal = new int[9, 9];

        string[] coordinateValues = row[9].Split(',');
        string[] answerValues = row[10].Split(',');

        // k walks each flat list in row-major order, so value k lands at [k / 9, k % 9]; for
        // example k = 10 fills [1, 1], and each list needs 81 entries.
        int k = 0;
        for (int i = 0; i < 9; i++)
        {
            for (int j = 0; j < 9; j++)
            {
                coordinateReal[i, j] = int.Parse(coordinateValues[k]);
                answerReal[i, j] = int.Parse(answerValues[k]);
                k++;
            }
        }
        // Counted on the grid before rotation.
        int totalTilesNum = CalculateNumberOfTile(coordinateReal);

        // 미니맵과 미니맵 정답 파싱
        int[,] miniMap = new int[4, 4];
        int[,] miniAnswer = new int[4, 4];
        string[] miniMapValues = row[11].Split(',');
        string[] miniAnswerValues = row[12].Split(',');

        // The 4×4 minimaps keep their stored orientation; only the 9×9 grids and the start cell
        // are rotated.
        k = 0;
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                miniMap[i, j] = int.Parse(miniMapValues[k]);
                miniAnswer[i, j] = int.Parse(miniAnswerValues[k]);
                k++;
            }
        }

        // MapData 반환
        TileData[,] tiles = CreateTiles(coordinateReal, answerReal, rotation);

        return new MapData(
            tiles,
            miniMap,
            miniAnswer,
            rotation,
            unrotation,
            carveLimit,
            totalTilesNum,
            playerRow,
            playerCol
        );
    }

    //-------------------------------------------------------------------
    // Helper Methods
    //-------------------------------------------------------------------
    private MapData CreateEmptyMapData()
    {
        // Every scalar, including rotation and the player start (0, 0), is zero, and the tile
        // array holds default TileData entries.
        return new MapData(new TileData[9, 9], new int[4, 4], new int[4, 4], 0, 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// Both grids get the same rotation before being paired cell by cell, so tile type and answer
    /// at [row, col] describe the same rotated cell.
    /// </summary>
    private TileData[,] CreateTiles(int[,] coordinateReal, int[,] answerReal, int rotation)
    {
        int[,] rotatedCoordinate = Utility.RotateMap(coordinateReal, rotation);
        int[,] rotatedAnswer = Utility.RotateMap(answerReal, rotation);

        int rows = rotatedCoordinate.GetLength(0);
        int cols = rotatedCoordinate.GetLength(1);

        TileData[,] mapTiles = new TileData[rows, cols];

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                TileType type = (TileType)rotatedCoordinate[row, col];
                // Answer values 1 and 2 both count as correct, and 2 is also a mark the stage gives.
                // Any other value is treated as incorrect.
                bool isCorrect = rotatedAnswer[row, col] == 1 || rotatedAnswer[row, col] == 2;
                mapTiles[row, col] = new TileData(type, isCorrect, rotatedAnswer[row, col] == 2);
            }
        }

        return mapTiles;
    }

    /// <summary>
    /// Rotates one "row,col" cell of a 9×9 grid, with 8 as the last index: (2, 5) becomes (5, 6)
    /// for rotation 1, (6, 3) for 2 and (3, 2) for 3. Other values log a warning and keep the cell.
    /// </summary>
    private int[] RotateValue(string[] value, int rotation)
    {
        int[] position = new int[2] { int.Parse(value[0]), int.Parse(value[1]) };
        int[] rotated = new int[2];

        switch (rotation)
        {
            case 0: return position;
            case 1: rotated[0] = position[1]; rotated[1] = 8 - position[0]; break;
            case 2: rotated[0] = 8 - position[0]; rotated[1] = 8 - position[1]; break;
            case 3: rotated[0] = 8 - position[1]; rotated[1] = position[0]; break;
            default:
                Debug.LogWarning($"잘못된 rotation 값입니다: {rotation}");
                return position;
        }

        return rotated;
    }

    /// <summary>
    /// Code 0 marks an empty cell; any other code counts as one tile.
    /// </summary>
    private int CalculateNumberOfTile(int[,] tile)
    {
        int numTile = 0;
        int rows = tile.GetLength(0);       // 2차원 배열의 행 수
        int cols = tile.GetLength(1);       // 2차원 배열의 열 수

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                if (tile[i, j] != 0)        // 요소가 0이 아니면 갯수 세기
                {
                    numTile++;
                }
            }
        }
        return numTile;
    }
}
