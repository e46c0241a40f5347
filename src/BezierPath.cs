/*
 * Stores a chain of cubic Bezier curves as a flat control point list and maps a path time from 0
 * to 1 onto positions, giving every curve an equal share of that time whatever its length.
 * CalculateLength samples each curve into 200 straight segments and caches their lengths, so
 * GetNextPositionTime can turn a travel distance into a time step for the object following the
 * path. The editing methods AddCurve, SplitAt, RemoveCurve, Move and Rotate change the points and
 * recalculate the cache. AddCurve, SplitAt and RemoveCurve also rescale the times of attached
 * event nodes so they keep their place on the path. After direct point edits, CalculateLength must
 * run before time-based queries.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel
{
    public class BezierPath
    {
        public string Id;
        public GameObject MyObject; // the object to follow this path
        public string FileName;
        /// <summary>
        /// Set by CalculateLength from the point count, or incremented by AddCurve when
        /// recalculation is skipped.
        /// </summary>
        public int CurveCount { get; private set; }
        /// <summary>
        /// Index 3k is the k-th end point, and indices 3k+1 and 3k+2 are the handles between end
        /// points k and k+1, so a path of n curves holds 3n+1 points.
        /// </summary>
        public List<Vector2> ControlPointList;
        /// <summary>
        /// Sorted by Time after CalculateLength; times use the same 0 to 1 path time as
        /// GetPosition.
        /// </summary>
        public List<SyreVel.Script.BehaviorEventNode> EventNodeList;

        public float Length { get; private set; }

        /// <summary>
        /// Sets the resolution of the length cache and the one-segment step used for direction
        /// lookups.
        /// </summary>
        private int _segmentCountPerCurve = 200; 

        /// <summary>
        /// CurveCount times _segmentCountPerCurve; one segment spans 1 / _segmentCount of path
        /// time.
        /// </summary>
        private int _segmentCount;

        /// <summary>
        /// Chord length of each sampled segment, indexed curve * _segmentCountPerCurve + segment.
        /// </summary>
        private float[] _lengthArray;

        public BezierPath(string id, GameObject gameObject)
        {
            Id = id;
            ControlPointList = new List<Vector2>();
            EventNodeList = new List<SyreVel.Script.BehaviorEventNode>();
            MyObject = gameObject;
        }

        /// <summary>
        /// Copies the points and event nodes onto a new path owned by clonedObject. Node timelines
        /// and linked objects are cloned and event values copied. Linked keys are shifted only when
        /// linkedPkOffset is zero or more; otherwise the cloned node's LinkedPkList is not
        /// assigned. The length cache is not copied, so the clone needs CalculateLength before
        /// time-based queries.
        /// </summary>
        public BezierPath Clone(GameObject clonedObject, long linkedPkOffset = -1)
        {
            BezierPath clone = new BezierPath(Id, clonedObject);

            foreach (Vector2 p in ControlPointList)
            {
                clone.ControlPointList.Add(p);
            }

            foreach (SyreVel.Script.BehaviorEventNode node in EventNodeList)
            {
                SyreVel.Script.BehaviorEventNode nodeClone = clone.AddEventNode(node.Time);
                if (node.TimeLine != null)
                {
                    nodeClone.TimeLine = node.TimeLine.Clone(clonedObject, linkedPkOffset);
                }
                foreach (SyreVel.Script.BehaviorEvent evnt in node.EventList)
                {
                    SyreVel.Script.BehaviorEvent e = nodeClone.AddEvent(evnt.ChildId, evnt.BehaviorId, evnt.Name, evnt.ValueInt);
                    e.ValueString = evnt.ValueString;
                }
                if (node.LinkedObjectList != null)
                {
                    nodeClone.LinkedObjectList = GameCore.Allocator.CloneGameObjectList(node.LinkedObjectList);
                }
                nodeClone.SetObject(clonedObject);
                nodeClone.DifficultyRange = new IntRange(node.DifficultyRange.From, node.DifficultyRange.To);

                if (node.LinkedPkList != null && linkedPkOffset >= 0)
                {
                    nodeClone.LinkedPkList = new List<long>();
                    foreach (long pk in node.LinkedPkList)
                    {
                        // Each key is cast to int before the offset is added, e.g. key 12 with
                        // offset 1000 becomes 1012.
                        int localPk = (int)pk;
                        nodeClone.LinkedPkList.Add(localPk + linkedPkOffset);
                    }
                }
            }

            return clone;
        }

        /// <summary>
        /// Appends without sorting; RefreshEventNodes or CalculateLength restores Time order.
        /// </summary>
        public SyreVel.Script.BehaviorEventNode AddEventNode(float time)
        {
            SyreVel.Script.BehaviorEventNode node = new SyreVel.Script.BehaviorEventNode(time);
            EventNodeList.Add(node);
            return node;
        }

        public void RefreshEventNodes()
        {
            // Builds a new list sorted by Time; LINQ orderby is stable, so nodes with equal times
            // keep their relative order.
            EventNodeList = (from o in EventNodeList orderby o.Time select o).ToList<SyreVel.Script.BehaviorEventNode>();
        }

        /// <summary>
        /// Derives CurveCount from the point count, e.g. 7 points give (7 - 1) / 3 = 2 curves and
        /// 400 segments; extra points that do not complete a curve are ignored. Each curve is
        /// evaluated at t = 0, 1/200, ..., 1, and the distances between consecutive points make up
        /// Length, a polyline approximation of the arc length.
        /// </summary>
        public void CalculateLength()
        {
            CurveCount = (ControlPointList.Count - 1) / 3;
            _segmentCount = _segmentCountPerCurve * CurveCount;
            _lengthArray = new float[_segmentCount];
            Length = 0;

            for (int i = 0; i < CurveCount; i ++)
            {
                int ctrl2 = i * 3;
                Vector2 last = GetPosition(0, ControlPointList[ctrl2], ControlPointList[ctrl2 + 1], ControlPointList[ctrl2 + 2], ControlPointList[ctrl2 + 3]);
                for (int j = 0; j < _segmentCountPerCurve; j ++)
                {
                    float normalTime = (float)(j + 1) / _segmentCountPerCurve;
                    Vector2 cur = GetPosition(normalTime, ControlPointList[ctrl2], ControlPointList[ctrl2 + 1], ControlPointList[ctrl2 + 2], ControlPointList[ctrl2 + 3]);
                    float dist = Vector2.Distance(last, cur);
                    Length += dist;

                    _lengthArray[_segmentCountPerCurve * i + j] = dist;

                    last = cur;
                }
            }
            // Sorting here means every edit that recalculates also leaves the event nodes in time
            // order.
            RefreshEventNodes();
        }

        /// <summary>
        /// Equals endPointNumber / CurveCount; with 4 curves, end point 1 is at 0.25 and end point
        /// 4 at 1.
        /// </summary>
        public float GetEndPointTime(int endPointNumber)
        {
            return (float)(endPointNumber * _segmentCountPerCurve) / _segmentCount;
        }

        public void Clear()
        {
            // CurveCount, Length and the cache keep their old values until CalculateLength runs.
            ControlPointList.Clear();
        }

        /// <summary>
        /// Lengths do not change under translation, but the cache is rebuilt anyway.
        /// </summary>
        public void Move (Vector2 offset)
        {
            Matrix matrix = Matrix.CreateTranslation(offset.X, offset.Y, 0);
            for (int i = 0; i < ControlPointList.Count; i ++)
            {
                ControlPointList[i] = Vector2.Transform(ControlPointList[i], matrix);
            }
            CalculateLength();
        }

        public void Rotate(float rotationOffset)
        {
            // The rotation pivots on the first point, so the path start stays fixed; an empty list
            // makes this index throw.
            Vector2 rotationPoint = ControlPointList[0];
            Matrix matrix = Matrix.CreateRotationZ(rotationOffset);
            for (int i = 0; i < ControlPointList.Count; i++)
            {
                ControlPointList[i] = Vector2.Transform(ControlPointList[i] - rotationPoint, matrix);
                ControlPointList[i] += rotationPoint;
            }
            CalculateLength();
        }

        /// <summary>
        /// Starts at the segment containing currTime and adds cached segment lengths until they
        /// reach arcLength. It then steps back by the overshot fraction of the last segment and
        /// re-adds currTime's offset inside its starting segment. Example with 400 segments of
        /// length 2, currTime 0.1 and arcLength 5: indexA is 40 and three segments sum to 6. The
        /// overshoot is (6 - 5) / 2 = 0.5 segment, so the result is 43/400 - 0.5/400 = 0.10625, 2.5
        /// segments ahead. The result is clamped to 0..1.
        /// </summary>
        public float GetNextPositionTime(float currTime, float arcLength)
        {
            if (float.IsNaN(currTime))
            {
                GameCore.LogErr("NaN time on path");
                // A NaN time is logged and answered with 1, the end of the path.
                return 1f;
            }
            if (arcLength == 0)
            {
                return currTime;
            }
            float nextArcLength = arcLength;
            int indexA = Math.Max(0, (int)(currTime * (float)_segmentCount));
            float segmentTime = (float)indexA / _segmentCount;
            float sumLenght = 0;
            int indexB = indexA;

            // The walk stops one segment short of the cache end, or at once if CalculateLength
            // never ran; the clamp below keeps the result within 0..1.
            while (sumLenght < nextArcLength)
            {
                if(_lengthArray == null || indexB >= _lengthArray.Length - 1 || indexB >= int.MaxValue-1)
                {
                    break;
                }
                sumLenght += _lengthArray[indexB];
                indexB ++;
            }
            // Stays 0 when no segment was read, so index -1 is never used.
            float overshootIndex = 0;
            if (indexB > 0)
            {
                overshootIndex = (sumLenght - nextArcLength) / _lengthArray[indexB - 1];
            }
            float overshootTime = overshootIndex * 1f / _segmentCount;
            return Utils.Clamp((float)indexB / _segmentCount + (currTime - segmentTime) - overshootTime, 0, 1);
        }

        public Vector2 GetPosition(float currTime, out float angle)
        {
            Vector2 pos = GetPosition(currTime);
            // The heading points toward the position one sampled segment, 1 / _segmentCount,
            // further along the path.
            angle = Utils.GetRotationTo(pos, GetPosition(currTime + 1f / _segmentCount), 0);
            return pos;
        }

        public float GetRotation(float currTime, Vector2 pos)
        {
            float rotation = Utils.GetRotationTo(pos, GetPosition(currTime + 1f / _segmentCount), 0);
            return rotation;
        }

        public int GetCurveNumber(float time)
        {
            // Segment index divided by segments per curve. With 2 curves, time 0.75 gives segment
            // 300 and curve 1; time 1 gives curve 2, clamped to 1. With no curves the clamp yields
            // -1.
            int curveNumber = (int)(time * _segmentCount) / _segmentCountPerCurve;
            if (curveNumber >= CurveCount)
            {
                curveNumber = CurveCount - 1;
            }
            return curveNumber;
        }

        public Vector2 GetPosition(float currTime)
        {
            // Non-finite times fall back to the path start instead of reaching the curve math.
            if (float.IsNaN(currTime) || float.IsInfinity(currTime))
            {
                currTime = 0f;
            }
            int curveNumber = GetCurveNumber(currTime);
            if (curveNumber < 0)
            {
                // Reached with no curves, or for times far enough below 0 that the curve index
                // turns negative.
                return Vector2.Zero;
            }

            // Converts the path time to the curve's local t. With 2 curves, time 0.75 gives curve
            // 1, start 0.5 and local t (0.75 - 0.5) * 2 = 0.5.
            float partTime = (float)curveNumber / CurveCount;
            float partTime2 = (currTime - partTime) * CurveCount;
            int ctrl2 = curveNumber * 3;
            return GetPosition(partTime2, ControlPointList[ctrl2], ControlPointList[ctrl2 + 1], ControlPointList[ctrl2 + 2], ControlPointList[ctrl2 + 3]);
        }

        /// <summary>
        /// Time is in curve units: the integer part picks the curve and the fraction is local t, so
        /// 1.25 means curve 1 at t = 0.25. Times past the last curve stay on it with t above 1. The
        /// path must hold at least one curve.
        /// </summary>
        public Vector2 GetPositionFast(float currTime)
        {
            if (float.IsNaN(currTime))
            {
                currTime = 0f;
            }
            int curveNumber = (int)currTime;
            if (curveNumber > CurveCount - 1)
            {
                curveNumber = CurveCount - 1;
            }
            float partTime = currTime - curveNumber;
            int ctrl2 = curveNumber * 3;
            return GetPosition(partTime, ControlPointList[ctrl2], ControlPointList[ctrl2 + 1], ControlPointList[ctrl2 + 2], ControlPointList[ctrl2 + 3]);
        }

        /// <summary>
        /// Heading from the position at currTime toward the position one sampled segment later, as
        /// given by Utils.GetRotationTo.
        /// </summary>
        public float GetDirection(float currTime)
        {
            return Utils.GetRotationTo(GetPosition(currTime), GetPosition(currTime + 1f / _segmentCount), 0);
        }

        /// <summary>
        /// Evaluates the cubic Bezier in power form, P(t) = d t^3 + c t^2 + a t + p0, where a =
        /// 3(p1 - p0), c = 3(p2 - p1) - a and d = p3 - p0 - a - c. ax, cx and dx are the X
        /// coefficients; bx, cy and dy are the Y ones. t = 0 gives p0 and t = 1 gives p3.
        /// </summary>
        private Vector2 GetPosition(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            float ax = (3 * (p1.X - p0.X));
            float bx = (3 * (p1.Y - p0.Y));
            float cx = (3 * (p2.X - p1.X)) - ax;
            float cy = (3 * (p2.Y - p1.Y)) - bx;
            float dx = p3.X - p0.X - ax - cx;
            float dy = p3.Y - p0.Y - bx - cy;
            float n3 = t * t * t;
            float n2 = t * t;
            float px = (dx * n3) + (cx * n2) + (ax * t) + p0.X;
            float py = (dy * n3) + (cy * n2) + (bx * t) + p0.Y;

            return new Vector2(px, py);
        }

        /// <summary>
        /// Splits the curve containing time in two by de Casteljau subdivision at its local t, so
        /// the drawn shape stays the same. The path gains one curve, and event node times are then
        /// remapped.
        /// </summary>
        public void SplitAt(float time)
        {
            int curveNumber = GetCurveNumber(time);
            int ctrl2 = curveNumber * 3;

            float partTime = (float)curveNumber / CurveCount;
            float partTime2 = (time - partTime) * CurveCount;
            Vector2 c0 = this.ControlPointList[ctrl2];
            Vector2 c1 = this.ControlPointList[ctrl2 + 1];
            Vector2 c2 = this.ControlPointList[ctrl2 + 2];
            Vector2 c3 = this.ControlPointList[ctrl2 + 3];

            // First interpolation level: points at local t along the three control polygon edges.
            Vector2 t1 = (c1 - c0) * partTime2 + c0;
            Vector2 t2 = (c2 - c1) * partTime2 + c1;
            Vector2 t3 = (c3 - c2) * partTime2 + c2;

            Vector2 q1 = (t2 - t1) * partTime2 + t1;
            Vector2 q2 = (t3 - t2) * partTime2 + t2;

            // r lies on the curve at the split time and becomes the end point shared by the two
            // halves.
            Vector2 r = (q2 - q1) * partTime2 + q1;

            // The resulting order is c0, t1, q1, r, q2, t3, c3: the first half uses c0, t1, q1, r
            // and the second uses r, q2, t3, c3.
            this.ControlPointList[ctrl2 + 1] = t1;
            this.ControlPointList[ctrl2 + 2] = t3;
            this.ControlPointList.Insert(ctrl2 + 2, q1);
            this.ControlPointList.Insert(ctrl2 + 3, r);
            this.ControlPointList.Insert(ctrl2 + 4, q2);

            this.CalculateLength();
            // oldNodeTimes holds the new end point times i / CurveCount. newNodeTimes holds the
            // previous end point times i / (CurveCount - 1), with the split time inserted in
            // order. When time is at most 1, both lists have CurveCount + 1 entries that pair up
            // index by index.
            List<float> newNodeTimes = new List<float>();
            List<float> oldNodeTimes = new List<float>();

            for (int i = 0; i <= CurveCount; i++)
            {
                oldNodeTimes.Add((float)i / CurveCount);
            }
            bool isInserted = false;

            for (int i = 0; i <= CurveCount - 1; i++)
            {
                float normalTime = (float)i / (CurveCount - 1);
                if (isInserted == false && normalTime >= time)
                {
                    newNodeTimes.Add(time);
                    isInserted = true;
                }
                newNodeTimes.Add(normalTime);

            }
            // Each node time is bracketed by neighbouring entries of newNodeTimes and mapped
            // linearly onto the matching pair in oldNodeTimes. Example: splitting 2 curves at 0.25
            // gives newNodeTimes 0, 0.25, 0.5, 1 and oldNodeTimes 0, 1/3, 2/3, 1. A node at 0.4
            // then moves to 1/3 + 0.15 / 0.25 * 1/3 = 0.533.
            foreach (SyreVel.Script.BehaviorEventNode node in EventNodeList)
            {
                int minIndex = 0, maxIndex = 0;
                for (int i = 0; i < newNodeTimes.Count; i ++)
                {
                    if (newNodeTimes[i] >= node.Time)
                    {
                        maxIndex = i;
                        break;
                    }
                    minIndex = i;
                }
                float minTime = newNodeTimes[minIndex];
                float maxTime = newNodeTimes[maxIndex];
                float minTimeO = oldNodeTimes[minIndex];
                float maxTimeO = oldNodeTimes[maxIndex];

                float de = maxTime - minTime;
                if (de != 0)
                {
                    float newTime = ((node.Time - minTime) * (maxTimeO - minTimeO) / de + minTimeO);
                    node.Time = newTime;
                }
                else
                {
                    // A zero-width bracket, e.g. a node at time 0, snaps to the mapped entry.
                    node.Time = minTimeO;
                }
            }
        }

        /// <summary>
        /// Multiples of 3 are end points, 3k+1 is the first handle and 3k+2 the second; indexes
        /// outside the list give Wrong.
        /// </summary>
        public PathPointType GetPointType(int pointNumber)
        {
            if (pointNumber < 0 || pointNumber >= this.ControlPointList.Count)
            {
                return PathPointType.Wrong;
            }

            if (pointNumber % 3 == 0)
            {
                return PathPointType.EndPoint;
            }
            if ((pointNumber - 1) % 3 == 0)
            {
                return PathPointType.ControlPoint1;
            }
            return PathPointType.ControlPoint2;
        }

        public void AddPoint(float x, float y)
        {
            AddPoint(new Vector2(x, y));
        }

        internal void AddPoint(Vector2 point)
        {
            ControlPointList.Add(point);
        }

        internal void InsertPoint(int index, Vector2 point)
        {
            ControlPointList.Insert(index, point);
        }

        /// <summary>
        /// The new first handle mirrors the previous second handle through the last end point,
        /// which keeps the tangent continuous. The new second handle sits at endPoint plus the same
        /// offset. With a single point, the offset is (100, 0) rotated by rotation; an empty path
        /// first gets a start point at the origin.
        /// </summary>
        public void AddCurve(Vector2 endPoint, bool recalculate = true, float rotation = 0)
        {
            if (ControlPointList.Count == 0)
            {
				ControlPointList.Add(Vector2.Zero);
            }
            Vector2 lastEndPoint = ControlPointList[ControlPointList.Count - 1];
            Vector2 offset;
            if (ControlPointList.Count > 1)
            {
                 offset = ControlPointList[ControlPointList.Count - 2] - lastEndPoint;
            }
            else
            {
                offset = Vector2.Transform(new Vector2(100, 0), Matrix.CreateRotationZ(rotation));
            }
            Vector2 ctrl = lastEndPoint - offset;
            AddPoint(ctrl);
            ctrl = endPoint + offset;
            AddPoint(ctrl);
            AddPoint(endPoint);
            if (recalculate)
            {
                CalculateLength();
            }
            else
            {
                // Only the count changes; the length cache stays sized for the old curves until
                // CalculateLength runs.
                CurveCount ++;
            }
            // Node times are scaled so nodes stay on the same earlier curves. Going from 2 to 3
            // curves, a node at 0.5 (the end of the first curve) moves to 0.5 * 2/3 = 0.333. When
            // the first curve is added, the factor is 0 and every node moves to time 0.
            float deltaTimeFactor = (float)(CurveCount - 1) / CurveCount;
            EventNodeList.ForEach((SyreVel.Script.BehaviorEventNode node) =>
            {
                node.Time *= deltaTimeFactor;
            });
        }

        public int GetEventNodeCount(float time)
        {
            int count = 0;
            foreach (SyreVel.Script.BehaviorEventNode node in EventNodeList)
            {
                // Exact float comparison, so only nodes stored with exactly this time are counted.
                if (node.Time == time) count++;
            }
            return count;
        }

        /// <summary>
        /// number is an end point index from 0 to CurveCount. An inner end point goes with its two
        /// neighbouring handles (3n+1, 3n, 3n-1, removed from the top down so indices stay valid),
        /// joining the adjacent curves. End point 0 removes indices 2, 1 and 0. The last end point
        /// removes its own index and the two handles before it. Any other number removes no points.
        /// </summary>
        public void RemoveCurve(int number)
        {
            float timeBreakPoint = GetEndPointTime(number);
            if (number > 0 && number < CurveCount)
            {
                for (int i = 1; i >= -1; i--)
                {
                    int toRemove = number * 3 + i;
                    ControlPointList.RemoveAt(toRemove);
                }
            }
            else if (number == 0)
            {
                for (int i = 2; i >= 0; i--)
                {
                    int toRemove = number * 3 + i;
                    ControlPointList.RemoveAt(toRemove);
                }
            }
            else if (number == CurveCount)
            {
                for (int i = 0; i >= -2; i--)
                {
                    int toRemove = number * 3 + i;
                    ControlPointList.RemoveAt(toRemove);
                }
            }
            
            // E.g. removing either end of a single-curve path leaves 1 point, and the path is
            // emptied.
            if (ControlPointList.Count < 3) ControlPointList.Clear();
            CalculateLength();

            // Nodes before the removed end point are scaled by (CurveCount + 1) / CurveCount;
            // later ones move back by (1 - Time) / CurveCount. Example: removing end point 1 turns
            // 3 curves into 2. A node at 0.2 moves to 0.3, one at 2/3 moves to 2/3 - 1/6 = 0.5
            // (the new end point 1), and one at 1 stays at 1.
            float deltaTimeFactor = (float)(CurveCount + 1) / (CurveCount);
            // Iterating backwards keeps indices valid while nodes outside 0..1 are flagged and
            // removed.
            for (int i = EventNodeList.Count - 1; i >= 0; i--)
            {
                SyreVel.Script.BehaviorEventNode node = EventNodeList[i];
                
                if(node.Time < timeBreakPoint)
                {
                    node.Time *= deltaTimeFactor;
                }
                else
                {
                    node.Time -= (1-node.Time) * (1f / CurveCount);
                }
                if (node.Time > 1 || node.Time < 0)
                {
                    node.IsDestroyd = true;
                    EventNodeList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Writes each point relative to the first, truncated to whole numbers, as a "p = x, y"
        /// line under a path section header. This matches the "p" key that LoadFromIniFile reads.
        /// The list must not be empty.
        /// </summary>
        public string GetClipBoardString()
        {
            string lines = string.Format("[path = new_path] {0}", Environment.NewLine);
            Vector2 firstPoint = ControlPointList[0];
            foreach (Vector2 point in ControlPointList)
            {
                Vector2 localPoint = point - firstPoint;
                lines += string.Format("\tp = {0}, {1}{2}", (int)localPoint.X, (int)localPoint.Y, Environment.NewLine);
            }
            lines += Environment.NewLine;
            return lines;
        }

        /// <summary>
        /// Reads "p" lines with two numbers until the next main section and appends each as a
        /// point. Lines accepted by DataLoader.CheckParams are skipped, and "p" lines without two
        /// numbers are ignored. Points are added to any already present, and CalculateLength runs
        /// once at the end.
        /// </summary>
        internal void LoadFromIniFile(IniFile iniFile, GameContent content)
        {
            while (iniFile.NextLine(true))
            {
                if (DataLoader.CheckParams(iniFile, content)) continue;
                else if (iniFile.ValueType == IniFileValueType.MainSection) 
                {
                    break;
                }
                if (iniFile.KeyEquals("p"))
                {
                    if (iniFile.TryGetFloatArray(2, out float[] p))
                    {
                        AddPoint(p[0], p[1]);
                    }
                }
            }
            FileName = iniFile.FileName;
            CalculateLength();
        }
    }
}
