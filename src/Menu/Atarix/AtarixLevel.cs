/*
 * Keeps a grid of brick codes sized by the Tetrix pit constants, and every cell starts at -1 for
 * empty. Rows are filled from strings of hex digits, one character per column. Cells are read back
 * with positions outside the grid also giving -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace SyreVel.Menu.Atarix
{
    public class AtarixLevel
    {
        private int[,] _pit;

        public AtarixLevel()
        {
            _pit = new int[AtarixTetrix.PIT_HEIGHT, AtarixTetrix.PIT_WIDTH];

            for (int row = _pit.GetUpperBound(0); row >= 0; row--)
            {
                for (int column = _pit.GetUpperBound(1); column >= 0; column--)
                {
                    _pit[row, column] = -1;
                }
            }
        }

        private int GetPitHeight()
        {
            return _pit.GetLength(0);
        }

        private int GetPitWidth()
        {
            return _pit.GetLength(1);
        }

        public int GetBrick(int row, int column)
        {
            // Any row or column outside the grid returns -1, the same value as an empty cell, so
            // callers can probe past the edges.
            if (row < 0 || row > _pit.GetUpperBound(0) || column < 0 || column > _pit.GetUpperBound(1))
                return -1;
            return _pit[row, column];
        }

        public bool SetRowByStr(int row, string rowStr)
        {
            if (row >= 0 && row < GetPitHeight())
            {
                for (int a = 0; a < GetPitWidth(); a++)
                {
                    // Columns past the end of a short string become empty, so a shorter string
                    // clears the rest of the row.
                    if (a >= rowStr.Length)
                    {
                        _pit[row, a] = -1;
                    }
                    else
                    {
                        char c = Char.ToUpper(rowStr[a]);
                        if (c < '0' || c > 'F')
                        {
                            _pit[row, a] = -1;
                        }
                        else
                        {
                            // Digits map to 0-9 and letters to 10 and up. For example, 'C' (67)
                            // gives 10 + (67 - 65) = 12.
                            int db = c < 'A' ? (int)c - 48 : (int)10 + ((int)c - 65);
                            _pit[row, a] = db;
                        }
                    }
                }
            }
            else
            {
                GameCore.LogErr("Wrong Tetrix row number {0} <> [0, {1}]", row, GetPitHeight() - 1);
                return false;
            }
            return true;
        }
    }
}
