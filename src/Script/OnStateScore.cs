/*
 * On registration adds the score parameter to the object, or -1 when the parameter is missing.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateScore : BehaviorQuakeBase
	{
		private int _score;

		public override void Init()
		{
			_score = ParamInt("score", -1);
		}
		public override void RegisterEvents()
		{
			MyObject.AddScore(_score);
		}
	}
}
