/*
 * Base classes for scripts attached to game objects and hero items, plus a small value-modifier
 * struct. A script is built by reflection from the type stored in a BehaviorData record, and the
 * factory fills in the owning object (or item) and the data. After that, Init reads the script's
 * settings and RegisterEvents hooks the script into its object. The Param family reads raw arrays
 * from BehaviorData and shapes them into scalars, booleans, ranges, vectors, colours and random
 * picks. A missing array always yields the caller's default. ItemBehaviorScript works out its
 * object through the item's slot instead, and reads scalar settings through the item's level.
 */
using Microsoft.Xna.Framework;
using System;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public abstract class BehaviorScript : IBehaviorScript
    {
        /// <summary>
        /// Starts true and is replaced in Init by the "in_editor" setting, whose default is also
        /// true.
        /// </summary>
        protected bool _doInEditor = true;
        /// <summary>
        /// Once set, IsForState returns false for every state, whatever the data says.
        /// </summary>
        public bool IsDone;
        /// <summary>
        /// True whenever the editor is disabled, so the in_editor setting only matters while
        /// editing.
        /// </summary>
        public bool DoInEditor { get { return _doInEditor || !GameCore.IsEditorEnabled; } }
        /// <summary>
        /// Uses the data's Id and falls back to the type name; both are null when no data is
        /// attached.
        /// </summary>
        public string Id { get { return BehaviorData?.Id ?? ClassName; } }
        public string ClassName { get { return BehaviorData?.TypeName; } }
        /// <summary>
        /// The base setter is called only from CreateFromBehaviorData; ItemBehaviorScript replaces
        /// the getter to resolve the object through its slot.
        /// </summary>
        public virtual GameObject MyObject { get; private set; }
        /// <summary>
        /// Requires MyObject to be set; MyLevel below has the same precondition.
        /// </summary>
        public Layer MyLayer { get { return MyObject.MyLayer; } }
        public GameLevel MyLevel { get { return MyObject.MyLevel; } }
        public BehaviorData BehaviorData { get; internal set; }

        /// <summary>
        /// Without data the answer is false; otherwise it defers to the data's own state check
        /// unless the script is done.
        /// </summary>
        public bool IsForState(PartState partState)
        {
            if (BehaviorData == null)
            {
                return false;
            }
            return !IsDone && BehaviorData.IsForState(partState);
        }

        /// <summary>
        /// True only when the object has a hero and that hero's autopilot is one of the three
        /// listed modes.
        /// </summary>
        public bool IsHeroInLevelAutopilotMode { get { return MyObject.MyHero != null && (MyObject.MyHero.AutopilotMode == HeroAutopilotMode.LevelIncomming || MyObject.MyHero.AutopilotMode == HeroAutopilotMode.LevelFlyOut || MyObject.MyHero.AutopilotMode == HeroAutopilotMode.BlackHole); } }


        /// <summary>
        /// Subclasses in this document call base.Init first so that the in_editor flag is read
        /// before their own settings. A nonzero first integer means true.
        /// </summary>
        public virtual void Init()
        {
            _doInEditor = ParamBool("in_editor", true);
        }

        /// <summary>
        /// Subclasses subscribe to their object's events here, for example OnUpdate and
        /// OnEditorUpdate.
        /// </summary>
        public abstract void RegisterEvents();

        #region Virtual methods

        /// <summary>
        /// No-op by default; only scripts that react to timeline events override it.
        /// </summary>
        public virtual void DoEvent(BehaviorEvent pathEvent, BehaviorTimeLine sourceTimeLine) { }

        #endregion

        #region Static methods

        /// <summary>
        /// Returns null and logs when the data has no type or construction throws. Activator needs
        /// a parameterless constructor, and a type that does not derive from BehaviorScript makes
        /// the cast throw, which the catch turns into null. Init and RegisterEvents are not called
        /// here.
        /// </summary>
        public static BehaviorScript CreateFromBehaviorData(GameObject gameObject, BehaviorData data)
        {
            if (data.MyType == null)
            {
                GameCore.LogErr($"Unable instantiate script class '{data.TypeName}' - script type is null.");
                return null;
            }
            var item = (BehaviorScript)null;
            try
            {
                item = (BehaviorScript)Activator.CreateInstance(data.MyType);
                if (item == null)
                {
                    GameCore.LogErr($"Unable instantiate behavior script class '{data.TypeName}'");
                }
                else
                {
                    // Object and data are assigned before returning, so that a later Init can read
                    // settings and reach MyObject.
                    item.MyObject = gameObject;
                    item.BehaviorData = data;
                }
            }
            catch (Exception ex)
            {
                GameCore.LogErr("Insntantiate behavior '{0}' failed: {1}", data.Id, ex);
                return null;
            }
            return item;
        }

        public static BehaviorScript CreateFromType(GameObject gameObject, Type t)
        {
            // Only concrete types deriving from BehaviorScript pass this check, and MyObject is not
            // set on the result.
            if (t != null && !t.IsAbstract && typeof(BehaviorScript).IsAssignableFrom(t))
            {
                return (BehaviorScript)Activator.CreateInstance(t);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Unlike the accessors below, this reads BehaviorData without a null check, so data must
        /// be attached.
        /// </summary>
        public bool HasParam(string name)
        {
            return BehaviorData.HasParam(name);
        }

        #region Param methods

        #region Array

        /// <summary>
        /// Each array accessor returns null when no data is attached and otherwise passes through
        /// whatever BehaviorData returns, which may itself be null for an unknown name.
        /// </summary>
        public float[] ParamArray(string name)
        {
            if (BehaviorData != null)
            {
                return BehaviorData.GetFloats(name);
            }
            return null;
        }

        /// <summary>
        /// Same as ParamArray, but BehaviorData scales each value by the multiplicand.
        /// </summary>
        public float[] ParamArrayMultiply(string name, float multiplicand)
        {
            if (BehaviorData != null)
            {
                return BehaviorData.GetMultipliedFloats(name, multiplicand);
            }
            return null;
        }

        public string[] ParamStringArray(string name)
        {
            if (BehaviorData != null)
            {
                return BehaviorData.GetStrings(name);
            }
            return null;
        }

        public int[] ParamIntArray(string name)
        {
            if (BehaviorData != null)
            {
                return BehaviorData.GetInts(name);
            }
            return null;
        }
        #endregion

        #region Range
        /// <summary>
        /// A single default is used for both ends of the range.
        /// </summary>
        public IntRange ParamIntRange(string name, int defaultFromTo = 0)
        {
            return ParamIntRange(name, defaultFromTo, defaultFromTo);
        }

        /// <summary>
        /// The first element is From and the second is To, and any further elements are ignored.
        /// For example, [5] gives 5..5, [2, 8] gives 2..8, and a missing or empty array gives
        /// defaultFrom..defaultTo.
        /// </summary>
        public IntRange ParamIntRange(string name, int defaultFrom, int defaultTo)
        {
            IntRange data = new IntRange();
            var array = ParamIntArray(name);
            if (array != null && array.Length > 0)
            {
                data.From = array[0];
                if (array.Length > 1)
                {
                    data.To = array[1];
                }
                else
                {
                    data.To = data.From;
                }
            }
            else
            {
                data.From = defaultFrom;
                data.To = defaultTo;
            }
            return data;
        }

        public FloatRange ParamRange(string name, float defaultFromTo = 0)
        {
            return ParamRange(name, defaultFromTo, defaultFromTo);
        }

        /// <summary>
        /// Float counterpart of ParamIntRange with the same rules: one value makes a fixed range,
        /// and two values make From and To.
        /// </summary>
        public FloatRange ParamRange(string name, float defaultFrom, float defaultTo)
        {
            FloatRange data = new FloatRange();
            float[] array = ParamArray(name);
            if (array != null && array.Length > 0)
            {
                data.From = array[0];
                if (array.Length > 1)
                {
                    data.To = array[1];
                }
                else
                {
                    data.To = data.From;
                }
            }
            else
            {
                data.From = defaultFrom;
                data.To = defaultTo;
            }
            return data;
        }

        #endregion

        /// <summary>
        /// Only the first integer is used; a missing or empty array yields the default.
        /// </summary>
        public virtual int ParamInt(string name, int defaultValue = 000)
        {
            int[] array = ParamIntArray(name);
            if (array != null && array.Length > 0)
            {
                return array[0];
            }
            return defaultValue;
        }

        /// <summary>
        /// Any nonzero first value is true, so [0] is false, while [2] and [-1] are true.
        /// </summary>
        public bool ParamBool(string name, bool defaultValue = false)
        {
            int[] array = ParamIntArray(name);
            if (array != null && array.Length > 0)
            {
                return array[0] != 0;
            }
            return defaultValue;
        }

        /// <summary>
        /// Picks one of the listed floats at random, handing the default to Utils.GetRandomItem for
        /// the case of no list.
        /// </summary>
        public float ParamRandom(string name, float defaultValue = 0f)
        {
            return Utils.GetRandomItem(ParamArray(name), defaultValue);
        }

        /// <summary>
        /// Draws from the From..To range; a single listed value, or a missing list with the
        /// default, gives a constant.
        /// </summary>
        public float ParamRandomRange(string name, float defaultValue = 0f)
        {
            return Utils.GetRandom(ParamRange(name, defaultValue));
        }

        public float ParamRandomRange(string name, FloatRange defaultValue)
        {
            return Utils.GetRandom(ParamRange(name, defaultValue.From, defaultValue.To));
        }

        /// <summary>
        /// Floats are picked and then truncated by the cast, so a listed 2.7 yields 2.
        /// </summary>
        public int ParamRandomInt(string name, int defaultValue = 0)
        {
            return (int)Utils.GetRandomItem(ParamArray(name), defaultValue);
        }

        public int ParamRandomIntRange(string name, int defaultFrom = 0, int defaultTo = 0)
        {
            return Utils.GetRandom(ParamIntRange(name, defaultFrom, defaultTo));
        }

        public string ParamRandomString(string name, string defaultValue = "")
        {
            return Utils.GetRandomItem(ParamStringArray(name), defaultValue);
        }

        public Vector2 ParamRandomVector2Range(string name)
        {
            return ParamVector2Range(name).GetRandom();
        }

        public Vector2Range ParamVector2Range(string name)
        {
            return ParamVector2Range(name, 0, 0, 0, 0);
        }

        public Vector2Range ParamVector2Range(string name, float defaultX, float defaultY)
        {
            return ParamVector2Range(name, defaultX, defaultY, defaultX, defaultY);
        }

        /// <summary>
        /// The array length decides the shape. 1 value gives the same number for all four
        /// components. 2 values give a fixed point, e.g. [10, 20] is (10,20)..(10,20). 3 values
        /// give From (a0,a1) and To (a2,a2). 4 values fill every component. Any other length,
        /// including empty or more than four, falls back to the defaults.
        /// </summary>
        public Vector2Range ParamVector2Range(string name, float defaultFromX, float defaultFromY, float defaultToX, float defaultToY)
        {
            var a = ParamArray(name);
            if (a != null)
            {
                switch (a.Length)
                {
                    case 1:
                        return new Vector2Range(a[0], a[0], a[0], a[0]);
                    case 2:
                        return new Vector2Range(a[0], a[1], a[0], a[1]);
                    case 3:
                        return new Vector2Range(a[0], a[1], a[2], a[2]);
                    case 4:
                        return new Vector2Range(a[0], a[1], a[2], a[3]);
                }
            }
            return new Vector2Range(defaultFromX, defaultFromY, defaultToX, defaultToY);
        }

        /// <summary>
        /// Only the first float is read; ItemBehaviorScript overrides this to consult item-level
        /// data.
        /// </summary>
        public virtual float Param(string name, float defaultValue = 0)
        {
            var array = ParamArray(name);
            if (array != null && array.Length > 0)
            {
                return array[0];
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the first listed string, or the default when the list is missing or empty.
        /// </summary>
        public string ParamString(string name, string defaultValue = null)
        {
            var array = ParamStringArray(name);
            if (array != null && array.Length > 0)
            {
                return array[0];
            }
            return defaultValue;
        }

        public Color ParamColor(string name)
        {
            return ParamColor(name, Color.White);
        }

        /// <summary>
        /// One value is grey with full alpha, two are grey plus alpha, three are RGB, four or more
        /// are RGBA; an empty array uses the default.
        /// </summary>
        public Color ParamColor(string name, Color defaultValue)
        {
            // Values are cast to int, so fractions are truncated; for example, [128.9] becomes
            // grey (128,128,128,255).
            var a = ParamArray(name);
            if (a != null && a.Length > 0)
            {
                switch (a.Length)
                {
                    case 1: return new Color((int)a[0], (int)a[0], (int)a[0], 255);
                    case 2: return new Color((int)a[0], (int)a[0], (int)a[0], (int)a[1]);
                    case 3: return new Color((int)a[0], (int)a[1], (int)a[2]);
                    default: return new Color((int)a[0], (int)a[1], (int)a[2], (int)a[3]);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Any non-null array, even an empty one, is handed to Utils.GetVector2; the defaults apply
        /// only when the array is missing. ParamVector3 below follows the same rule.
        /// </summary>
        public Vector2 ParamVector2(string name, float defaultX = 0f, float defaultY = 0f)
        {
            var array = ParamArray(name);
            if (array != null)
            {
                return Utils.GetVector2(array);
            }
            return new Vector2(defaultX, defaultY);
        }

        public Vector3 ParamVector3(string name, float defaultX = 0f, float defaultY = 0f, float defaultZ = 0f)
        {
            float[] array = ParamArray(name);
            if (array != null)
            {
                return Utils.GetVector3(array);
            }
            return new Vector3(defaultX, defaultY, defaultZ);
        }
        #endregion

        #region Log
        public void Log(string message, params object[] args)
        {
            GameCore.Log(message, args);
        }

        /// <summary>
        /// Prefixes the message with the script type, object id, world position and layer id. The
        /// null-conditional operators leave those parts blank when MyObject or its layer is absent.
        /// </summary>
        public void LogErr(string message, params object[] args)
        {
            GameCore.LogErr($"{GetType().Name} for object '{MyObject?.Id}' at pos {MyObject?.WorldPosition.X}, {MyObject?.WorldPosition.Y} in layer '{MyObject?.MyLayer?.Id}': {message}", args);
        }
        #endregion
    }

    /// <summary>
    /// Adjusts a base value by an additive step and then a fractional percentage. For example, base
    /// 10, Increase 5 and Percentage 0.2 give (10+5)*1.2 = 18; with IgnoreBaseValue set the result
    /// is 5*1.2 = 6. A default instance returns the base unchanged.
    /// </summary>
    public struct ParamModifier
    {
        public bool IgnoreBaseValue;
        public float Increase;
        public float Percentage;
        public float GetValue(float baseValue)
        {
            return ((IgnoreBaseValue ? 0 : baseValue) + Increase) * (1 + Percentage);
        }
    }

    public class ItemBehaviorScript : BehaviorScript
    {
        /// <summary>
        /// Resolves the object on every read. It is null without a slot, the hero's jetpack part
        /// when a ship slot is used while the jetpack is active, and otherwise the slot's object.
        /// </summary>
        public override GameObject MyObject
        {
            get
            {
                if (MySlot == null)
                {
                    return null;
                }
                if (MySlot.SlotType == HeroSlotEnum.ship && MyHero.IsJetPackActive)
                {
                    return MyHero.JetPackSlotPart;
                }
                return MySlot.MyObject;
            }
        }

        /// <summary>
        /// Same choice as MyObject, but yields the jetpack muzzle part for an active jetpack on a
        /// ship slot.
        /// </summary>
        public GameObject MyMuzzle
        {
            get
            {
                if (MySlot == null)
                {
                    return null;
                }
                if (MySlot.SlotType == HeroSlotEnum.ship && MyHero.IsJetPackActive)
                {
                    return MyHero.JetPackMuzzlePart;
                }
                return MyObject;
            }
        }
        public HeroItem MyItem { get; internal set; }
        /// <summary>
        /// MyHero, MyShip and MySlot are each null when the item, or for the hero and slot the
        /// item's slot, is missing.
        /// </summary>
        public Hero MyHero { get { return MyItem != null && MyItem.MySlot != null ? MyItem.MySlot.MyHero : null; } }
        public HeroShip MyShip { get { return MyItem != null ? MyItem.MyShip : null; } }
        public HeroSlot MySlot { get { return MyItem != null && MyItem.MySlot != null ? MyItem.MySlot : null; } }

        /// <summary>
        /// Reads through the item's level, so MyItem must be set whenever data is attached. Only
        /// Param and ParamInt are overridden; ParamBool, the ranges and the array readers still use
        /// the plain arrays.
        /// </summary>
        public override float Param(string name, float defaultValue = 0)
        {
            if (BehaviorData != null)
            {
                return BehaviorData.GetFloatOrItemData(name, MyItem.Level, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// The item-level float is truncated by the cast, so 3.9 becomes 3.
        /// </summary>
        public override int ParamInt(string name, int defaultValue = 000)
        {
            if (BehaviorData != null)
            {
                return (int)BehaviorData.GetFloatOrItemData(name, MyItem.Level, defaultValue);
            }
            return defaultValue;
        }

        public virtual void StartInSlot() { }

        public virtual void RecalculateParams() { }

        public virtual void Update(float elapsedTime) { }

        public virtual void ApplyToItem(HeroItem item) { }

        /// <summary>
        /// The default leaves the modifier untouched and reports false.
        /// </summary>
        public virtual bool UpdateParamModifier(ref ParamModifier modifier, string paramName, HeroItem item) { return false; }

        /// <summary>
        /// The default reports no summary, with both outputs zero.
        /// </summary>
        public virtual bool TryGetParamSummary(string name, out float result, out float finalResult)
        {
            result = 0;
            finalResult = 0;
            return false;
        }

        /// <summary>
        /// Unlike the base factory, there is no try/catch here. A throwing constructor, or a type
        /// that is not an ItemBehaviorScript (an invalid cast), propagates to the caller. Only
        /// BehaviorData and MyItem are set, and the object comes from the item's slot.
        /// </summary>
        public static ItemBehaviorScript CreateFromBehaviorData(HeroItem item, BehaviorData data)
        {
            if (data.MyType == null)
            {
                GameCore.LogErr($"Unable instantiate script class '{data.TypeName}' - script type is null.");
                return null;
            }
            var behavior = (ItemBehaviorScript)Activator.CreateInstance(data.MyType);
            if (behavior == null)
            {
                GameCore.LogErr(string.Format("Unable instantiate behavior script class '{0}'", data.TypeName));
            }
            else
            {
                behavior.BehaviorData = data;
                behavior.MyItem = item;
            }
            return behavior;
        }

        public virtual void RemoveFromSlot() { }

        public override void RegisterEvents() { }
    }
}
