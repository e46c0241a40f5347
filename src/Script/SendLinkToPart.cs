/*
 * Sends the $link_out event with $link_value to a fixed list of parts that Init resolves once from
 * $part_id. Subclasses call DoAction when the event should go out; registration itself does
 * nothing.
 */
using System.Collections.Generic;
using SyreVel;

namespace SyreVel.Script
{
    public class SendLinkToPart: BehaviorScript
    {
        private string _eventName;
        private int _eventValue;
        private int _partRootMode;
        private List<GameObject> _linkedPartList;



        public override void RegisterEvents()
        {
        }

        public override void Init()
        {            
            base.Init();

            _eventName = ParamString("link_out");
            _eventValue = ParamInt("link_value", 0);
            // Root mode -1 looks ids up with GetChildByIdFlat on this object, and 0 searches deep
            // from this object. Any other value, including the default 1, searches deep from the
            // main part. No special ids such as "main" are recognised here.
            _partRootMode = ParamInt("part_root_mode", 1);

            string[] paramPartIdArray = ParamStringArray("part_id");

            // The list is always created, so DoAction gets an empty list rather than null when
            // $part_id is missing or no part is found.
            _linkedPartList = new List<GameObject>();
   
            if (paramPartIdArray != null)
            {
                foreach (string id in paramPartIdArray)
                {
                    GameObject go;
                    if (_partRootMode == -1)
                    {
                        go = MyObject.GetChildByIdFlat(id);
                    }
                    else if (_partRootMode == 0)
                    {
                        go = MyObject.GetChildByIdDeep(id);
                    }
                    else
                    {
                        go = MyObject.GetMainPart().GetChildByIdDeep(id);
                    }

                    if (go != null)
                    {
                        _linkedPartList.Add(go);
                    }
                    else
                    {
                        // Parts that are not found are logged and skipped. Ids repeated in
                        // $part_id are added each time.
                        LogErr("Part {0} not found", id);
                    }
                }
            }
        }

        public void DoAction()
        {
            // The true flag is passed unchanged to SendLinkToAll, together with the cached list.
            MyObject.SendLinkToAll(MyObject, _linkedPartList, _eventName, _eventValue, true);
        }
    }
}
