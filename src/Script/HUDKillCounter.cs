/*
 * Counts kills of objects that share the part data named by object_id on a HUD counter, and exits
 * the state when RaiseValue returns true. Init resolves the part data. RegisterEvents hooks the
 * level kill event and the activation event only if that part data was found. The counter is built
 * on the first activation.
 */
using SyreVel.JnG;

namespace SyreVel.Script
{
	/// <summary>
	/// increases a <see cref="HUDCounter"/> when a certain <see cref="GameObject"/> is killed
	/// </summary>
	public class HUDKillCounter : ExitStateBehavior
	{
		private PartData _wantedPartData ;
		private HUDCounter _hudCounter ;
		
		public override void RegisterEvents()
		{
			if ( _wantedPartData != null )
			{
				MyLevel.OnObjectKill += OnObjectKill ;
				
				MyObject.OnActivate += OnActivate ;
			}
		}
		
		private void OnObjectKill( GameObject go )
		{
			// Matching kills before OnActivate has created the counter are ignored.
			if ( go.PartData == _wantedPartData && _hudCounter != null && _hudCounter.RaiseValue( 1 ) )
			{
				StartExit() ;
			}
		}

		public void OnActivate()
		{
			if ( _hudCounter == null )
			{
				// The counter lives on the first hero's HUD and is keyed by the id parameter.
				_hudCounter = GameJnG.HeroList[0].Hud.GetOrCreateCounter( ParamString( "id" , null ) ) ;

                _hudCounter.Offset = ParamVector2( "offset" , 0 , 0 ) ;
                // The value is given in percent, so the default of 100,100 becomes a scale of 1,1.
                _hudCounter.ValueScale = ParamVector2( "value_scale" , 100 , 100 ) / 100f ;
                _hudCounter.ValueOffset = ParamVector2( "value_offset" , 0 , 0 ) ;
                _hudCounter.ValueColor = ParamColor( "value_color" , Microsoft.Xna.Framework.Color.White ) ;

                _hudCounter.Maximum = ParamInt( "value_max" , 0 ) ;
                

                string hudObject = ParamString( "hud_object" , null ) ;
                if ( hudObject != null )
                {
                    _hudCounter.CreateObject( hudObject ) ;
                }
            }
        }

		public override void Init ()
		{
			base.Init () ;

			_wantedPartData = GameCore.GetPartData( ParamString( "object_id" , null ) , true ) ;
		}
	}
}
