/*
 * Starts a throw on registration and links each thrown object to a random nearby target of the
 * chosen classes. The candidate list is built on the first throw and loses the chosen target each
 * time. Once the list is empty, the throw update loop and this handler are unhooked.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateThrowAndLinkToNearby : ThrowObjectBehavior
	{
		protected System.Collections.Generic.List<GameObject> _nearestObjectList;
		protected TargetClass _targetClass;
		protected float _radius;

		// ------------------------------------------------
		// RegisterEvents
		// ------------------------------------------------

		public override void RegisterEvents()
		{
			this.OnThrow += OnThrowLink;
			StartThrow();
		}

		// ------------------------------------------------
		// Init
		// ------------------------------------------------

		public override void Init()
		{
			base.Init();
			// Candidates come from a search of this radius around the object, default 500, limited
			// by target_class or all enemies.
			_radius = Param("radius", 500);

			string[] targetClass = ParamStringArray("target_class");
			if (targetClass != null)
			{
				_targetClass = DataUtils.GetTargetClassByStringArray(targetClass);
			}
			else
			{
				_targetClass = TargetClass.AllEnemy;
			}
		}
		
		// --------------------------------
		// OnThrowLink
		// --------------------------------

		private void OnThrowLink(GameObject throwedObject)
		{
			if (_nearestObjectList == null)
			{
				System.Collections.Generic.List<GameObject> selfObject = GameCore.Allocator.GetGameObjectList();
				selfObject.Add(MyObject);
				// A one-item list holding MyObject is passed to the search as its fourth argument.
				// The search runs once, so targets that appear later are not added.
				_nearestObjectList = MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(MyObject.WorldPosition, _targetClass, _radius, selfObject);
			}

			if (_nearestObjectList.Count > 0)
			{
				// The chosen target is removed from the list, so no two thrown objects link to the
				// same target. For example, with 3 candidates the third throw empties the list.
				int listIndex = Utils.GetRandom(0, _nearestObjectList.Count - 1, false);
				throwedObject.AddLinkedObject(_nearestObjectList[listIndex]);
				_nearestObjectList.RemoveAt(listIndex);
			}

			// Also true when the first search finds nothing, so the loop is unhooked after a
			// single unlinked throw.
			if (_nearestObjectList.Count <= 0)
			{
				MyObject.OnUpdate -= UpdateLoop;
				MyObject.OnEditorUpdate -= UpdateLoop;
				this.OnThrow -= OnThrowLink;
			}
		}
	}
}
