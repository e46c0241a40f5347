/*
 * Starts a throw with no source object when this object is destroyed.
 */
namespace SyreVel.Script
{
	public class OnDestroyThrow : ThrowObjectBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnDestroy += OnDestroy ;
		}

		public void OnDestroy()
		{
			StartThrow( null ) ;
		}
	}
}
