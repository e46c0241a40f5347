/*
 * Keeps a time-sorted list of event nodes for one game object and answers queries on it.
 * AddEventNode and RemoveEventNode re-sort after each change, so GetMaxTime and GetNextEvent can
 * rely on time order. A list that becomes empty is replaced by null, and the other methods check
 * for null. Clone rebuilds the nodes and events for another object, and BuildLinkedList later
 * turns the stored keys into linked objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class BehaviorTimeLine
	{
		public List< BehaviorEventNode > EventNodeList ;
		public float CursorTime = -1 ;

		public GameObject MyObject ;
		public Vector2 ScreenPosition ;
		
		/// <summary>
		/// Events are re-added through AddEvent and bound with SetObject. Linked keys are copied
		/// only when linkedPkOffset is zero or more, shifted by that offset: pk 7 with offset 100
		/// becomes 107. With the default of -1 the clone has no linked keys.
		/// </summary>
		public BehaviorTimeLine Clone( GameObject clonedObject , long linkedPkOffset = - 1 )
		{
			BehaviorTimeLine timeLine = new BehaviorTimeLine() ;

			timeLine.MyObject = clonedObject ;
			
			if ( EventNodeList != null )
			{
				foreach( BehaviorEventNode node in EventNodeList )
				{
					BehaviorEventNode cloneNode = timeLine.AddEventNode( node.Time ) ;

					foreach( BehaviorEvent evt in node.EventList )
					{
						BehaviorEvent cloneventNode = cloneNode.AddEvent( evt.ChildId , evt.BehaviorId , evt.Name , evt.ValueInt ) ;
						cloneventNode.ValueString = evt.ValueString ;
					}

					cloneNode.SetObject( clonedObject ) ;

                    cloneNode.IsOnTimeLine = true ;

                    cloneNode.DifficultyRange = new IntRange(node.DifficultyRange.From, node.DifficultyRange.To) ;

                    if ( node.LinkedPkList != null && linkedPkOffset >= 0 )
					{
						cloneNode.LinkedPkList = new List< long >() ;

						foreach( long pk in node.LinkedPkList )
						{
							int npk = (int)pk ;
							cloneNode.LinkedPkList.Add( npk + linkedPkOffset ) ;
						}
					}
				}
			}

			return timeLine ;
		}

        public void BuildLinkedList( Dictionary< long , GameObject > pkDictionary )
        {
            if ( EventNodeList != null )
            {
                foreach( BehaviorEventNode node in EventNodeList )
                {
                    node.BuildLinkedList( pkDictionary ) ;
                }
            }
        }

        public void UnlinkDestroyedObjects()
        {
        	if ( EventNodeList != null )
        	{
        		foreach( BehaviorEventNode node in EventNodeList )
        		{
					if ( node.LinkedObjectList != null )
					{
						node.LinkedObjectList.RemoveAll( o => o.IsDestroyed ) ;
					}
        		}
        	}
        }

        public float GetMaxTime()
        {
			// The list is sorted, so the last node holds the largest time; this needs at least one
			// node.
			return EventNodeList.Last().Time ;
        }

		public BehaviorEventNode AddEventNode( float time )
		{
			if ( EventNodeList == null )
			{
				EventNodeList = new List< BehaviorEventNode >() ;
			}

			BehaviorEventNode node = new BehaviorEventNode( time ) ;
			node.IsOnTimeLine = true ;
			EventNodeList.Add( node ) ;

			// OrderBy is stable, so nodes with equal times keep their insertion order.
			ReorderNodes() ;

			return node ;
		}

		public void RemoveEventNode( BehaviorEventNode node )
		{
			if ( EventNodeList != null && EventNodeList.Contains( node ) )
			{
				EventNodeList.Remove( node ) ;
				if ( EventNodeList.Count <= 0 )
				{
					EventNodeList = null ;
				}
				else
				{
					ReorderNodes() ;
				}
			}
		}

		public BehaviorEvent GetNextEvent( float time , string eventName , GameObject forObject )
		{
			if ( EventNodeList != null )
			{
				// Only nodes strictly after time are searched, earliest first, so the nearest
				// matching event wins.
				List< BehaviorEventNode > nodeList = EventNodeList.FindAll( o => o.Time > time && o.EventList.Count > 0 ) ;
				foreach( BehaviorEventNode node in nodeList )
				{
                    BehaviorEvent evt = node.EventList.Find( o => o.MyObject == forObject && Utils.Equals( o.Name , eventName ) ) ;
					if ( evt != null )
					{
					    return evt;
					}
				}
			}
			return null;
		}

        public void ReorderNodes()
        {
			EventNodeList = EventNodeList?.OrderBy( n => n.Time ).ToList() ;
        }
	}
}
