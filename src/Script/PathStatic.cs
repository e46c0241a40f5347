/*
 * Keeps a pathed object tied to the camera horizontally. Once its trigger is free, each update
 * sets the path's X offset to the camera's movement since a recorded start X.
 */
namespace SyreVel.Script
{
	public class PathStatic : BehaviorScript
	{
		private float _startCameraX;
		private bool _isStartInitialized;
		private bool _isFixedToScrreenEdge;

		public override void RegisterEvents()
		{
			if ( MyObject.MyPath != null )
			{
				MyObject.OnUpdateBegin += OnUpdateBegin;
			}

			MyObject.OnPathChanged += OnPathChanged;
			MyObject.HasScreenRelativePath = true;
		}

		public override void Init()
		{
			base.Init();
			_isFixedToScrreenEdge = ParamBool( "screen_edge" );
		}

		private void OnUpdateBegin( float elapsedTime )
		{
			if ( MyObject.IsTriggerFree )
			{
				if ( !_isStartInitialized )
				{
					if ( _isFixedToScrreenEdge )
					{
						// This reduces to T minus 1920, where T is the trigger X, or world X when
						// trigger X is 0. Example: T = 3000 and camera X = 1000 give a first
						// offset of -80.
						_startCameraX = MyObject.MyCamera.Position.X - (MyObject.MyCamera.Position.X + 1920f - (MyObject.TriggerPoint.X == 0 ? MyObject.WorldPosition.X : MyObject.TriggerPoint.X));
					}
					else
					{
						_startCameraX = MyObject.MyCamera.Position.X;
					}

					_isStartInitialized = true;
				}

				MyObject.PathOscilation.X = MyObject.MyCamera.Position.X - _startCameraX;
			}
		}

		private void OnPathChanged()
		{
			// A path change restarts the offset from the current camera X and subscribes to
			// updates once the object has a path.
			_startCameraX = MyObject.MyCamera.Position.X;

			if ( MyObject.MyPath != null )
			{
				MyObject.OnUpdateBegin -= OnUpdateBegin;
				MyObject.OnUpdateBegin += OnUpdateBegin;
			}
		}
	}
}
