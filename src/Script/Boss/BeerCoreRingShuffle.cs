/*
 * Collects up to six child nodes by id at init, then at event registration drops the dead ones and
 * switches the object to the part state keyed to one randomly chosen survivor; if no nodes were
 * found at all it stops the object's sound instead.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script.Boss
{
    public class BeerCoreRingShuffle : BehaviorScript
    {
        private Dictionary<string, GameObject> _stateDisctionary;
        
        public override void Init()
        {
            base.Init();
            // Keys are part state names and values are the nodes that must still be alive for that
            // state to be picked: node1 gives idle1, and node2 to node6 give start2 to start6.
            _stateDisctionary = new Dictionary<string, GameObject>();
            GameObject node = MyObject.GetChildByIdDeep("node1");
            if(node != null)
                _stateDisctionary.Add("idle1", node);

            for(int idx = 2; idx < 7; idx ++)
            {
                node = MyObject.GetChildByIdDeep(string.Format("node{0}", idx));
                if(node != null)
                    _stateDisctionary.Add(string.Format("start{0}", idx), node);
            }
        }

        public override void RegisterEvents()
        {

            if(_stateDisctionary.Count > 0)
            {
                // Filtering rebuilds the dictionary, so dead nodes stay removed for later calls;
                // if every node is dead, no state is changed and the sound is not stopped.
                _stateDisctionary = _stateDisctionary.Where(pair => pair.Value.IsAlive).ToDictionary(pair => pair.Key, pair => pair.Value);
                if(_stateDisctionary.Count > 0)
                    MyObject.ChangePartState(_stateDisctionary.ElementAt(Utils.GetRandom(0, _stateDisctionary.Count - 1)).Key);
            }
            else
            {
                MyObject.StopSound(true);
            }
        }
    }
}
