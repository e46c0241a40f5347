using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel
{
    /// <summary>
    /// Textures loaded from the content archives by file name, each loaded once and shared. At most
    /// the given number are kept; past that the one used longest ago is dropped and disposed, and
    /// its users reload it when they see it disposed.
    /// </summary>
    public class TextureCache
    {
        private readonly int _maxCount;
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, Texture2D>>> _entries =
            new Dictionary<string, LinkedListNode<KeyValuePair<string, Texture2D>>>(StringComparer.OrdinalIgnoreCase);
        // Most recently used first.
        private readonly LinkedList<KeyValuePair<string, Texture2D>> _usage = new LinkedList<KeyValuePair<string, Texture2D>>();

        public TextureCache(int maxCount)
        {
            _maxCount = maxCount;
        }

        /// <summary>
        /// Returns null when the texture cannot be loaded; a failed name is not kept, so it is tried
        /// again on the next call.
        /// </summary>
        public Texture2D Load(string fileName)
        {
            if (_entries.TryGetValue(fileName, out var node))
            {
                _usage.Remove(node);
                _usage.AddFirst(node);
                return node.Value.Value;
            }

            Texture2D texture = DataLoader.LoadTexture(fileName);
            if (texture == null)
                return null;

            if (_entries.Count >= _maxCount)
            {
                var oldest = _usage.Last;
                _usage.RemoveLast();
                _entries.Remove(oldest.Value.Key);
                oldest.Value.Value.Dispose();
            }

            _entries[fileName] = _usage.AddFirst(new KeyValuePair<string, Texture2D>(fileName, texture));
            return texture;
        }

        /// <summary>
        /// Disposes every kept texture, so sprites holding one reload it on their next draw.
        /// </summary>
        public void Clear()
        {
            foreach (var item in _usage)
                item.Value.Dispose();
            _usage.Clear();
            _entries.Clear();
        }
    }
}
