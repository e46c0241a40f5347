// Stand-in for the Spine runtime (namespace Spine): the setup-pose data read from a skeleton
// file (bones, slots, skins, events, animations). Animations keep only their name, duration
// and event keys: timelines are not applied to bones in this stand-in.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        public string Name;
        public ExposedList<BoneData> Bones = new ExposedList<BoneData>();
        public ExposedList<SlotData> Slots = new ExposedList<SlotData>();
        public ExposedList<Skin> Skins = new ExposedList<Skin>();
        public Skin DefaultSkin;
        public ExposedList<EventData> Events = new ExposedList<EventData>();
        public ExposedList<Animation> Animations = new ExposedList<Animation>();

        /// <summary>
        /// A null name is compared like any other here and can match an unnamed entry. Spine's
        /// runtime throws ArgumentNullException instead; the same holds for the other Find methods.
        /// </summary>
        public BoneData FindBone(string boneName)
        {
            foreach (BoneData bone in Bones)
            {
                if (bone.Name == boneName)
                    return bone;
            }
            return null;
        }

        public SlotData FindSlot(string slotName)
        {
            foreach (SlotData slot in Slots)
            {
                if (slot.Name == slotName)
                    return slot;
            }
            return null;
        }

        public Skin FindSkin(string skinName)
        {
            foreach (Skin skin in Skins)
            {
                if (skin.Name == skinName)
                    return skin;
            }
            return null;
        }

        public EventData FindEvent(string eventName)
        {
            foreach (EventData eventData in Events)
            {
                if (eventData.Name == eventName)
                    return eventData;
            }
            return null;
        }

        public Animation FindAnimation(string animationName)
        {
            foreach (Animation animation in Animations)
            {
                if (animation.Name == animationName)
                    return animation;
            }
            return null;
        }
    }

    public class BoneData
    {
        public int Index;
        public string Name { get; private set; }
        public BoneData Parent;
        public float X;
        public float Y;
        /// <summary>Degrees, counter-clockwise (Spine's Y axis points up).</summary>
        public float Rotation;
        public float ScaleX = 1;
        public float ScaleY = 1;

        /// <summary>
        /// Neither argument is checked here, while Spine's BoneData throws for a negative index or
        /// a null name.
        /// </summary>
        public BoneData(int index, string name, BoneData parent)
        {
            Index = index;
            Name = name;
            Parent = parent;
        }

        public void SetName(string name)
        {
            Name = name;
        }
    }

    public class SlotData
    {
        public int Index;
        public string Name;
        public BoneData BoneData;
        public float R = 1;
        public float G = 1;
        public float B = 1;
        public float A = 1;
        public string AttachmentName;
    }

    public class Skin
    {
        public string Name;
        private Dictionary<KeyValuePair<int, string>, Attachment> _attachments =
            new Dictionary<KeyValuePair<int, string>, Attachment>();

        public Skin(string name)
        {
            Name = name;
        }

        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            _attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            _attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
            return attachment;
        }
    }

    public class EventData
    {
        public string Name;
        public int Int;
        public float Float;
        public string String;

        public EventData(string name)
        {
            Name = name;
        }
    }

    public class Event
    {
        public EventData Data;
        public float Time;
        public int Int;
        public float Float;
        public string String;

        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }
    }

    public class Animation
    {
        public string Name;
        public float Duration;
        /// <summary>The event keys, in time order.</summary>
        public List<Event> Events = new List<Event>();

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }
    }
}
