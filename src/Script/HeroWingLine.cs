/*
 * Draws a wing trail as a strip line of up to eleven particles. The trail bends and fades with the
 * hero's speed along the wing's Y axis. Zero lateral speed clears the strip and hides the object.
 * Otherwise the strip is topped up and each trailing particle chases a wobbling target behind the
 * wing.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class HeroWingLine : BehaviorScript
	{
		private ParticleEmitter _emitter;
		private bool _isBack;

		public override void RegisterEvents()
		{
			if (MyObject.MyHero != null) // fix for no hero
			{
				MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
				// Hooked to both runtime and editor updates, but only when the object has a hero,
				// because Update reads hero data.
				MyObject.OnEditorUpdate += new GameObject.OnUpdateHandler(Update);
			}
		}

		public override void Init()
		{
			_emitter = MyObject.Emitter;
			_emitter.IsEmitedByBehavior = true;
			_isBack = ParamBool("is_back", false); 
		}

		private void CreateParticles()
		{
			int startPartIx;
			if (_emitter.StripLine != null && _emitter.StripLine.HasParticles)
			{
				startPartIx = _emitter.StripLine.ParticleList.Count;
			}
			else
			{
				startPartIx = 0;
			}

			// Fills from the current count up to index 10, stopping early if the emitter returns
			// null. The first particle gets alpha 100 and the rest 150 − 15i, so index 1 is 135
			// and index 10 is 0.
			for (int i = startPartIx; i <= 10; i++)
			{
				Particle part = _emitter.Emit(true);
				if (part == null)
				{
					break;
				}
				if (i == 0)
				{
					part.Alpha = 100;
				}
				else
				{
					part.Alpha = (byte)(150 - i * 15);
				}
				part.SpriteColor = new Color(part.SpriteColor, part.Alpha / 255f);
				part.StartupColor = part.SpriteColor;
			}
			_emitter.StripLine.ParentTransformation = null;
		}

		public void Update(float elapsedTime)
		{
			Particle part;
			// Velocity is divided by the hero's speed ratio, then rotated by the wing's rotation.
			// Only the Y part decides visibility and spread.
			Vector2 heroVelocity = Utils.RotateVector2(MyObject.MyHero.MyObject.Velocity / MyObject.MyHero.SpeedRatio, MyObject.WorldRotation); // hero speed 
			if (heroVelocity.Y == 0)
			{
				if (_emitter.StripLine != null)
				{
					GameCore.Allocator.DeleteOwningParticleList(_emitter.StripLine.ParticleList); // remove all particles
					_emitter.StripLine.ParticleList = GameCore.Allocator.GetParticleList();
				}
				MyObject.IsVisible = false;
				return;
			}
			else
			{
				MyObject.IsVisible = true;
			}

			CreateParticles();

			// The absolute value is clamped to 1, so half of MaxSpeed gives alpha 127.
			float alphaPercent = heroVelocity.Y / MyObject.MyHero.MaxSpeed;
			if (alphaPercent < 0)
			{
				alphaPercent *= -1;
			}
			if (alphaPercent > 1)
			{
				alphaPercent = 1;
			}
			MyObject.Alpha = (byte)(255 * alphaPercent);

			// The back wing shifts the sine phase by 20 so the two wings do not wobble in step.
			int addTime = _isBack ? 20 : 0;

			for (int ix = 0; ix < _emitter.StripLine.ParticleList.Count; ix++)
			{
				part = _emitter.StripLine.ParticleList[ix];
				if (ix == 0)
				{
					part.Position = MyObject.WorldPosition; // first point of wing in global
				}
				else
				{
					Vector2 pos = MyObject.WorldPosition - Utils.RotateVector2(new Vector2(ix * 20 * alphaPercent * MyObject.MyHero.MyObject.Scale.X,
						Utils.Sin(MyObject.Timer * 15 * alphaPercent * ix + addTime) * 1.5f * MyObject.MyHero.MyObject.Scale.X), MyObject.WorldRotation);
					Vector2 partPos = part.WorldPosition;
					float partLine = Utils.GetDistance(pos, partPos);
					// Far particles catch up faster. The speed is MaxSpeed + distance·(200 −
					// 19·ix) − 18·ix, so at ix 10 it is MaxSpeed + 10·distance − 180.
					Utils.ChangeValueToTarget(ref partPos, pos, (MyObject.MyHero.MaxSpeed + partLine * (200 - ix * 19) - ix * 18) * elapsedTime);
					part.Position = partPos;
				}
			}
		}
	}
}
