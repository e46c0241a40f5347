/*
 * Behavior scripts driven by Spine animation callbacks. Event strings take the form "name/target";
 * SpineAnimUtils splits them and finds the target part relative to the object, its main part or
 * its parent. SpineAnimLooper replays an animation on the part's track a drawn number of times,
 * with random delays, and then starts exit. The OnSpineEnd scripts act when a track completes or
 * an optional safety timer runs out, and the OnSpineEvent scripts act when a matching named event
 * arrives; each delegates its action to DoAction or to a base class method. ColorBySpineSlot
 * copies a Spine slot's color to the object on every update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Spine;
using System;
using System.Collections.Generic;

namespace SyreVel.Script
{
	public static class SpineAnimUtils
	{
		/// <summary>
		/// Returns only the name before the first '/': "fire/gun1" gives "fire".
		/// </summary>
		public static string ParseEventString(string eventString)
		{
			if (eventString == null)
				return null;
			else
				return eventString.Split('/')[0];
		}

		public static void ParseEventString(GameObject myObject, int rootMode, string eventString, out string eventName, out GameObject targetPart)
		{
			string targetObjectId;

			ParseEventString(eventString, out eventName, out targetObjectId);

			// rootMode 1 searches from the main part, and rootMode 2 from the parent if one
			// exists; any other case searches from the object itself.
			if (targetObjectId != null)
				if (rootMode == 1)
					targetPart = myObject.GetMainPart().GetChildByIdDeep(targetObjectId);
				else if (rootMode == 2 && myObject.ParentObject != null)
					targetPart = myObject.ParentObject.GetChildByIdDeep(targetObjectId);
				else
					targetPart = myObject.GetChildByIdDeep(targetObjectId);
			else
				targetPart = null;
		}

		public static void ParseEventString(string eventString, out string eventName, out string targetObjectId)
		{
			if (eventString == null)
			{
				eventName = null;
				targetObjectId = null;
				return;
			}
			string[] param = eventString.Split('/');

			// "fire/gun1" gives the name "fire" and the target "gun1"; "fire" alone gives a null
			// target.
			eventName = param[0];
			if (param.Length > 1)
				targetObjectId = param[1];
			else
				targetObjectId = null;
		}

		public static bool IsMyEvent(string eventString, string eventName)
		{
			// A script with no configured event name reacts to every event.
			return eventName == null || Utils.Equals(eventName, ParseEventString(eventString));
		}
	}

	public class SpineAnimLooper : ExitStateBehavior
	{
		private float _loopTimer;
		private int _loopCount;
		private IntRange _loopCountRange;
		private FloatRange _beginDelayRange;
		private FloatRange _loopDelayRange;
		private bool _newLoop;

		/// <summary>
		/// The loop count and the first delay are drawn here; the first play waits for begin_delay,
		/// and starts at once when that delay is zero.
		/// </summary>
		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			MyObject.OnSpineAnimCompleted += OnSpineAnimCompleted;
			_loopCount = _loopCountRange.GetRandom();
			_loopTimer = _beginDelayRange.GetRandom();
			if (_loopTimer > 0)
				_newLoop = true;
			else
				StartNewLoop();
		}

		public override void Init()
		{
			base.Init();
			_beginDelayRange = ParamRange("begin_delay", 0) / 1000f;
			_loopDelayRange = ParamRange("loop_delay", 0) / 1000f;
			// 999 is the default loop count, and an exact 999..999 range means looping without
			// end.
			_loopCountRange = ParamIntRange("loop_count", 999);
		}

		private void OnUpdate(Single elapsedTime)
		{
			if (_newLoop)
			{
				_loopTimer -= elapsedTime;
				if (_loopTimer <= 0)
					StartNewLoop();
			}
		}

		private void StartNewLoop()
		{
			var anim = ParamRandomString("anim_id", MyObject.CurrentState.SpineAnimId);
			MyObject.GetCurrentSpineRenderer().SetAnimation(MyObject.PartData.SpineTrack, anim, false);
			_newLoop = false;
		}

		private void OnSpineAnimCompleted(Int32 trackIndex, Int32 loopCount)
		{
			if (trackIndex == MyObject.PartData.SpineTrack && !_newLoop)
			{
				// && binds tighter than ||. With a count of 3 the animation plays three times:
				// completions decrement to 2 and 1 and start new loops, and the one that reaches 0
				// exits.
				if (_loopCountRange.From == 999 && _loopCountRange.From == _loopCountRange.To || --_loopCount > 0)
				{
					_loopTimer = _loopDelayRange.GetRandom();
					_newLoop = true;
				}
				else
				{
					// The update handler is removed before exit so no delayed loop can start
					// afterwards.
					MyObject.OnUpdate -= OnUpdate;
					StartExit();
				}
			}
		}
	}

	public class OnSpineEndScript : ExitStateBehavior
	{
		private int _track;
		private float _safeTimer;
		private float _safeTimerValue;

		public override void RegisterEvents()
		{
			// Handlers are attached only outside the editor, unless the script is set to run in
			// the editor.
			if (_doInEditor || !GameCore.IsEditorEnabled)
			{
				MyObject.OnSpineAnimCompleted += OnSpineAnimCompleted;

				// With safe_timer set, an update countdown calls DoAction even if no completion
				// event arrives.
				if (_safeTimerValue > 0)
				{
					_safeTimer = _safeTimerValue;
					MyObject.OnUpdate += OnUpdate;
				}
			}
		}
		public override void Init()
		{
			base.Init();
			// The track defaults to the part's own Spine track; safe_timer is given in
			// milliseconds.
			_track = ParamInt("track", MyObject.PartData.SpineTrack);
			_safeTimerValue = Param("safe_timer", 0f) / 1000f;
		}

		public virtual void DoAction()
		{
		}

		public void OnSpineAnimCompleted(Int32 trackIndex, Int32 loopCount)
		{
			if (trackIndex == _track)
				DoAction();
		}

		/// <summary>
		/// Once the timer reaches zero, DoAction runs once and the update is unsubscribed.
		/// </summary>
		public void OnUpdate(Single elapsedTime)
		{
			_safeTimer -= elapsedTime;
			if (_safeTimer <= 0)
			{
				MyObject.OnUpdate -= OnUpdate;
				DoAction();
			}
		}
	}

	public class OnSpineEndExit : OnSpineEndScript
	{
		public override void DoAction()
		{
			StartExit();
		}
	}

	public class OnSpineEndDestroy : OnSpineEndScript
	{
		public override void DoAction()
		{
			MyObject.Destroy();
		}
	}

	public class OnSpineEndSendLinkToPart : OnSpineEndScript
	{
		private string _eventName;
		private int _eventValue;
		private List<GameObject> _linkedPartList;

		public override void Init()
		{
			base.Init();
			_eventName = ParamString("link_out", null);
			_eventValue = ParamInt("link_value", 0);
			string[] paramList = ParamStringArray("part_id");
			_linkedPartList = new List<GameObject>();
			// Part ids that cannot be found under the main part are skipped.
			if (paramList != null)
				foreach (string pId in paramList)
				{
					GameObject part = MyObject.GetMainPart().GetChildByIdDeep(pId);
					if (part != null)
						_linkedPartList.Add(part);
				}
		}

		public override void DoAction()
		{
			base.DoAction();
			MyObject.SendLinkToAll(MyObject, _linkedPartList, _eventName, _eventValue);
		}
	}

	public abstract class OnSpineEventBase : BehaviorScript
	{
		private string _eventName;
		private bool _bIgnoreKilled;

		public override void RegisterEvents()
		{
			if (_doInEditor || !GameCore.IsEditorEnabled)
				MyObject.OnSpineAnimEvent += OnSpineAnimEvent;
		}

		public override void Init()
		{
			base.Init();
			_eventName = ParamString("event", null);
			_bIgnoreKilled = ParamBool("ignore_killed", false);
		}

		public void OnSpineAnimEvent(String eventString, Int32 intParam, Single floatParam, String stringParam)
		{
			// Events on a killed object are dropped unless ignore_killed is set.
			if (MyObject.IsKilled && !_bIgnoreKilled)
				return;

			if (SpineAnimUtils.IsMyEvent(eventString, _eventName))
				DoAction();
		}

		protected abstract void DoAction();
	}

	public class OnSpineEventSendLinkToPart : OnSpineEventBase
	{
		private string _linkOut;
		private int _linkValue;
		private List<GameObject> _linkedPartList;

		public override void Init()
		{
			base.Init();
			_linkOut = ParamString("link_out", null);
			_linkValue = ParamInt("link_value", 0);
			string[] paramList = ParamStringArray("part_id");
			_linkedPartList = new List<GameObject>();
			if (paramList != null)
				foreach (string pId in paramList)
				{
					GameObject part = MyObject.GetMainPart().GetChildByIdDeep(pId);
					if (part != null)
						_linkedPartList.Add(part);
				}
		}

		protected override void DoAction()
		{
			MyObject.SendLinkToAll(MyObject, _linkedPartList, _linkOut, _linkValue);
		}
	}

	public class OnSpineEventKillPart : OnSpineEventBase
	{
		/// <summary>
		/// Filled through GetExitPartList's out parameter; once it becomes true, later events kill
		/// the whole main part directly.
		/// </summary>
		protected bool _bExitStateToAll;

		protected override void DoAction()
		{
			if(_bExitStateToAll)
			{
				MyObject.GetMainPart().Kill();
			}
			else
			{
				// The exit_all list is resolved again on each event; when it resolves to null,
				// only this object is killed.
				var exitAll = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, ParamInt("root_mode", 2)); 
				if (exitAll != null)
				{
					foreach (var obj in exitAll)
						obj.Kill();
				}
				else
				{
					MyObject.Kill();
				}
			}
		}
	}

	public class OnSpineEventSound : OnSpineEventBase
	{
		private int _volume;
		private bool _isLooped;

		public override void Init()
		{
			base.Init();
			_volume = ParamInt("volume", 100);
			_isLooped = ParamBool("sound_loop", false);
		}

		protected override void DoAction()
		{
			// An empty or missing id does nothing, and the id "none" stops the current sound
			// instead of playing one.
			string sound = ParamRandomString("sound_id", "");
			if (!Utils.IsNullOrEmpty(sound))
			{
				if (Utils.Equals(sound, "none"))
				{
					MyObject.StopSound(false);
				}
				else
				{
					MyObject.PlaySound(sound, _volume, _isLooped);
				}
			}
		}
	}

	public class OnSpineEventExit : ExitStateBehavior
	{
		private string _eventName;
		private bool _useEventNameAsPartId;
		private bool _useSpinePartList;

		public override void RegisterEvents()
		{
			if (_doInEditor || !GameCore.IsEditorEnabled)
				MyObject.OnSpineAnimEvent += OnSpineAnimEvent;
		}

		public override void Init()
		{
			base.Init();
			_eventName = ParamString("event", null);
			// The event name "part_id" makes this script react to events whose name equals this
			// part's id.
			_useEventNameAsPartId = (_eventName != null) && Utils.Equals(_eventName, "part_id");
			_bIgnoreKilled = ParamBool("ignore_killed", false);
			// With no exit list configured, the parts to exit come from the event's target field
			// as a comma list, for example "open/door1,door2".
			_useSpinePartList = Utils.IsNullOrEmpty(_exitPartListAll);
			if (_useSpinePartList && _exitPartListAll != null)
				_exitPartListAll = GameCore.Allocator.DeleteAliasingGameObjectList(_exitPartListAll);
		}

		public void OnSpineAnimEvent(String eventString, Int32 intParam, Single floatParam, String stringParam)
		{
			if (MyObject.IsKilled && !_bIgnoreKilled)
				return;

			string eventName;
			string exitPartIdList;
			SpineAnimUtils.ParseEventString(eventString, out eventName, out exitPartIdList);
			// Matches when no event is configured, when part_id mode sees this part's id, or when
			// the names are equal.
			if (_eventName == null || _useEventNameAsPartId && Utils.Equals(eventName, MyObject.PartData.Id) || Utils.Equals(_eventName, eventName))
			{
				if (_useSpinePartList && exitPartIdList != null)
				{
					string [] spinePartIdList = exitPartIdList.Split(',');
					_exitPartListAll = ExitStateBehavior.GetExitPartList(spinePartIdList, MyObject, out _bExitStateToAll, ParamInt("root_mode", 2));

					if (!_bIgnoreKilled)
					{
						// Walks backward so RemoveAt does not shift items that have not been
						// checked yet.
						for(int i = _exitPartListAll.Count-1; i >= 0 ; --i)
						{
							if (_exitPartListAll[i].IsKilled)
								_exitPartListAll.RemoveAt(i);
						}
					}

				}

				StartExit();
			}
		}
	}

	public class OnSpineEventCreate : CreateObjectBehavior
	{
		private string _eventName;
		private int _rootMode;

		public override void RegisterEvents()
		{
			if (_doInEditor || !GameCore.IsEditorEnabled)
				MyObject.OnSpineAnimEvent += OnSpineAnimEvent;
		}

		public override void Init()
		{
			base.Init();
			_eventName = ParamString("event", null);
			_rootMode = ParamInt("root_mode", 2);
		}

		public void OnSpineAnimEvent(String eventString, Int32 intParam, Single floatParam, String stringParam)
		{
			string eventName;
            GameObject targetPart;
			SpineAnimUtils.ParseEventString(MyObject, _rootMode, eventString, out eventName, out targetPart);

            // The name is already parsed here, and IsMyEvent's split leaves a name without '/'
            // unchanged.
            if (SpineAnimUtils.IsMyEvent(eventName, _eventName))
            {
                CreateObjectList(targetPart);
            }
		}
	}

	public class OnSpineEventQuake : BehaviorQuakeBase
	{
		private string _eventName;

		public override void RegisterEvents()
		{
			if (_doInEditor || !GameCore.IsEditorEnabled)
				MyObject.OnSpineAnimEvent += OnSpineAnimEvent;
		}

		public override void Init()
		{
			base.Init();
			_eventName = ParamString("event", null);
		}

		public void OnSpineAnimEvent(String eventString, Int32 intParam, Single floatParam, String stringParam)
		{
			if (SpineAnimUtils.IsMyEvent(eventString, _eventName))
				Quake();
		}
	}

	public class OnSpineEventThrow : ThrowObjectBehavior
	{
		private string _eventName;
		private bool _ignoreKilled;

		public override void RegisterEvents()
		{
			if (_doInEditor || !GameCore.IsEditorEnabled)
				MyObject.OnSpineAnimEvent += OnSpineAnimEvent;
		}

		public override void Init()
		{
			base.Init();
			_eventName = ParamString("event", null);
			_rootMode = ParamInt("root_mode", 2);
			_ignoreKilled = ParamBool("ignore_killed", false);
		}

		public void OnSpineAnimEvent(String eventString, Int32 intParam, Single floatParam, String stringParam)
		{
			if (!_ignoreKilled && MyObject.IsKilled)
				return;

			string eventName;
            GameObject targetPart;
            SpineAnimUtils.ParseEventString(MyObject, _rootMode, eventString, out eventName, out targetPart);

            // Throwing is skipped when the resolved target part is killed, unless ignore_killed is
            // set.
            if (targetPart != null && !_ignoreKilled && targetPart.IsKilled)
                return;
            
            if (SpineAnimUtils.IsMyEvent(eventName, _eventName))
            {
                StartThrow(targetPart);
            }
		}
	}

	public class ColorBySpineSlot : BehaviorScript
	{
		private Slot _slot;
		private bool _applyToChildren;
		private bool _alphaOnly;

		public override void RegisterEvents()
		{
			// Updates are attached only if Init found the slot, so a missing slot only logs an
			// error.
			if (_slot != null)
			{
				MyObject.OnUpdate += Update;
				MyObject.OnEditorUpdate += Update;
			}
		}

		public override void Init()
		{
			_applyToChildren = ParamBool("apply_to_children", false);
			_alphaOnly = ParamBool("alpha_only", false);
			string slot = ParamString("slot", null);
            _slot = MyObject.GetCurrentSpineRenderer().FindSlot(slot);
			if (_slot == null)
				LogErr("Unable to find spine slot '{0}'", slot);
		}
		
		private void Update(float elapsedTime)
		{
			if (_applyToChildren)
			{
				if (_alphaOnly)
				{
					// The alpha is the slot's alpha times the state's alpha as a fraction: slot
					// 0.5 with state alpha 255 gives 0.5.
					SetColor(MyObject, new Color(MyObject.Color, _slot.A * MyObject.CurrentState.Color.A / 255f));
				}
				else
				{
					SetColor(MyObject, new Color(_slot.R, _slot.G, _slot.B, _slot.A * MyObject.CurrentState.Color.A / 255f));
				}
			}
			else
			{
				if (_alphaOnly)
				{
					MyObject.Color = new Color(MyObject.Color, _slot.A * MyObject.CurrentState.Color.A / 255f);
				}
				else
				{
					MyObject.Color = new Color(_slot.R, _slot.G, _slot.B, _slot.A * MyObject.CurrentState.Color.A / 255f);
				}
			}
		}

		/// <summary>
		/// Recursively applies the same color to every front and back child of the tree.
		/// </summary>
		private void SetColor(GameObject go, Color color)
		{
			go.SetColor(color);
			if (go.ChildObjectListFront != null)
			{
				int count = go.ChildObjectListFront.Count;
				for (int i = 0; i < count; ++i)
				{
					SetColor(go.ChildObjectListFront[i], color);
				}
			}
			if (go.ChildObjectListBack != null)
			{
				int count = go.ChildObjectListBack.Count;
				for (int i = 0; i < count; ++i)
				{
					SetColor(go.ChildObjectListBack[i], color);
				}
			}
		}
	}

	public class TestNew : BehaviorScript
	{
		public FloatRange float_range;
		public IntRange int_range;
		public float value;
		public string str;
		public string[] str_array;

		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
		}
	}
}
