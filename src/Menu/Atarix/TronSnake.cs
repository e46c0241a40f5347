/*
 * Runs a grid snake for the Atarix Tron game. TronRect is one 10×10 cell drawn at GamePosition
 * plus its grid offset, and TronSnake keeps an ordered list of cells with the head at index 0.
 * Build places one segment at the grid centre, and nothing moves until ChangeMoveDirection sets a
 * first direction. Each step, Update moves the head one cell, eats any point there, and either
 * grows by adding a new head or moves the tail cell to the front. Any other cell type reported by
 * AtarixTron sets the Fail state.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;

namespace SyreVel.Menu.Atarix
{
	public class TronRect
	{
        public enum RectTypeEnum
        {
            None,
            Snake,
            Wall,
            Point
        }

		public int X;
		public int Y;
		/// <summary>
		/// Heading 0–3 as in DirectionEnum, or -1 for the start cell. Values 1, 2 and 3 rotate the
		/// sprite by a quarter, half and minus a quarter turn.
		/// </summary>
		public int Direction;
		public int Frame;
		/// <summary>
		/// Pixel offset of the shadow, down and to the right.
		/// </summary>
		public int ShadowSize;
		public const int RECT_W = 10;
		public const int RECT_H = 10;
		public RectTypeEnum Type;
		private AtarixTron _tron;

		public TronRect(AtarixTron tron)
		{
			_tron = tron;
		}


		public void DrawShadow()
		{
			Transformation transformation = new Transformation();
			transformation.Position = new Vector2(X*RECT_W + _tron.GamePosition.X + ShadowSize,
												  Y*RECT_H + _tron.GamePosition.Y + ShadowSize);
			_tron.Atlas.DrawFrame(_tron.SpriteBatch, Frame, new Color(0, 0, 0, 100), transformation);
		}

		public void Draw()
		{
			Transformation transformation = new Transformation();
			transformation.Position = new Vector2(X*RECT_W + _tron.GamePosition.X, Y*RECT_H + _tron.GamePosition.Y);
			switch (Direction)
			{
				case 1: transformation.Rotation = (float)System.Math.PI * 0.5f; break;
				case 2: transformation.Rotation = (float)System.Math.PI; break;
				case 3: transformation.Rotation = (float)System.Math.PI * -0.5f; break;
			}

			_tron.Atlas.DrawFrame(_tron.SpriteBatch, Frame, Color.White, transformation);
		}
	}

	public class TronSnake
	{
		public enum DirectionEnum { Up, Right, Down, Left }

		private AtarixTron _tron;
		private List<TronRect> _rectList;
		private int _currMoveDirection;
		private int _wantedMoveDirection;
		/// <summary>
		/// Segments still to be added. While this is positive, a step adds a new head instead of
		/// moving the tail.
		/// </summary>
		private int _raiseCount;
		private float _moveTimer;

		public TronSnake(AtarixTron tron)
		{
			_tron = tron;
		}

		public void Build()
		{
			_rectList = new List<TronRect>();

			for (int i = 0; i < 1; i++)
			{
				TronRect rect = new TronRect(_tron);
				rect.X = AtarixTron.GAME_W/2;
				rect.Y = AtarixTron.GAME_H/2;
				rect.Direction = -1;
				rect.Type = TronRect.RectTypeEnum.Snake;
				_rectList.Add(rect);
			}

			// For example, a chance of 20 makes the snake grow over its first 50 steps.
			_raiseCount = 30 + GameJnG.AtarixAutoHackChance;
			_currMoveDirection = -1;
			_wantedMoveDirection = -1;
		}

		public bool IsOnPosition(int x, int y)
		{
			foreach (TronRect rect in _rectList)
			{
				if (rect.X == x && rect.Y == y)
				{
					return true;
				}
			}

			return false;
		}

		public void ChangeMoveDirection(int direction)
		{
			// The first direction is always accepted; after that, only a turn perpendicular to the
			// last direction actually moved is accepted. This means no press, even two within one
			// step, can reverse the snake onto itself.
			if (_currMoveDirection < 0 ||
				(_currMoveDirection == 0 || _currMoveDirection == 2) && (direction == 1 || direction == 3) ||
				(_currMoveDirection == 1 || _currMoveDirection == 3) && (direction == 0 || direction == 2))
			{
				if (_wantedMoveDirection != direction)
				{
					_wantedMoveDirection = direction;
					GameCore.PlaySound("tron_turn");
				}
			}
		}

		public void Update(float elapsedTime)
		{
			if (_wantedMoveDirection >= 0 && Utils.ChangeValueToTarget(ref _moveTimer, 0, elapsedTime))
			{
				_currMoveDirection = _wantedMoveDirection;
				// The interval is 0.06 s minus 0.025 s per 100 chance, with a floor of 1/30 s. A
				// chance of 0 gives 0.06 s, and 100 gives 0.035 s.
				_moveTimer = Math.Max(0.06f - 0.025f*((float)GameJnG.AtarixAutoHackChance/100.0f), 0.03333f);

				if (_rectList.Count > 0)
				{
					TronRect last = _rectList.Last();
					TronRect first = _rectList.First();
					int x = first.X;
					int y = first.Y;

					switch (_currMoveDirection)
					{
						case 0: y -= 1; break;
						case 1: x += 1; break;
						case 2: y += 1; break;
						case 3: x -= 1; break;
					}

					TronRect.RectTypeEnum type;
					// A point in the target cell is removed, growth goes up by 10, and the cell is
					// then treated as empty.
					TronRect pointRect = _tron.GetRectAtPos(x, y);
					if (pointRect != null)
					{
						_tron.RemovePoint(pointRect);
						_raiseCount += 10;
						type = TronRect.RectTypeEnum.None;
					}
					else
					{
						type = _tron.CheckPosition(x, y);
					}

					switch (type)
					{
						case TronRect.RectTypeEnum.None:
						{
							TronRect newRect;
							// Growing keeps the tail. Otherwise the tail object is reused as the
							// new head, so the length stays the same.
							if (_raiseCount > 0)
							{
								_raiseCount--;
								newRect = new TronRect(_tron);
								newRect.Type = TronRect.RectTypeEnum.Snake;
							}
							else
							{
								newRect = last;
								_rectList.RemoveAt(_rectList.Count - 1);
							}

							newRect.Direction = _currMoveDirection;
							newRect.X = x;
							newRect.Y = y;
							_rectList.Insert(0, newRect);
						}
						break;
						default:
						{
							_tron.SetState(AtarixTron.TronStateEnum.Fail);
						}
						break;
					}
				}
			}
		}

		public void Draw()
		{
			// All shadows are drawn before any segment, so no shadow covers a neighbouring
			// segment.
			for (int i = 0; i < _rectList.Count; i++)
			{
				TronRect rect = _rectList[i];
				rect.ShadowSize = 4;
				rect.Frame = 1;
				rect.DrawShadow();
			}

			for (int i = 0; i < _rectList.Count; i++)
			{
				TronRect rect = _rectList[i];
				// The head uses frame 1, the next four segments use frames 2 to 5, and every
				// segment from index 5 on uses frame 6.
				rect.Frame = Utils.Clamp(i + 1, 1, 6);
				rect.Draw();
			}
		}
	}
}
