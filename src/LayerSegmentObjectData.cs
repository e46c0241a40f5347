/*
 * Describes one object placed in a layer segment: its part data, transform, filters, trigger,
 * physics, polygon, edge, path and timeline settings. LayerSegmentData.Build copies these onto
 * each object it creates.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SyreVel
{
    public class LayerSegmentObjectData : Transformation
    {
        public long Pk;
        public PartData PartData;
        public IntRange DifficultyRange;
        public List<int> GameModeList;
        public int ZOrder;
        public int ForPlayerCount; //0 - any player, 1 - only single player, 2 - only two or more players

        public Vector2 TriggerPoint;
        public TriggerPointModeEnum TriggerMode;

        public bool CreatePhysBody;

        public int[] LinkPkArrray;

        public float[] PolygonVertexArray;
        public bool IsPolygonTopEnabled;
        public bool IsPolygonBottomEnabled;
        public Vector2 PolygonTextureOffset;
        public List<Vector2> EdgeVertexList;

        public BezierPath Path;
        public Script.BehaviorTimeLine TimeLine;

        public PolygonTextureMappingModeEnum PolygonTextureMappingMode;

        /// <summary>
        /// New templates enable both polygon sides and accept difficulties 0 to 999 inclusive.
        /// </summary>
        public LayerSegmentObjectData(PartData partData)
        {
            PartData = partData;
            IsPolygonTopEnabled = IsPolygonBottomEnabled = true;
            DifficultyRange = new IntRange(0, 999);
        }

    }
}
