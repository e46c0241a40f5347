/*
 * Draws a localized text centred on the object. It is shifted up by half a scaled line height and
 * uses the object's scale, colour and blend mode.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Script 
{
	public class WriteText : BehaviorScript
	{
		#region Fields
		protected Color _color;
		protected Vector2 _scale;
		protected string _text;
		#endregion

		#region Init

		public override void RegisterEvents()
		{
			MyObject.OnDraw += OnDraw;
		}

		public override void Init()
		{
			base.Init();
			_text = TextBundle.GetText(ParamString("text", "undefined_text"));
		}

		#endregion

		#region Events

		protected void OnDraw(SpriteBatch spriteBatch)
		{
			var tosh = _text;
			// Any "@" triggers the replacement of "@main_hp" with the main part's HP, floored at 1
			// and formatted as a big number.
			if (_text.Contains("@"))
			{
				var hp = Math.Max(1, MyObject.GetMainPart().CurrentHP);
				tosh = _text.Replace("@main_hp", Utils.FormatBigNumber(hp));
			}
			GameCore.FontNoBorder.Write(spriteBatch, tosh, MyObject.WorldPosition.X, MyObject.WorldPosition.Y - GameCore.FontNoBorder.LineHeight * MyObject.WorldScale.Y / 2, MyObject.WorldScale, MyObject.Color, TextAlign.Center, 0, 1, -1, MyObject.PartData.BlendMode);
		}

		#endregion
	}
}
