// Stand-in for the Spine runtime (namespace Spine): a skeleton instance (bones, slots, skin)
// posed from its data. World transforms are worked out from the bones' local values and their
// parents; timelines are not applied to bones in this stand-in, so bones keep the setup pose
// plus whatever the game sets on them.
using System;

namespace Spine
{
    public class Skeleton
    {
        public SkeletonData Data { get; private set; }
        public ExposedList<Bone> Bones = new ExposedList<Bone>();
        public ExposedList<Slot> Slots = new ExposedList<Slot>();
        public Skin Skin { get; private set; }
        public float R = 1;
        public float G = 1;
        public float B = 1;
        public float A = 1;

        public Skeleton(SkeletonData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Data = data;
            foreach (BoneData boneData in data.Bones)
            {
                Bone parent = boneData.Parent == null ? null : Bones.Items[boneData.Parent.Index];
                Bones.Add(new Bone(boneData, this, parent));
            }
            foreach (SlotData slotData in data.Slots)
                Slots.Add(new Slot(slotData, Bones.Items[slotData.BoneData.Index]));
            SetToSetupPose();
            UpdateWorldTransform();
        }

        /// <summary>Parents come before their children in the list, so one pass is enough.</summary>
        public void UpdateWorldTransform()
        {
            for (int i = 0; i < Bones.Count; i++)
                Bones.Items[i].UpdateWorldTransform();
        }

        public void SetToSetupPose()
        {
            for (int i = 0; i < Bones.Count; i++)
                Bones.Items[i].SetToSetupPose();
            for (int i = 0; i < Slots.Count; i++)
                Slots.Items[i].SetToSetupPose();
        }

        public Bone FindBone(string boneName)
        {
            int index = FindBoneIndex(boneName);
            return index < 0 ? null : Bones.Items[index];
        }

        public int FindBoneIndex(string boneName)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                if (Bones.Items[i].Data.Name == boneName)
                    return i;
            }
            return -1;
        }

        public Slot FindSlot(string slotName)
        {
            int index = FindSlotIndex(slotName);
            return index < 0 ? null : Slots.Items[index];
        }

        public int FindSlotIndex(string slotName)
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                if (Slots.Items[i].Data.Name == slotName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Throws ArgumentException for an unknown skin. Slots whose setup attachment the new skin
        /// has take it.
        /// </summary>
        public void SetSkin(string skinName)
        {
            Skin skin = Data.FindSkin(skinName);
            if (skin == null)
                throw new ArgumentException("Skin not found: " + skinName, "skinName");
            Skin = skin;
            for (int i = 0; i < Slots.Count; i++)
            {
                string name = Slots.Items[i].Data.AttachmentName;
                if (name != null)
                {
                    Attachment attachment = skin.GetAttachment(i, name);
                    if (attachment != null)
                        Slots.Items[i].Attachment = attachment;
                }
            }
        }

        /// <summary>Looks in the current skin, then in the default skin.</summary>
        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            Attachment attachment = null;
            if (Skin != null)
                attachment = Skin.GetAttachment(slotIndex, attachmentName);
            if (attachment == null && Data.DefaultSkin != null)
                attachment = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
            return attachment;
        }
    }

    public class Bone
    {
        public BoneData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public Bone Parent { get; private set; }
        /// <summary>Local pose, in Spine's Y-up space; Rotation in degrees.</summary>
        public float X;
        public float Y;
        public float Rotation;
        public float ScaleX;
        public float ScaleY;
        /// <summary>The game's hit flash for the slots on this bone, set by its parts.</summary>
        public float HitFactor;

        /// <summary>
        /// World transform, in screen space with Y pointing down (as the runtime gives with
        /// Bone.yDown set): the 2x2 matrix A B / C D and the origin WorldX, WorldY.
        /// </summary>
        public float A { get; private set; }
        public float B { get; private set; }
        public float C { get; private set; }
        public float D { get; private set; }
        public float WorldX { get; private set; }
        public float WorldY { get; private set; }
        private float _worldSignX;
        private float _worldSignY;

        public float WorldRotationX
        {
            get { return (float)(Math.Atan2(C, A) * 180 / Math.PI); }
        }

        /// <summary>Negative when an odd number of bones up the chain have a negative X scale.</summary>
        public float WorldScaleX
        {
            get { return (float)Math.Sqrt(A * A + C * C) * _worldSignX; }
        }

        public float WorldScaleY
        {
            get { return (float)Math.Sqrt(B * B + D * D) * _worldSignY; }
        }

        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            Data = data;
            Skeleton = skeleton;
            Parent = parent;
            SetToSetupPose();
        }

        public void SetToSetupPose()
        {
            X = Data.X;
            Y = Data.Y;
            Rotation = Data.Rotation;
            ScaleX = Data.ScaleX;
            ScaleY = Data.ScaleY;
        }

        /// <summary>The parent's world transform must be up to date.</summary>
        public void UpdateWorldTransform()
        {
            double radians = Rotation * Math.PI / 180;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            float la = cos * ScaleX;
            float lb = -sin * ScaleY;
            float lc = sin * ScaleX;
            float ld = cos * ScaleY;
            float signX = Math.Sign(ScaleX) < 0 ? -1 : 1;
            float signY = Math.Sign(ScaleY) < 0 ? -1 : 1;
            if (Parent == null)
            {
                // The skeleton's own space is Y-up; flipping Y turns it into screen space.
                A = la;
                B = lb;
                C = -lc;
                D = -ld;
                WorldX = X;
                WorldY = -Y;
                _worldSignX = signX;
                _worldSignY = signY;
                return;
            }
            Bone p = Parent;
            WorldX = p.A * X + p.B * Y + p.WorldX;
            WorldY = p.C * X + p.D * Y + p.WorldY;
            A = p.A * la + p.B * lc;
            B = p.A * lb + p.B * ld;
            C = p.C * la + p.D * lc;
            D = p.C * lb + p.D * ld;
            _worldSignX = p._worldSignX * signX;
            _worldSignY = p._worldSignY * signY;
        }
    }

    public class Slot
    {
        public SlotData Data { get; private set; }
        public Bone Bone { get; private set; }
        public float R;
        public float G;
        public float B;
        public float A;
        public Attachment Attachment;

        public Slot(SlotData data, Bone bone)
        {
            Data = data;
            Bone = bone;
        }

        public void SetToSetupPose()
        {
            R = Data.R;
            G = Data.G;
            B = Data.B;
            A = Data.A;
            Attachment = Data.AttachmentName == null ? null
                : Bone.Skeleton.GetAttachment(Data.Index, Data.AttachmentName);
        }
    }
}
