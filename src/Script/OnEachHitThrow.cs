/*
 * Throws objects when a chosen part is hit, at most once per repeat delay. Init picks the hit
 * part: the main part when hit_part is "main", otherwise the object itself, also used when no main
 * part comes back. RegisterEvents reads that part, so Init must run first. Each update moves the
 * cooldown timer back toward zero.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnEachHitThrow : ThrowObjectBehavior
	{
		private float _repeatDelay;
		private float _timer;
		private GameObject _hitPart;

		public override void RegisterEvents()
		{
			_hitPart.OnHit += OnHit;
			if (_hitPart != MyObject)
			{
				_hitPart.OnReRegisterEvents += OnReregisterEvents;
			}
			MyObject.OnUpdate += OnUpdate;

			_timer = 0;
		}

		private void OnReregisterEvents(GameObject go)
		{
			_hitPart.OnHit += OnHit;
		}

		public override void Init()
		{
			base.Init();

			// repeat_delay is in milliseconds, so the default 100 becomes 0.1 seconds.
			_repeatDelay = Param("repeat_delay", 100) / 1000f;

			if (Utils.Equals(ParamString("hit_part"), "main"))
			{
				_hitPart = MyObject.GetMainPart();
			}

			if (_hitPart == null)
			{
				_hitPart = MyObject;
			}
		}

		private void OnHit(float damage, DamageTypeEnum damageType, GameObject hittingObject)
		{
			if (_timer <= 0)
			{
				StartThrow();
				_timer = _repeatDelay;
			}
		}

		private void OnUpdate(float elapsedTime)
		{
			Utils.ChangeValueToTarget(ref _timer, 0, elapsedTime);
		}
	}
}
