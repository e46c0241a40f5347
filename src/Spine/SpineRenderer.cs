/*
 * Owns a Spine skeleton and its animation state for one game object. Each frame, UpdateBegin
 * advances and applies animations, UpdateEnd computes world transforms, and Draw renders with the
 * object's layer and lighting. Init must run once to forward animation start, end, complete and
 * user events to the game object. While IsAnimLocked is set, animation requests by name and adds
 * are ignored, although same-animation rewinds still happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Spine;
using Event = Spine.Event;
using SpineAnimState = Spine.AnimationState;

namespace SyreVel.Spine
{
	public class SpineRenderer
	{
		public Skeleton Skeleton {get; private set;}

		/// <summary>
		/// Blocks SetAnimation and AddAnimation calls from changing tracks.
		/// </summary>
		public bool IsAnimLocked = false;

		private AnimationState _animationState;
		private GameObject _gameObject;

		internal SpineRenderer(GameObject go, SpineData spineData)
		{
			_gameObject = go;
			// Without skeleton data, the error is logged and Skeleton stays null; the animation
			// state is still created.
			if (spineData.SkeletonData != null)
				Skeleton = new Skeleton(spineData.SkeletonData);
			else
				GameCore.LogErr("No skeleton data for spine '{0}'", spineData.Id);
			_animationState = new AnimationState(spineData.AnimationStateData);
		}

		public void Init()
		{
			_animationState.Start += Start;
			_animationState.End += OnEnd;
			_animationState.Complete += OnComplete;
			_animationState.Event += OnEvent;
		}

		public GameObject MyObject {get {return _gameObject;} }

		public void SetColor(int r, int g, int b, int a)
		{
			// Converts 0–255 channels to Spine's 0–1 range; for example, 128 becomes about 0.502.
			Skeleton.R = r / 255f;
			Skeleton.G = g / 255f;
			Skeleton.B = b / 255f;
			Skeleton.A = a / 255f;
		}

		public int FindBoneIndex(string name)
		{
			return Skeleton.FindBoneIndex(name);
		}

		public Bone FindBone(string name)
		{
			return Skeleton.FindBone(name);
		}

		public Bone GetBone(int boneIndex)
		{
			// Out-of-range indices, including -1 from a failed lookup, return null instead of
			// throwing.
			if (boneIndex < 0 || boneIndex >= Skeleton.Bones.Count)
				return null;
			return Skeleton.Bones.Items[boneIndex];
		}

		public int FindSlotIndex(string name)
		{
			return Skeleton.FindSlotIndex(name);
		}

		public List<Slot> FindSlotsForBone(string boneName)
		{
			List<Slot> result = new List<Slot>();
			Bone bone = FindBone(boneName);
			foreach (Slot s in Skeleton.Slots)
			{
				// Matches by bone reference, so every slot driven by that bone is included.
				if (s.Bone == bone)
					result.Add(s);
			}
			return result;
		}

		public Slot FindSlot(string name)
		{
			return Skeleton.FindSlot(name);
		}

		public Animation FindAnimation(string name)
		{
			return Skeleton.Data.FindAnimation(name);
		}

		public Slot GetSlot(int slotIndex)
		{
			if (slotIndex < 0 || slotIndex >= Skeleton.Slots.Count)
				return null;
			return Skeleton.Slots.Items[slotIndex];
		}

		public void ResetTracks()
		{
			_animationState.ClearTracks();
		}

		public void SetAnimation(int track, string name, bool loop = true)
		{
			// ArgumentException from Spine is logged with the skeleton's name rather than passed
			// to the caller.
			try
			{
				if (!IsAnimLocked)
					_animationState.SetAnimation(track, name, loop);
			}
			catch (ArgumentException e1)
			{
				GameCore.LogErr("Unable to set animation for Spine skeleton '{0}': {1}", _animationState.Data.SkeletonData.Name, e1);
			}
		}

		public void SetAnimation(int track, Animation animation, bool loop = true)
		{
			try
			{
				// The current entry is read before any change, so a request for the animation
				// already playing rewinds it to time 0 instead of starting a fresh entry. That
				// rewind happens even while locked.
				TrackEntry currentTrack = _animationState.GetCurrent(track);
				if (!IsAnimLocked)
				{
					if (currentTrack == null || currentTrack.Animation != animation)
					{
						_animationState.SetAnimation(track, animation, loop);
					}
				}
				if (currentTrack != null && currentTrack.Animation == animation)
				{
					currentTrack.Time = 0;
				}
			}
			catch (ArgumentException e1)
			{
				GameCore.LogErr("Unable to set animation for Spine skeleton '{0}': {1}", _animationState.Data.SkeletonData.Name, e1);
			}
		}

		public void ResetAnimation(int track)
		{
			_animationState.ClearTrack(track);
		}

		public void AddAnimation(int track, string name, bool loop = true, float delay = 0)
		{
			try
			{
				if (!IsAnimLocked)
					_animationState.AddAnimation(track, name, loop, delay);
			}
			catch (ArgumentException e1)
			{
				GameCore.LogErr("Unable to add animation for Spine skeleton '{0}': {1}", _animationState.Data.SkeletonData.Name, e1);
			}
		}

		public void AddAnimation(int track, Animation animation, bool loop = true, float delay = 0)
		{
			try
			{
				if (!IsAnimLocked)
					_animationState.AddAnimation(track, animation, loop, delay);
			}
			catch (ArgumentException e1)
			{
				GameCore.LogErr("Unable to add animation for Spine skeleton '{0}': {1}", _animationState.Data.SkeletonData.Name, e1);
			}
		}

		public void SetSkin(string name)
		{
			try
			{
				Skeleton.SetSkin(name);
			}
			catch (ArgumentException e1)
			{
				GameCore.LogErr("Unable to set skeleton skin for Spine skeleton '{0}': {1}", _animationState.Data.SkeletonData.Name, e1);
			}
		}

		public void SetSlotRotation(int slotIndex, float angle, bool bWorld)
		{
			if (slotIndex >= 0)
			{
				if (bWorld)
				{
					// In world mode, the parent bone's world rotation is removed, so the result is
					// relative to the parent. Example: angle 90 with parent 30 gives Rotation -60
					// after negation.
					if (Skeleton.Slots.Items[slotIndex].Bone.Parent != null)
					{
						angle -= Skeleton.Slots.Items[slotIndex].Bone.Parent.WorldRotationX;
					}
				}
				// The game's rotation sense is opposite to Spine's, hence the sign flip. A
				// negative index is skipped entirely.
				Skeleton.Slots.Items[slotIndex].Bone.Rotation = -angle;
			}
		}

		public void SetBoneAngle(Bone bone, float angle, bool bWorld)
		{
			if (bWorld)
			{
				if (bone.Parent != null)
				{
					// World mode subtracts the game object's rotation, converted from radians, but
					// only for bones that have a parent.
					angle -= Utils.RadToDeg(_gameObject.WorldRotation);
				}
			}
			
			// A mirrored bone (negative world scale X) already reverses direction, so the sign is
			// kept. Otherwise angle 45 becomes Rotation -45.
			if (bone.WorldScaleX < 0)
			{
				bone.Rotation = angle;
			}
			else
			{
				bone.Rotation = -angle;
			}
		}

		public float GetBoneAngle(Bone bone)
		{
			// Inverts SetBoneAngle's sign rule; no world adjustment is undone.
			if (bone.WorldScaleX < 0)
			{
				return bone.Rotation;
			}
			else
			{
				return -bone.Rotation;
			}
		}

		public float GetBoneWorldAngle(Bone bone)
		{
			if (bone.Parent == null)
			{
				// Same convention as SpineConnector's bone matrix, chosen by whether the bone is
				// the root rather than by object identity.
				return -90 - bone.WorldRotationX;
			}
			return bone.WorldRotationX + 90;
		}

		internal void SetTrackTime(int trackIndex, float time)
		{
			TrackEntry trackEntry = _animationState.GetCurrent(trackIndex);
			// An empty track is left untouched.
			if (trackEntry != null)
			{
				trackEntry.Time = time;
			}
		}

		internal void UpdateBegin(float elapsedTime)
		{
			_animationState.Update(elapsedTime);
			// Bone rotations written after this call but before UpdateEnd survive into the world
			// transform, because the animation has already been applied.
			_animationState.Apply(Skeleton);
		}

		public void UpdateEnd()
		{
			Skeleton.UpdateWorldTransform();
		}

		internal void Draw(Matrix matrix, float lightFactor)
		{
			GameCore.SpineSkeletonRenderer.Begin(_gameObject.MyLayer, lightFactor);
			// The lighting effect uses the renderer device's current blend state and the camera
			// matrix for this object's layer.
			GameCore.EffectLightBasic.Begin(GameCore.SpineSkeletonRenderer.Device.BlendState, _gameObject.MyCamera.WorldMatrixCurrentLayer,  _gameObject.MyLayer, lightFactor);
			GameCore.SpineSkeletonRenderer.Draw(Skeleton, matrix, false);
			GameCore.SpineSkeletonRenderer.End();
		}

		internal void Start(SpineAnimState state, int trackIndex)
		{
			if (_gameObject != null)
			{
				_gameObject.DoOnSpineAnimStart(trackIndex);
			}
		}

		internal void OnEnd(SpineAnimState state, int trackIndex)
		{
			if (_gameObject != null)
			{
				_gameObject.DoOnSpineAnimEnd(trackIndex);
			}
		}

		internal void OnComplete(SpineAnimState state, int trackIndex, int loopCount)
		{
			if (_gameObject != null)
			{
				_gameObject.DoOnSpineAnimCompleted(trackIndex, loopCount);
			}
		}

		private void OnEvent(SpineAnimState state, int trackIndex, Event e)
		{
			// Passes the event's name and its int, float and string payloads.
			_gameObject.DoOnSpineAnimEvent(e.Data.Name, e.Int, e.Float, e.String);
		}
	}
}
