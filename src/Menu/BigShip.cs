/*
 * Shows the hero's ship as a large picture in the shop, sliding it down from above the screen and
 * back up. Init builds or rebuilds the picture from the hero's part data. Show and Hide set a
 * state and a target Y, and Update moves the picture toward that target each frame before updating
 * it. ShowHidePercentage turns the current position into a 0 to 1 progress value for the current
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Menu
{
	public class BigShip : ShopMenuSection
	{
		public ShopMenuState State;
		public SyreVel.JnG.Hero MyHero;
		public GameObject MyObject;
		public Vector2 TargetPosition;
		public const float HIDDEN_Y = -400;
		public const float VISIBLE_Y = 260;
		/// <summary>
		/// Fraction of the slide done, measured against the 660 gap between HIDDEN_Y and VISIBLE_Y;
		/// e.g. while showing at Y -70 it gives 330 / 660 = 0.5, and while hiding it falls from 1
		/// at Y 260 to 0 at Y -400.
		/// </summary>
		public float ShowHidePercentage
		{
			get
			{
				if (State == ShopMenuState.Hidden) return 0;
				if (State == ShopMenuState.Hiding)
				{
					return Math.Abs((TargetPosition.Y - MyObject.Position.Y) / (HIDDEN_Y - VISIBLE_Y));
				}
				if (State == ShopMenuState.Showing || State == ShopMenuState.ShowingFromLevel)
				{
					return Math.Abs((MyObject.Position.Y - HIDDEN_Y) / (HIDDEN_Y - VISIBLE_Y));
				}
				return 1;
			}
		}
		float _beginDelayTimer;
		ShopMenu _shopMenu;

		public BigShip(ShopMenu shopMenu)
		{
			_shopMenu = shopMenu;
		}

		public void Init(Hero hero)
		{
			MyHero = hero;

			Transformation ownerTransformation = null;
			// A rebuild keeps the old object's world transformation, so the picture stays where it
			// was instead of jumping back above the screen.
			if (MyObject != null)
			{
				ownerTransformation = MyObject.WorldTransformation;
				MyObject.Destroy();
				MyObject = null;
			}

			var partData = GameCore.GetPartData("big_hero");
			if (MyHero.MyShip.PartMap != null)
			{
				partData = MyHero.MyShip.PartMap.CreateModifiedData(partData, $"big_hero", $"big_");
			}
			MyObject = _shopMenu.GUILevel.MainLayer.CreateObjectByPartData(partData, Vector2.Zero, Vector2.One, 0f);
			MyObject.ActiveMode = ActiveModeEnum.AlwaysActive;
			MyObject.Activate();

			// Remove png offset when using part map
			if (MyHero.MyShip.PartMap != null)
			{
				MyHero.MyShip.PartMap.ApplyOffsetXToAllParts(MyObject);
			}

			if (ownerTransformation != null)
			{
				MyObject.SetTransformation(ownerTransformation);
			}
			else
			{
				MyObject.Position = new Vector2(770, HIDDEN_Y);
			}

			// Fine center a bit
			var hull = MyObject.GetChildByIdFlat("Body");
			if (hull != null)
			{
				var hullNose = hull.GetChildByIdFlat("Nose");
				if (hullNose != null)
				{
					// Centers the hull between its pivot and the nose tip; e.g. a hull pivot X of
					// 100 and a nose tip at 240 move the hull left by (100 + 240) / 2 - 100 = 70.
					var noseX = hullNose.Position.X + hullNose.FrameRectangle.Width - hullNose.FramePivot.X;
					hull.Position.X -= (hull.FramePivot.X + noseX) / 2 - hull.FramePivot.X;
				}
			}
		}

		public void Show(float beginDelay)
		{
			State = ShopMenuState.Showing;
			MyObject.Position = new Vector2(770, HIDDEN_Y);
			TargetPosition = new Vector2(MyObject.Position.X, VISIBLE_Y);
			_beginDelayTimer = beginDelay;
		}

		public void Hide()
		{
			State = ShopMenuState.Hiding;
			TargetPosition = new Vector2(770, HIDDEN_Y);
		}

		public virtual void UpdateMove(float elapsedTime)
		{
			if (State == ShopMenuState.Hiding)
			{
				if (Utils.ChangeValueToTarget(ref MyObject.Position, TargetPosition, 3000 * elapsedTime))
				{
					State = ShopMenuState.Hidden;
					return;
				}
			}
			else if (State == ShopMenuState.Showing)
			{
				if (Utils.ChangeValueToTarget(ref _beginDelayTimer, 0, elapsedTime))
				{
					// Speed is ten times the remaining distance, kept between 10 and 2000 per
					// second, so the ship slows near the target: 660 left gives 2000, and 50 left
					// gives 500.
					var speed = Utils.Clamp((TargetPosition.Y - MyObject.Position.Y) * 10, 10, 2000);
					if (Utils.ChangeValueToTarget(ref MyObject.Position, TargetPosition, speed * elapsedTime))
					{
						State = ShopMenuState.Visible;
					}
				}
			}
		}

		public void Update(float elapsedTime)
		{
			// Moving first lets the object update at this frame's position.
			UpdateMove(elapsedTime);

			MyObject.Update(elapsedTime);
		}

		public void Draw()
		{
			GameCore.DrawBegin(GameCore.ViewPortMatrix);
			MyObject.Draw(GameCore.SpriteBatch);
			GameCore.DrawEnd();
		}
	}
}
