using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    /// <summary>
    /// One node in the timeline, consists of a list of events that are triggert at the same time
    /// </summary>
    public class BehaviorEventNode
    {
        /// <summary>
        /// Trigger time
        /// </summary>
        public float Time ;

        /// <summary>
        /// Set on a node that has been destroyed.
        /// </summary>
        public bool IsDestroyd ;

        public int ErrorCount ;

        /// <summary>
        /// Event list that will be triggert
        /// </summary>
        public List< BehaviorEvent > EventList ;

        public BehaviorTimeLine TimeLine ;

        /// <summary>
        /// <code>true</code> if this node is on the timeline, <code>false</code> otherwise
        /// </summary>
        public bool IsOnTimeLine ;

		/// <summary>
		/// <seealso cref="GameObject"/>s that are linked to this node by something.
		/// e.g. this object is a plant and created other objects as leafs or flowers
        /// </summary>
        public List< GameObject > LinkedObjectList ;

        /// <summary>
        /// While loading the level stores the linked objects by key(pk)
        /// </summary>
        public List< long > LinkedPkList ;


        /// <summary>
        /// Difficulty levels for which the node applies; new nodes default to 0..999.
        /// </summary>
        public IntRange DifficultyRange ;

        public GameObject MyObject { get; private set; }

        public BehaviorEventNode( float time ) 
        {
            Time = time ;
            EventList = new List< BehaviorEvent >() ;
            DifficultyRange = new IntRange( 0 , 999 ) ;
        }

        /// <summary>
        /// Sets the source within the timeline is defined
        /// </summary>
        public void SetObject( GameObject go )
        {
            MyObject = go ;
            EventList.ForEach( e => e.SetObject( go ) );
        }

        /// <summary>
        /// Adds a event to be executed.
        /// </summary>
        public BehaviorEvent AddEvent( string childId , string behaviorId , string name , int value )
        {
            // Replaces any event with the same child, behaviour and name, so a node holds at most
            // one of each.
            EventList.RemoveAll( e => Utils.Equals( e.ChildId  , childId ) && Utils.Equals( e.BehaviorId , behaviorId ) && Utils.Equals( e.Name , name ) ) ;

            BehaviorEvent evt = new BehaviorEvent( childId , behaviorId , name , value ) ;
            evt.EventNode = this ;

			EventList.Add( evt ) ;

			return evt ;
        }

		/// <summary>
		/// Ignores objects already in the list. The list comes from the shared allocator.
		/// </summary>
		public void AddLinkedbject( GameObject go )
		{
			if ( LinkedObjectList == null )
			{
                LinkedObjectList = GameCore.Allocator.GetGameObjectList() ;
			}

			if ( !LinkedObjectList.Contains( go ) )
			{
				LinkedObjectList.Add( go ) ;
			}
		}

		/// <summary>
		/// An empty list goes back to the allocator, and the field gets whatever the allocator
		/// returns.
		/// </summary>
		public void RemoveLinkedbject( GameObject go )
		{
			if ( LinkedObjectList != null )
			{
				LinkedObjectList.Remove( go ) ;
				if ( LinkedObjectList.Count == 0 )
				{
					LinkedObjectList = GameCore.Allocator.DeleteAliasingGameObjectList( LinkedObjectList ) ;
				}
			}
        }

        /// <summary>
        /// Keys with no object in the dictionary are skipped without notice.
        /// </summary>
        public void BuildLinkedList( Dictionary< long , GameObject > pkDictionary )
        {
            if ( LinkedPkList != null )
            {
                foreach( var pk in LinkedPkList )
                {
					GameObject go = null ;
					pkDictionary.TryGetValue ( pk , out go ) ;
                    if ( go != null )
                    {
                        AddLinkedbject( go ) ;
                    }
                }
            }
        }

        /// <summary>
        /// A node that carries its own timeline makes it the object's current timeline before any
        /// event runs. An event runs only when its object can update, its script was found and the
        /// script accepts the object's current state.
        /// </summary>
        public void Execute( BehaviorTimeLine sourceTimeLine )
        {
			if ( TimeLine != null )
			{
				// Throws if SetObject has not been called on this node.
				MyObject.SetCurrentTimeLine( TimeLine ) ;
			}

            foreach( BehaviorEvent evt in EventList )
            {
                if ( evt.MyObject != null && evt.MyObject.IsUpdatable && evt.Behavior != null )
                {
                    if ( evt.Behavior.IsForState( evt.MyObject.CurrentState ) )
                    {
                        evt.Behavior.DoEvent( evt , sourceTimeLine ) ;
                    }
                }
            }
        }
    }
}
