/*
 * One hacking link from a hero to a target object. The constructor places a lock object over the
 * target, and Update keeps the lock on the target, draws a beam from the lock to the hero and
 * advances HackPercent. When HackPercent reaches 1, the state becomes HackDone, the target's
 * DoOnRemcon runs and the lock changes part state. Destroy undoes a finished hack on a target that
 * is still remconable, then removes the beam particles and the lock. The static Init must load the
 * lock data first.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.JnG
{
	public class RemconConnection
	{
		public GameObject TargetObject;
		public GameObject LockObject;
		public Hero MyHero;
		public RemconStateEnum State;
		public float HackSpeed;
		public float HackPercent;
		private static PartData _lockData;
		private static PartState _lockDoneState;
		protected Particle _startParticle;
		protected Particle _endParticle;
		public RemconConnection(Hero hero, GameObject targetObject)
		{
			MyHero = hero;
			TargetObject = targetObject;
			LockObject = TargetObject.MyLevel.LastMainLayer.CreateObjectByPartData(_lockData, TargetObject.GetTargetWorldPosition(), Vector2.One, 0f, TargetObject.ZOrder + 50, false);
			State = RemconStateEnum.Hacking;
			// The emitter is driven by behaviour and reset, so UpdateBeam creates the beam strip
			// itself when needed.
			LockObject.Emitter.IsEmitedByBehavior = true;
			LockObject.Emitter.Reset();
		}
		public static void Init()
		{
			_lockData = GameCore.GetPartData("remcon_lock", true);
			if (_lockData != null)
			{
				_lockData.PartStates.TryGetValue("hack_done", out _lockDoneState);
			}
		}
		private void UpdateBeam()
		{
			// When the strip is missing or has fewer than two particles, one emission is made and
			// its first two particles become the beam's ends. The strip is detached from the
			// lock's transformation.
			if (LockObject.Emitter != null && (LockObject.Emitter.StripLine == null || LockObject.Emitter.StripLine.ParticleList == null || LockObject.Emitter.StripLine.ParticleList.Count < 2))
			{
				LockObject.Emitter.Emit(true);
				LockObject.Emitter.StripLine.ParentTransformation = null;
				_startParticle = LockObject.Emitter.StripLine.ParticleList[0];
				_endParticle = LockObject.Emitter.StripLine.ParticleList[1];
			}
			_startParticle.Position = LockObject.WorldPosition;
			_endParticle.Position = MyHero.MyObject.WorldPosition;
			switch (State)
			{
				case RemconStateEnum.Hacking:
					_startParticle.SpriteColor = new Color(0, 255, 0, 150);
					_startParticle.Scale.X = 0.9f;
					_endParticle.SpriteColor = new Color(100, 255, 100, 255);
					_endParticle.Scale.X = 1f;
					return;
				case RemconStateEnum.HackDone:
					_startParticle.SpriteColor = new Color(255, 255, 0, 100);
					_startParticle.Scale.X = 0.1f;
					_endParticle.SpriteColor = new Color(100, 255, 0, 150);
					_endParticle.Scale.X = 0.2f;
					return;
				default:
					return;
			}
		}
		public void Update(float elapsedTime)
		{
			if (LockObject != null)
			{
				LockObject.Position = TargetObject.GetTargetWorldPosition();
				UpdateBeam();
			}
			if (State != RemconStateEnum.Hacking)
			{
				return;
			}
			// With HackSpeed 0.6 and a factor of 1, the hack finishes in about 1.67 s.
			HackPercent += HackSpeed * elapsedTime * TargetObject.PartData.RemconHackSpeedFactor;
			if (HackPercent >= 1f)
			{
				HackPercent = 1f;
				State = RemconStateEnum.HackDone;
				TargetObject.DoOnRemcon(MyHero);
				LockObject.ChangePartState(_lockDoneState);
			}
		}
		public void Destroy()
		{
			// Only a finished hack is cancelled on the target, and only while the target is still
			// remconable.
			if (State == RemconStateEnum.HackDone && TargetObject.IsRemconable)
			{
				TargetObject.DoOnRemconCancel(MyHero);
			}
			Particle startParticle = _startParticle;
			if (startParticle != null)
			{
				startParticle.Destroy();
			}
			Particle endParticle = _endParticle;
			if (endParticle != null)
			{
				endParticle.Destroy();
			}
			GameObject lockObject = LockObject;
			if (lockObject != null)
			{
				lockObject.Destroy();
			}
		}
	}
}
