/*
 * Moves the object's scale toward target_scale at a fixed rate and then starts the exit state. On
 * the finishing frame it unhooks its update handlers and applies the final scale first.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class ScaleFade : ExitStateBehavior
	{
		private Vector2 _targetScale;
		private float _fadeSpeed;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			if (this.DoInEditor)
			{
				MyObject.OnEditorUpdate += new GameObject.OnUpdateHandler(Update);
			}
		}

		public override void Init()
		{
			base.Init();
			// Defaults move the scale by 1.0 per second toward (2, 0).
			_fadeSpeed = Param("fade_speed", 100f) / 100f;
			_targetScale = ParamVector2("target_scale", 200f, 0f) / 100f;
		}

		public void Update(float elapsedTime)
		{
			Vector2 scale = MyObject.Scale;
			if (Utils.ChangeValueToTarget(ref scale, _targetScale, _fadeSpeed * elapsedTime))
			{
				MyObject.OnUpdate -= new GameObject.OnUpdateHandler(Update);
				if (this.DoInEditor)
				{
					MyObject.OnEditorUpdate -= new GameObject.OnUpdateHandler(Update);
				}
				MyObject.SetScale(scale);
				StartExit();
			}
			else
			{
				MyObject.SetScale(scale);
			}
		}
	}
}
