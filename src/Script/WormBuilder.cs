/*
 * Spawns worm segments one by one. Each segment comes from an "object_id" part, placed at this
 * object's transform, with a cloned path and timeline. When spawning ends, the builder is
 * destroyed, unless an explosion state is set. In that case it waits until no segment is alive,
 * then applies the state to the segments from last to first at a fixed delay before destroying
 * itself. With a boss meter, its HP is kept as the sum over the segments.
 */
using System.Collections.Generic;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class WormBuilder : BehaviorScript
	{
		private int _partIndex;
		private int _exploIndex;
		private float _timer;
		private float _exploDelay;
		private float[] _delayArray;
		private List<PartData> _partDataList;
		private List<GameObject> _partList;
		private List<GameObject> _bossMeterPartList;
		/// <summary>
		/// The states are 0 for spawning, 1 for waiting until all segments die, 2 for exploding and
		/// 3 for done.
		/// </summary>
		private int _state;
		private string _exploState;
		private string _bossMeterName;

		public override void Init()
		{
			base.Init();
			_partIndex = 0;
			// Delays are in milliseconds, and indices past the end reuse the last one. With [100,
			// 300] and four parts, the waits are 0.1, 0.3, 0.3 and 0.3 s.
			_delayArray = ParamArray( "delay" );
			// The default is 500 ms, which is 0.5 s between explosions.
			_exploDelay = Param( "explo_delay", 500 ) / 1000f;
			_exploState = ParamString( "explo_state" );
			_bossMeterName = ParamString( "boss_meter_name" );
			_partDataList = new List<PartData>();
			foreach ( var str in ParamStringArray( "object_id" ) )
			{
				var partData = GameCore.GetPartData( str );
				// Unknown part ids are skipped, so fewer segments may be spawned than listed.
				if ( partData != null )
				{
					_partDataList.Add( partData );
				}
			}

			_partList = GameCore.Allocator.GetGameObjectList();
			if ( _bossMeterName != null )
			{
				_bossMeterName = TextBundle.GetText( _bossMeterName );
				_bossMeterPartList = GameCore.Allocator.GetGameObjectList();
			}
		}

		public override void RegisterEvents()
		{
			if ( DoInEditor )
			{
				MyObject.OnUpdate += OnUpdate;
			}

			if ( _bossMeterName != null )
			{
				GameJnG.AddBossMeter( MyObject, _bossMeterName );
			}
		}

		private void OnUpdate( float elapsedTime )
		{
			if ( _state == 0 )
			{
				if ( Utils.ChangeValueToTarget( ref _timer, 0, elapsedTime ) )
				{
					if ( _partIndex < _partDataList.Count )
					{
						// Each segment's path clone starts at the segment's own position, so each
						// segment follows the builder's route.
						var go = MyLayer.CreateObjectByPartData( _partDataList[_partIndex], MyObject.WorldPosition, MyObject.Scale, MyObject.Rotation, MyObject.ZOrder );
						if ( go != null )
						{
							var newPath = MyObject.MyPath.Clone( go );
							newPath.ControlPointList[0] = go.WorldPosition;
							newPath.CalculateLength();
							go.ChangePath( newPath );
							if ( MyObject.MyTimeLine != null )
							{
								go.MyTimeLine = MyObject.MyTimeLine.Clone( go );
								go.SetCurrentTimeLine( go.MyTimeLine );
							}

							_partList.Add( go );
							if ( _bossMeterPartList != null )
							{
								var child = go.GetChildByIdDeep( "boss_meter" );
								// The meter tracks a "boss_meter" child when the segment has one,
								// otherwise the segment itself.
								_bossMeterPartList.Add( child != null ? child : go );
							}
						}

						if ( _partIndex < _delayArray.Length )
						{
							_timer = _delayArray[_partIndex];
						}
						else
						{
							// Reusing the last delay assumes the "delay" array has at least one
							// entry.
							_timer = _delayArray[_delayArray.Length - 1];
						}

						_timer /= 1000f;
						_partIndex++;
					}
					else
					{
						// The delay set after the last spawn still runs before this point.
						if ( _exploState != null )
						{
							_state = 1;
						}
						else
						{
							MyObject.Destroy();
						}
					}
				}
			}
			else if ( _state == 1 )
			{
				// This stays true only when no spawned segment is alive.
				bool created = true;
				foreach ( var gameObject in _partList )
				{
					if ( gameObject.IsAlive )
					{
						created = false;
						break;
					}
				}

				if ( created )
				{
					_state = 2;
					_timer = 0;
					// Explosions go from the last spawned segment back to the first.
					_exploIndex = _partList.Count - 1;
				}
			}

			// A plain if, so the first explosion tick runs in the same frame that state 1 ends.
			if ( _state == 2 )
			{
				UpdateExplo( elapsedTime );
			}

			if ( _bossMeterPartList != null )
			{
				// Recomputed each frame: segments at 30/50 and 20/50 give 50/100.
				MyObject.CurrentHP = 0;
				MyObject.MaxHP = 0;
				foreach ( var gameObject in _bossMeterPartList )
				{
					MyObject.CurrentHP += gameObject.CurrentHP;
					MyObject.MaxHP += gameObject.MaxHP;
				}
			}
		}

		private void UpdateExplo( float elapsedTime )
		{
			// The timer was set to 0 on entry, so the first segment explodes right away and later
			// ones wait explo_delay each.
			if ( Utils.ChangeValueToTarget( ref _timer, 0, elapsedTime ) )
			{
				_partList[_exploIndex].ChangePartState( _exploState );
				_exploIndex--;
				_timer = _exploDelay;
				if ( _exploIndex < 0 )
				{
					_state = 3;
					MyObject.Destroy();
				}
			}
		}
	}
}
