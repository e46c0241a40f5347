/*
 * Defines the pieces of a block-stacking menu game. SetType picks one of 16 types, fills its shape
 * grid, colour number and combo key sequence, then calls GetPivot to locate the pivot. In
 * ShapeArray, a value above 1 marks the pivot cell and is copied to PivotType. The first index of
 * ShapeArray is the row and the second is the column.
 */
using System;

namespace SyreVel.Menu.Atarix
{
    public class TetrixBrick
    {
        public enum TetrixBrickTypeEnum
        {
            raiden, sub_zero, scorpion, sonya, johny_cage, 
            liu_kang, kano, kung_lao, sheeva, baraka, 
            mileena, sindel, drax, cyrax, sektor, goro
        }

        /// <summary>
        /// Indexed [row, column]. Each shape defined in SetType holds exactly one cell above 1.
        /// </summary>
        public int[,] ShapeArray; 
        public int PivotX;
        public int PivotY;
        /// <summary>
        /// PivotX is the pivot's column and PivotY its row. PivotType is that cell's value, from 2
        /// to 6 in the shapes below.
        /// </summary>
        public int PivotType;
        public int Rotation;
        public int SquareColorNumber;

        /// <summary>
        /// Sequences of values 0 to 3, four to eight entries long depending on the type.
        /// </summary>
        public int[] ComboKeyArray;
        public TetrixBrickTypeEnum Type;

