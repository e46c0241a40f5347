/*
 * Creates the configured objects on registration when DoInEditor allows it. They go into the level
 * layer whose Id equals layer_id. With no parameter or no match, _targetLayer stays null when
 * passed on.
 */
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnStateCreateInLayer : CreateObjectBehavior
	{
		private Layer _targetLayer;

		public override void Init()
		{
			base.Init();
			string layerId = ParamString("layer_id", null);
			if (layerId != null)
			{
				_targetLayer = MyLevel.LayerList.Find(l => l.Id == layerId);
			}
		}

		public override void RegisterEvents()
		{
			if (DoInEditor)
			{
				CreateObjectList(null, Vector2.Zero, _targetLayer);
			}
		}
	}
}
