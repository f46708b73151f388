/*
 * Rotates a square integer grid by quarter turns; the size is taken from the first dimension only.
 */
using UnityEngine;

public static class Utility
{
    public static int[,] RotateMap(int[,] source, int rotation)
    {
        int size = source.GetLength(0); 
        int[,] result = new int[size, size];

        for (int r = 0; r < size; r++)
        {
            for (int c = 0; c < size; c++)
            {
                // Example with size 3 and rotation 1: result[0,0] takes source[2,0], so the
                // bottom-left cell moves to the top-left, a clockwise quarter turn. A negative
                // rotation gives a negative remainder that matches no case, which leaves zeros.
                switch (rotation % 4)
                {
                    case 0: 
                        result[r, c] = source[r, c];
                        break;
                    case 1:
                        result[r, c] = source[size - 1 - c, r]; 
                        break;
                    case 2: 
                        result[r, c] = source[size - 1 - r, size - 1 - c];
                        break;
                    case 3: 
                        result[r, c] = source[c, size - 1 - r];
                        break;
                }
            }
        }
        return result;
    }
}
