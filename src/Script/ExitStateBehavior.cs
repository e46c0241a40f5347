/*
 * Base for scripts that switch object parts to a new state when their own work ends, after an
 * optional random delay, and may then destroy their object. Init reads the exit parameters and
 * resolves part ids into lists once. Subclasses call StartExit, which either runs DoExit at once
 * or counts the delay down in UpdateExitPause; that handler then defers DoExit to the next
 * OnUpdateEnd. DoExit picks one state from $exit_state and applies it to every part, to all listed
 * parts, to one random listed part, or to the object itself. Other scripts also call the static
 * GetExitPartList to resolve part ids.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script {
  public abstract class ExitStateBehavior : BehaviorScript {
    protected bool _bExitStateToAll;
    protected string[] _exitStateArray;
    protected FloatRange _exitPauseRange;
    protected System.Collections.Generic.List<GameObject> _exitPartListAll;
    protected System.Collections.Generic.List<GameObject> _exitPartListRandom;
    protected float _exitPauseTimer;
    protected bool _destroyOnExit;
    protected bool _bIgnoreKilled;
    protected int _rootMode;

    /// <summary>
    /// Resolves each id to a part. "main", "parent", "this" and "spine" are special names. Other
    /// ids are looked up with GetChildByIdFlat on this object when rootMode is -1. Otherwise they
    /// are searched deep from the main part (1), from the parent (2, when there is one) or from
    /// this object (any other value). It returns null when idArray is null or empty, or when it
    /// contains "all"; in the "all" case it sets bExistStateToAll and builds no list. Ids that
    /// resolve to null are skipped, and duplicates are logged and added once.
    /// </summary>
    public static System.Collections.Generic.List<GameObject> GetExitPartList(string[] idArray, GameObject myObject, out bool bExistStateToAll, int rootMode) {
      System.Collections.Generic.List<GameObject> result = null;

      bExistStateToAll = false;
      if (!Utils.IsNullOrEmpty<string>(idArray)) {
        System.Collections.Generic.List<string> exitStateIdList = new System.Collections.Generic.List<string>(idArray);
        if (exitStateIdList.Contains("all")) {
          bExistStateToAll = true;
        } else {
          // The list comes from GameCore.Allocator and is stored by the caller. It can be empty
          // when no id resolves.
          result = GameCore.Allocator.GetGameObjectList();

          foreach (string id in exitStateIdList) {
            GameObject go;
            if (id == "main") {
              go = myObject.GetMainPart();
            } else if (id == "parent") {
              go = myObject.ParentObject;
            } else if (id == "this") {
              go = myObject;
            } else if (id == "spine") {
              go = myObject.GetParentSpineRendererPart();
            } else if (rootMode == -1) {
              go = myObject.GetChildByIdFlat(id);
            } else {
              // For example, rootMode 2 on an object without a parent falls back to searching from
              // the object itself.
              GameObject mode0 = (rootMode == 1) ? myObject.GetMainPart() : ((rootMode == 2 && myObject.ParentObject != null) ? myObject.ParentObject : myObject);
              go = mode0.GetChildByIdDeep(id);
              if (go == null) {
                // Deep lookup misses are skipped. A flat lookup or a special id that gives null is
                // skipped below.
                continue;
              }
            }

            if (go == null) {
              continue;
            }

            if (!result.Contains(go)) {
              result.Add(go);
            } else {
              GameCore.LogErr("exit part list already contains part '{0}'", new object[] {
                go.Id
              });
            }
          }
        }
      }

      return result;
    }

    public override void Init() {
      base.Init();
      _destroyOnExit = ParamBool("exit_destroy", false);
      // The delay is divided by 1000, so 500..1500 becomes 0.5..1.5. The default 0..0 makes
      // StartExit call DoExit immediately.
      _exitPauseRange = ParamRange("exit_delay", 0.0f, 0.0f) / 1000.0f;
      _exitStateArray = ParamStringArray("exit_state");
      // The default of 1 searches from the main part. DoExit reads this value again for the "all"
      // case.
      _rootMode = ParamInt("root_mode", 1);
      _bIgnoreKilled = ParamBool("ignore_killed", true);
      _exitPartListAll = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, _rootMode);
      // When $exit_all contains "all", no random list is built and DoExit changes every part
      // instead.
      if (!_bExitStateToAll) {
        bool value;
        _exitPartListRandom = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_rand"), MyObject, out value, _rootMode);
      }
    }

    /// <summary>
    /// Runs once because it unsubscribes itself before calling DoExit. The exit therefore happens
    /// at the end of the update in which the delay ran out.
    /// </summary>
    private void OnUpdateEnd(float elapsedTime) {
      MyObject.OnUpdateEnd -= OnUpdateEnd;
      DoExit();
    }

    /// <summary>
    /// StartExit subscribes this to both game and editor updates. When the timer reaches zero it
    /// removes both handlers and hands over to OnUpdateEnd.
    /// </summary>
    private void UpdateExitPause(float elapsedTime) {
      _exitPauseTimer -= elapsedTime;
      if (_exitPauseTimer <= 0.0f) {
        MyObject.OnUpdate -= UpdateExitPause;
        MyObject.OnEditorUpdate -= UpdateExitPause;
        MyObject.OnUpdateEnd += OnUpdateEnd;
      }
    }

    /// <summary>
    /// Without $exit_state no state changes, but the object is still destroyed when $exit_destroy
    /// is set.
    /// </summary>
    protected void DoExit() {
      if (_exitStateArray != null) {
        string stateToChange = Utils.GetRandomItem<string>(_exitStateArray, "");
        // "current" re-enters the state the object is already in.
        if (Utils.Equals(stateToChange, "current")) {
          stateToChange = MyObject.CurrentState.Id;
        }

        if (this._bExitStateToAll) {
          // For "all", 0 targets this object, 1 targets the parent when there is one, and any
          // other case targets the main part.
          if (_rootMode == 0) {
            MyObject.ChangePartStateToAll(stateToChange);
          } else if (_rootMode == 1 && MyObject.ParentObject != null) {
            MyObject.ParentObject.ChangePartStateToAll(stateToChange);
          } else {
            MyObject.GetMainPart().ChangePartStateToAll(stateToChange);
          }
        } else {
          if (_exitPartListAll != null) {
            // Iterates backwards so that destroyed parts can be removed from the stored list in
            // place. Killed parts are skipped only when $ignore_killed is false.
            for (int i = _exitPartListAll.Count - 1; i >= 0; --i) {
              GameObject gameObject = _exitPartListAll[i];
              if (gameObject.IsDestroyed) {
                _exitPartListAll.RemoveAt(i);
              } else if (this._bIgnoreKilled || gameObject.IsAlive) {
                gameObject.ChangePartState(stateToChange);
              }
            }
          }

          if (_exitPartListRandom != null) {
            // Collects enabled parts that are not destroyed into a pooled list, which goes back to
            // the allocator afterwards. One of them, picked at random, takes the state; if none
            // qualifies, no part changes.
            System.Collections.Generic.List<GameObject> checkedEnemyPartList = GameCore.Allocator.GetGameObjectList();

            for (int i = _exitPartListRandom.Count - 1; i >= 0; --i) {
              GameObject gameObject = _exitPartListRandom[i];
              if (gameObject.IsDestroyed) {
                _exitPartListRandom.RemoveAt(i);
              } else if (gameObject.IsEnabled && (this._bIgnoreKilled || gameObject.IsAlive)) {
                checkedEnemyPartList.Add(gameObject);
              }
            }

            if (checkedEnemyPartList.Count > 0) {
              GameObject partToExit = Utils.GetRandomListItem<GameObject>(checkedEnemyPartList, null);
              partToExit.ChangePartState(stateToChange);
            }

            GameCore.Allocator.DeleteAliasingGameObjectList(checkedEnemyPartList);
          }

          // Falls back to this object only when both lists are null, meaning neither $exit_all nor
          // $exit_rand was given. A list that ended up empty after lookups does not trigger this.
          if (_exitPartListRandom == null && _exitPartListAll == null) {
            MyObject.ChangePartState(stateToChange);
          }
        }
      }

      if (_destroyOnExit) {
        MyObject.Destroy();
      }
    }

    /// <summary>
    /// Entry point for subclasses. It draws one delay; a value of zero or less exits within this
    /// call, and otherwise the exit waits for UpdateExitPause.
    /// </summary>
    protected void StartExit() {
      _exitPauseTimer = _exitPauseRange.GetRandom();
      if (_exitPauseTimer <= 0.0f) {
        DoExit();
      } else {
        MyObject.OnUpdate += UpdateExitPause;
        MyObject.OnEditorUpdate += UpdateExitPause;
      }
    }
  }
}
