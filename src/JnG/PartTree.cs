/*
 * Models a part tree in which each node holds an identifier and its child nodes.
 */
using System.Collections.Generic;

namespace SyreVel.JnG
{
    public class PartTree
    {
        public string PartId;
        public List<PartTree> SubParts;

        public void AddSubPart(PartTree subPart)
        {
            // SubParts stays null until the first subpart is added.
            if (SubParts == null)
            {
                SubParts = new List<PartTree>();
            }

            SubParts.Add(subPart);
        }
    }
}
