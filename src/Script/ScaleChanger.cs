/*
 * Moves the object's scale to a scale_factor multiple of its scale. The change runs over the last
 * stretch of its lifetime, given in milliseconds or as a percent of the lifetime at Init. Update
 * unhooks itself once the lifetime runs out.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class ScaleChanger : BehaviorScript
	{
		private Vector2 _scaleFactor;
		private Vector2 _scaleEnd;
		private Vector2 _deltaScale;
		private float _scaleTime;
		private bool _bInitialized;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			if (_doInEditor)
			{
				MyObject.OnEditorUpdate += new GameObject.OnUpdateHandler(Update);
			}
		}

		public override void Init()
		{
			base.Init();
			_scaleFactor = ParamVector2("scale_factor", 100f, 100f) / 100;
			if (!HasParam("scale_time_percent"))
			{
				_scaleTime = Param("scale_time", 1000f) / 1000;
			}
			else
			{
				// 50 percent of a 2 s lifetime gives a 1 s scale time.
				_scaleTime = Param("scale_time_percent", 50) / 100 * MyObject.LifeTime;
			}
		}

		public void Update(float elapsedTime)
		{
			if (MyObject.LifeTime <= 0)
			{
				MyObject.OnUpdate -= new GameObject.OnUpdateHandler(Update);
				if (_doInEditor)
				{
					MyObject.OnEditorUpdate -= new GameObject.OnUpdateHandler(Update);
				}
				return;
			}

			// Starts once the remaining lifetime is within the scale time. The start scale is
			// captured at that moment, not at Init.
			if (_scaleTime >= MyObject.LifeTime)
			{
				if (!_bInitialized)
				{
					Vector2 startScale = new Vector2(MyObject.WorldScale.X, MyObject.WorldScale.Y);
					_scaleEnd = startScale * _scaleFactor;
					_deltaScale = startScale - _scaleEnd;
					_bInitialized = true;
				} 

				// The percent falls from 1 to 0. A start of 2 and factor 0.5 give an end of 1 and
				// a delta of 1, so halfway the scale is 1.5.
				float percent = MyObject.LifeTime / _scaleTime;
				MyObject.SetScale(_scaleEnd.X + (_deltaScale.X * percent), _scaleEnd.Y + (_deltaScale.Y * percent));
			}
		}
	}
}
