/*
 * Fades the object from its alpha at registration down to zero, then unhooks its update handlers
 * and starts the exit state. The fraction left is applied through SetFadeAlpha every frame,
 * including the frame that reaches zero.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class FadeOut : ExitStateBehavior
	{
		private float _fadeSpeed;
		private float _alphaPecent;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			if (this.DoInEditor)
			{
				MyObject.OnEditorUpdate += new GameObject.OnUpdateHandler(Update);
			}
			_alphaPecent = MyObject.Alpha / 255f;
		}

		public override void Init()
		{
			base.Init();
			// The fraction falls by fade_speed/1000 per second, so the default of 1000 fades a
			// fully opaque object in about one second and 500 takes two.
			_fadeSpeed = Param("fade_speed", 1000f) / 1000f;
		}

		public void Update(float elapsedTime)
		{
			if (Utils.ChangeValueToTarget(ref _alphaPecent, 0f, _fadeSpeed * elapsedTime))
			{
				// Both the runtime and editor handlers are removed here.
				MyObject.OnUpdate -= new GameObject.OnUpdateHandler(Update);
				MyObject.OnEditorUpdate -= new GameObject.OnUpdateHandler(Update);
				StartExit();
			} 
			MyObject.SetFadeAlpha(_alphaPecent, true);
		}
	} 
}
