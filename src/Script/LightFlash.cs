/*
 * Fades a light in over time_in milliseconds, then optionally fades it out. The fade-out runs
 * either on elapsed time or on remaining lifetime, and can end in destruction or in alpha zero.
 * Every frame the scale is then set from the default scale times the current alpha fraction.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class LightFlash : BehaviorScript
	{
		private float _fadeInTime;
		private float _fadeOutTime;
		/// <summary>
		/// Defaults used when fade-out time comes from percent_out or is zero.
		/// </summary>
		private bool _bFadeOutByLifeTime = true;
		private bool _bDestroyOnFadeOut = true;
		private float _timer;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			if (_doInEditor)
			{
				MyObject.OnEditorUpdate += new GameObject.OnUpdateHandler(Update);
			}
			// Registering restarts the clock. With a fade-in, alpha starts at zero so the first
			// frame does not flash.
			_timer = 0;
			if (_fadeInTime > 0)
			{
				MyObject.Alpha = 0;
			}
		}

		public override void Init()
		{
			_fadeInTime = Param("time_in", 0f) / 1000f;
			_fadeOutTime = Param("time_out", 0f) / 1000f;
			if (_fadeOutTime <= 0f)
			{
				// Used only without time_out: lifetime 2 s and 75 percent give a fade-out over the
				// last 0.5 s, which uses the lifetime-based branch.
				int percentOut = ParamInt("percent_out", 100);
				if (percentOut < 100)
				{
					_fadeOutTime = MyObject.LifeTime - ((float)MyObject.LifeTime * percentOut / 100);
				}
			}
			else
			{
				_bFadeOutByLifeTime = ParamBool("out_life_time", true);
				_bDestroyOnFadeOut = ParamBool("destroy_on_out", true);
			}
		}

		public void Update(float elapsedTime)
		{
			_timer += elapsedTime;
			if (_fadeInTime > 0 && _timer <= _fadeInTime)
			{
				// Linear ramp: with a 0.2 s fade-in, 0.1 s in gives half the state alpha.
				MyObject.Alpha = (byte)(MyObject.CurrentState.Color.A * _timer / _fadeInTime);
			}
			else if (_fadeOutTime > 0)
			{
				if (!_bFadeOutByLifeTime)
				{
					// The clock includes the fade-in time: alpha 255 with a 1 s fade-out gives
					// about 127 at 0.5 s.
					float alpha = MyObject.CurrentState.Color.A * (1f - (_timer / _fadeOutTime));
					if (alpha <= 0)
					{
						if (_bDestroyOnFadeOut)
						{
							MyObject.Destroy();
						}
						else
						{
							MyObject.Alpha = 0;
						}
					}
					else
					{
						MyObject.Alpha = (byte)alpha;
					}
				}
				else if (_fadeOutTime >= MyObject.LifeTime)
				{
					float alpha = MyObject.CurrentState.Color.A * MyObject.LifeTime / _fadeOutTime;
					if (alpha <= 0)
					{
						if (_bDestroyOnFadeOut)
						{
							MyObject.Destroy();
						}
						else
						{
							MyObject.Alpha = 0;
							MyObject.OnUpdate -= new GameObject.OnUpdateHandler(Update);
							if (_doInEditor)
							{
								MyObject.OnEditorUpdate -= new GameObject.OnUpdateHandler(Update);
							}
						}
					}
					else
					{
						MyObject.Alpha = (byte)alpha;
					}
				}
				else
				{
					MyObject.Alpha = MyObject.CurrentState.Color.A;
				}
			}
			// Alpha 127 gives about half the default scale, so the light shrinks as it fades.
			MyObject.SetScale(MyObject.PartData.DefaultPartState.Scale * (MyObject.Alpha / 255f));
		}
	}
}
