/*
 * Attaches a game object to a bone or slot of the root object's Spine skeleton. It takes the
 * renderer from the root object when constructed, then reports the attachment point's world
 * matrix, transformation and angle. It also sets that point's rotation. A connected bone always
 * takes precedence over the slot index. Rotation is mirrored when the object is the root itself
 * and offset by +90 degrees otherwise.
 */
using SyreVel.Spine;
using Spine;
using Microsoft.Xna.Framework;

namespace SyreVel.Spine
{
	public class SpineConnector
	{
		public GameObject MyObject;
		public GameObject RootObject;
		public SpineRenderer SpineRenderer {get; private set;}
		public Bone MyBone {get; private set;}
		int _spineSlotIndex;

		public SpineConnector(GameObject myObject, GameObject rootObject)
		{
			MyObject = myObject;
			RootObject = rootObject;
			SpineRenderer = rootObject.GetCurrentSpineRenderer();
		}

		// Returns slot index
		public int ConnectToSlot(string slotName)
		{
			// The slot index is stored even when the lookup fails; GetSlot turns an out-of-range
			// index into null.
			_spineSlotIndex = SpineRenderer.FindSlotIndex(slotName);
			return _spineSlotIndex;
		}

		public Bone ConnectToBone(string boneName)
		{
			if (SpineRenderer == null)
			{
				// With no renderer, there is nothing to look up, and MyBone keeps its previous
				// value.
				return null;
			}
			MyBone = SpineRenderer.FindBone(boneName);
			return MyBone;
		}

		public void ConnectToBone(Bone bone)
		{
			if (SpineRenderer != null)
			{
				MyBone = bone;
			}
		}

		public Matrix WorldMatrix
		{
			get
			{
				if (MyBone != null)
				{
					return GetBoneWorldMatrix(MyBone);
				}
				else
				{
					// Slot fallback: the slot's own bone is used. If the slot index is out of
					// range, the result falls through to identity.
					Slot s = SpineRenderer.GetSlot(_spineSlotIndex);
					if (s != null)
					{
						return GetBoneWorldMatrix(s.Bone);
					}
				}

				return Matrix.Identity;
			}
		}

		public Transformation WorldTransformation
		{
			get
			{
				if (MyBone != null)
				{
					return GetBoneWorldTransformation(MyBone);
				}
				else
				{
					Slot s = SpineRenderer.GetSlot(_spineSlotIndex);
					if (s != null)
					{
						return GetBoneWorldTransformation(s.Bone);
					}
				}
				// When neither a bone nor a valid slot exists, a transformation is still taken
				// from GameCore.Allocator, so every call hands back one from the allocator.
				return GameCore.Allocator.GetTransformation();
			}
		}

		private Matrix GetBoneWorldMatrix(Bone bone)
		{
			float rot;
			// Example: WorldRotationX 30 gives 120 degrees for an attached object, or -120 when
			// the connector belongs to the root object.
			if (MyObject == RootObject)
			{
				rot = -90 - bone.WorldRotationX;
			}
			else
			{
				rot = bone.WorldRotationX + 90;
			}
			float scaleX = bone.WorldScaleX;
			float scaleY = bone.WorldScaleY;

			// XNA multiplies row vectors, so scale is applied first, then rotation, then
			// translation to the bone's world position.
			return
				Matrix.CreateScale(scaleX, scaleY, 1) *
				Matrix.CreateRotationZ(Utils.DegToRad(rot)) *
				Matrix.CreateTranslation(bone.WorldX, bone.WorldY, 0f);
		}

		private Transformation GetBoneWorldTransformation(Bone bone)
		{
			float rot;
			if (MyObject == RootObject)
			{
				rot = -90 - bone.WorldRotationX;
			}
			else
			{
				rot = bone.WorldRotationX + 90;
			}
			float scaleX = bone.WorldScaleX;
			float scaleY = bone.WorldScaleY;
			Transformation transformation = GameCore.Allocator.GetTransformation();
			transformation.Position = new Vector2(bone.WorldX, bone.WorldY);
			transformation.Scale = new Vector2(scaleX, scaleY);
			transformation.Rotation = Utils.DegToRad(rot);

			return transformation;
		}

		public void SetSlotAngle(float angle, bool bWorld)
		{
			SpineRenderer.SetSlotRotation(_spineSlotIndex, angle, bWorld);
		}

		public void SetAngle(float angle, bool bWorld = false)
		{
			if (MyBone != null)
			{
				SpineRenderer.SetBoneAngle(MyBone, angle, bWorld);
			}
			else
			{
				// Without a bone, the angle goes to the slot's bone through the stored slot index.
				SetSlotAngle(angle, bWorld);
			}
		}

		public float GetAngle()
		{
			if (MyBone != null)
				return SpineRenderer.GetBoneAngle(MyBone);
			// A slot-only connection always reports 0.
			return 0;
		}

		public float GetWorldAngle()
		{
			if (MyBone != null)
			{
				return SpineRenderer.GetBoneWorldAngle(MyBone);
			}
			return 0;
		}

		public bool IsFlippedX
		{
			get
			{
				// A negative world scale means the bone is mirrored on that axis.
				return (MyBone != null && MyBone.WorldScaleX < 0);
			}
		}

		public bool IsFlippedY
		{
			get
			{
				return (MyBone != null && MyBone.WorldScaleY < 0);
			}
		}

		public void UpdateHitFactor()
		{
			if (MyBone != null)
			{
				// A connected bone gets the object's hit timer directly. Otherwise the first bone
				// of the object's own renderer receives it.
				MyBone.HitFactor = MyObject.HitEffectTimer;
				return;
			}
			if (MyObject.SpineRenderer != null)
			{
				Bone b = MyObject.SpineRenderer.GetBone(0);
				if (b != null)
				{
					b.HitFactor = MyObject.HitEffectTimer;
				}
			}
		}
	}
}
