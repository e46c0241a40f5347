/*
 * Resolves the layer_id list to level layers in Init. On each activation outside the editor,
 * EnableLayer turns all of those layers on and DisableLayer turns them off.
 */
using System;
using System.Collections.Generic;

namespace SyreVel.Script
{
    public abstract class LayerListBehavior: BehaviorScript
    {
        protected List< Layer > _layerList ;

        public override void Init()
        {
            base.Init() ;

            string[] layerIdArray = ParamStringArray( "layer_id" ) ;

            _layerList = new List< Layer >() ;

            // A missing parameter leaves the list empty, and ids with no matching layer are
            // dropped, so activation touches only layers that exist.
            if ( layerIdArray != null ) 
            {
            	foreach( string layerId in layerIdArray )
            	{
            		// Matching uses Utils.Equals on the layer Id, and the first layer with that id
            		// is taken.
            		Layer layer = MyLevel.LayerList.Find( l => Utils.Equals( l.Id , layerId ) ) ;
            		if ( layer != null )
            		{
						_layerList.Add( layer ) ;
            		}
            	}
            }
        }
    }

    public class EnableLayer: LayerListBehavior
    {
    	public override void RegisterEvents ()
		{
    		MyObject.OnActivate += OnActivate ;
		}
    	
    	private void OnActivate()
    	{
    		if ( !GameCore.IsEditorEnabled )
    		{
    			foreach( Layer layer in _layerList )
    			{
    				layer.IsEnabled = true ;
    			}
    		}
    	}
    }

    public class DisableLayer: LayerListBehavior
    {
    	public override void RegisterEvents ()
    	{
    		MyObject.OnActivate += OnActivate ;
    	}
    	
    	private void OnActivate()
    	{
    		if ( !GameCore.IsEditorEnabled )
    		{
				foreach( Layer layer in _layerList )
    			{
					layer.IsEnabled = false ;
    			}
    		}
    	}
    }

}
