/*
 * Reorders a list of game objects in place by ZOrder, highest first, using a bucket sort over the
 * span between the smallest and largest ZOrder. Bucket lists come from GameCore.Allocator and are
 * kept between calls, emptied rather than discarded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel
{
    internal class VisibleObjectSorter
    {
        /// <summary>
        /// Indexed by ZOrder minus the current minimum; replaced only when a wider span appears.
        /// </summary>
        private List<GameObject>[] _buckets = null;

        internal VisibleObjectSorter()
        {

        }

        internal void Sort(List<GameObject> list)
        {
            int count = list.Count;
            if (count <= 1)
                return;

            int min = int.MaxValue;
            int max = int.MinValue;

            for (int i = 0; i < count; i++)
            {
                GameObject lsp = list[i];
                min = Math.Min(min, lsp.ZOrder);
                max = Math.Max(max, lsp.ZOrder);
            }

            // For example, ZOrders 3, 5 and 7 give min 3, max 7 and five buckets, indices 0 to 4.
            int bucketsUsed = max - min + 1;

            // A larger span hands the old bucket lists to the allocator before a bigger array
            // replaces it.
            if (_buckets == null || _buckets.Length < bucketsUsed)
            {
                if (_buckets != null)
                {
                    for (int i = 0; i < _buckets.Length; i++)
                    {
                        GameCore.Allocator.DeleteAliasingGameObjectList(_buckets[i]);
                    }
                }
                _buckets = new List<GameObject>[bucketsUsed];
            }

            // Each bucket keeps its objects in input order, so equal ZOrders keep their relative
            // order.
            for (int i = 0; i < count; i++)
            {
                GameObject lsp = list[i];
                int lspLayer = lsp.ZOrder;

                List<GameObject> bucket = _buckets[lspLayer - min];
                if (bucket == null)
                {
                    bucket = GameCore.Allocator.GetGameObjectList();
                    _buckets[lspLayer - min] = bucket;
                }

                bucket.Add(lsp);
            }
            list.Clear();

            // Walking from max down to min puts higher ZOrders first.
            for (int layer = max; layer >= min; layer--)
            {

                List<GameObject> bucket = _buckets[layer - min];
                if (bucket != null)
                {
                    Utils.AddList(list, bucket);
                }
            }

            for (int i = 0; i < _buckets.Length; i++)
            {
                if (_buckets[i] != null)
                {
                    _buckets[i].Clear();
                }
            }
        }
    }
}