        public void SetType(TetrixBrickTypeEnum type)
        {
            this.Type = type;
            switch (this.Type)
            {
                case TetrixBrickTypeEnum.raiden:
                    // A single row of four whose second cell holds 5, giving PivotX 1, PivotY 0
                    // and PivotType 5.
                    this.ShapeArray = new int[,] 
                    { 
                        { 1, 5, 1, 1 }
                    };
                    this.SquareColorNumber = 2;
                    this.ComboKeyArray = new int[] { 3, 1, 3, 1, 3, 1 };
                    break;

                case TetrixBrickTypeEnum.sub_zero:
                    // Three rows of two with the 2 at row 1, column 0, giving PivotX 0 and PivotY
                    // 1.
                    this.ShapeArray = new int[,] 
                    { 
                        { 1, 0 }, 
                        { 2, 0 }, 
                        { 1, 1 }
                    };
                    this.SquareColorNumber = 3;
                    this.ComboKeyArray = new int[] { 2, 3, 1, 2, 2 };
                    break;

                case TetrixBrickTypeEnum.scorpion:
                    this.ShapeArray = new int[,] 
                    { 
                        { 0, 1 }, 
                        { 0, 2 }, 
                        { 1, 1 } 
                    };
                    this.SquareColorNumber = 0;
                    this.ComboKeyArray = new int[] { 2, 2, 3, 1, 0, 0 };
                    break;

                case TetrixBrickTypeEnum.sonya:
                    this.ShapeArray = new int[,] 
                    { 
                        { 1, 2, 1 }, 
                        { 0, 1, 0 } 
                    };
                    this.SquareColorNumber = 1;
                    this.ComboKeyArray = new int[] { 2, 0, 3, 2, 0, 1, 2 };
                    break;

                case TetrixBrickTypeEnum.johny_cage:
                    this.ShapeArray = new int[,] 
                    { 
                        { 0, 1, 1 },
                        { 1, 4, 0 }
                    };
                    this.SquareColorNumber = 4;
                    this.ComboKeyArray = new int[] { 0, 3, 1, 2, 2, 2 };
                    break;

                case TetrixBrickTypeEnum.liu_kang:
                    this.ShapeArray = new int[,] {
                        { 1, 1, 0 }, 
                        { 0, 4, 1 }
                    };
                    this.SquareColorNumber = 5;
                    this.ComboKeyArray = new int[] { 0, 0, 3, 1, 2 };
                    break;

                case TetrixBrickTypeEnum.kano:
                    this.ShapeArray = new int[,] {
                        { 3, 1 }, 
                        { 1, 1 } 
                    };
                    this.SquareColorNumber = 8;
                    this.ComboKeyArray = new int[] { 2, 3, 0, 1, 2 };
                    break;

                case TetrixBrickTypeEnum.kung_lao:
                    this.ShapeArray = new int[,]
                    { 
                        { 3, 1 }, 
                        { 1, 0 }
                    };
                    this.SquareColorNumber = 10;
                    this.ComboKeyArray = new int[] { 0, 2, 0, 2 };
                    break;

                case TetrixBrickTypeEnum.sheeva:
                    this.ShapeArray = new int[,]
                    { 
                        { 1, 0, 0 }, 
                        { 1, 2, 0 },
                        { 1, 1, 1 }
                    };
                    this.SquareColorNumber = 0;
                    this.ComboKeyArray = new int[] { 3, 3, 1, 1, 0, 2, 0 };
                    break;

                case TetrixBrickTypeEnum.baraka:
                    this.ShapeArray = new int[,]
                    { 
                        { 1, 0, 0 }, 
                        { 1, 2, 1 },
                        { 1, 0, 0 }
                    };
                    this.SquareColorNumber = 8;
                    this.ComboKeyArray = new int[] { 0, 2, 3, 0, 2, 1 };
                    break;

                case TetrixBrickTypeEnum.mileena:
                    this.ShapeArray = new int[,] 
                    { 
                        { 0, 0, 1 },
                        { 0, 2, 0 },
                        { 1, 0, 0 }
                    };
                    this.SquareColorNumber = 4;
                    this.ComboKeyArray = new int[] { 0, 3, 0, 1, 0, 2 };
                    break;

                case TetrixBrickTypeEnum.sindel:
                    this.ShapeArray = new int[,] 
                    { 
                        { 2, 1 }
                    };
                    this.SquareColorNumber = 6;
                    this.ComboKeyArray = new int[] { 3, 0, 1, 2, 3, 3, 3 };
                    break;

                case TetrixBrickTypeEnum.drax:
                    this.ShapeArray = new int[,]
                    { 
                        { 1, 6, 1 }, 
                        { 1, 0, 1 }
                    };
                    // The 6 sits at row 0, column 1, the highest pivot type of any shape.
                    this.SquareColorNumber = 12;
                    this.ComboKeyArray = new int[] { 2, 0, 3, 1 };
                    break;

                case TetrixBrickTypeEnum.cyrax:
                    this.ShapeArray = new int[,]
                    { 
                        { 1, 0, 0 }, 
                        { 0, 2, 1 }
                    };
                    this.SquareColorNumber = 0;
                    this.ComboKeyArray = new int[] { 1, 1, 3, 3, 0, 0, 2 };
                    break;

                case TetrixBrickTypeEnum.sektor:
                    this.ShapeArray = new int[,]
                    { 
                        { 0, 0, 1 }, 
                        { 1, 2, 0 }
                    };
                    this.SquareColorNumber = 13;
                    this.ComboKeyArray = new int[] { 0, 2, 3, 1 };
                    break;

                case TetrixBrickTypeEnum.goro:
                    // A plus shape with the 2 at its centre, giving a pivot of column 1, row 1.
                    this.ShapeArray = new int[,]
                    { 
                        { 0, 1, 0 }, 
                        { 1, 2, 1 },
                        { 0, 1, 0 }
                    };
                    this.SquareColorNumber = 0;
                    this.ComboKeyArray = new int[] { 0, 3, 2, 0, 1, 2, 0, 2 };
                    break;
            }
            // The pivot fields are refreshed from the grid just assigned above.
            this.GetPivot(out this.PivotX, out this.PivotY, out this.PivotType);
        }

        public void GetPivot(out int pivotX, out int pivotY, out int pivotType)
        {
            pivotX = 0;
            pivotY = 0;
            pivotType = 0;
            // GetUpperBound(0) is the last row index and GetUpperBound(1) the last column index,
            // so gridX walks rows and gridY walks columns.
            int gridX = this.ShapeArray.GetUpperBound(0);
            int gridY = this.ShapeArray.GetUpperBound(1);
            for (int i = 0; i <= gridX; i++)
            {
                for (int j = 0; j <= gridY; j++)
                {
                    if (this.ShapeArray[i, j] > 1)
                    {
                        pivotX = j;
                        pivotY = i;
                        pivotType = this.ShapeArray[i, j];
                        // The break only leaves the column loop and later rows are still scanned,
                        // so the result is the first cell above 1 in the last row that has one.
                        // With a single such cell per shape, this is simply that cell. If none
                        // exists, all three outputs stay 0.
                        break;
                    }
                }
            }
        }
    }
}
