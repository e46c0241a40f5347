/*
 * Stores a behavior's configuration: an id, a type name resolved to a Type in the SyreVel.Script
 * namespace, an optional list of part-state ids it applies to, and a table of parameters keyed by
 * name. Each ParamValue holds strings, floats or item data. The getters pass the key through
 * ToLowerLazy and return null or a default when the key, or the kind of value they need, is
 * absent. Float parameters lazily cache derived arrays (scaled copies per factor, and truncated
 * ints) inside the same ParamValue, so those arrays are shared by every caller and by every clone.
 */
using System;
using System.Collections.Generic;
using SyreVel.JnG;



namespace SyreVel.Script
{
	public class BehaviorData : ICloneable
	{
		/// <summary>
		/// One cached result of MultiplyFloats: the factor it was computed for and the scaled
		/// array.
		/// </summary>
		internal struct MultipliedFloats
		{			
			internal float _factor;
			internal float[] _values;

			internal MultipliedFloats(float factor, float[] values)
			{
				_factor = factor;
				_values = values;
			}
		}

		/// <summary>
		/// Holds one parameter. Each constructor fills only one of _strings, _floats or _itemData,
		/// and the getters check them in that order. _multipliedFloats and _ints are caches derived
		/// from _floats on first use.
		/// </summary>
		internal class ParamValue
		{
			internal string[] _strings;
			internal float[] _floats;
			internal List<MultipliedFloats> _multipliedFloats;
			internal int[] _ints;
			internal HeroItemDataParam _itemData;

			internal ParamValue()
			{
				_strings = null;
				_floats = null;
				_multipliedFloats = null;
				_ints = null;
				_itemData = null;
			}

			internal ParamValue(string[] strings)
			{
				_strings = strings;
				_floats = null;
				_multipliedFloats = null;
				_ints = null;
				_itemData = null;
			}

			internal ParamValue(float[] floats)
			{
				_strings = null;
				_floats = floats;
				_multipliedFloats = null;
				_ints = null;
				_itemData = null;
			}

			internal ParamValue(HeroItemDataParam itemData)
			{
				_strings = null;
				_floats = null;
				_multipliedFloats = null;
				_ints = null;
				_itemData = itemData;
			}

			/// <summary>
			/// Factor 1 returns the stored array itself, not a copy. Any other factor is looked up
			/// by exact float equality and computed only once. For example, _floats [1.5, 3] with
			/// factor 2 yields [3, 6], and a second call with 2 returns that same array. Callers
			/// must not modify the result. _floats must be non-null, which the public getters
			/// check.
			/// </summary>
			internal float[] MultiplyFloats(float factor)
			{
				if(factor == 1.0f)
				{
					return _floats;
				}
				else
				{
					if(_multipliedFloats != null)
					{
						int count = _multipliedFloats.Count;
						for(int i = 0; i < count; i++)
						{
							if(_multipliedFloats[i]._factor == factor)
							{
								return _multipliedFloats[i]._values;
							}
						}
					}
					float[] floats = new float[_floats.Length];
					for(int i = 0; i < _floats.Length; i++)
					{
						floats[i] = _floats[i] * factor;
					}
					if(_multipliedFloats == null)
					{
						_multipliedFloats = new List<MultipliedFloats>();
					}
					_multipliedFloats.Add(new MultipliedFloats(factor, floats));
					return floats;
				}
			}

			/// <summary>
			/// The conversion runs once and is cached in _ints. The cast truncates toward zero, so
			/// 2.7 becomes 2 and -1.5 becomes -1.
			/// </summary>
			internal int[] GetInts()
			{
				if(_ints != null)
				{
					return _ints;
				}
				else
				{
					if(_floats == null)
					{
						return null;
					}
					else
					{
						_ints = new int[_floats.Length];
						for (int i = 0; i < _floats.Length; i++)
						{
							_ints[i] = (int)_floats[i];
						}
						return _ints;
					}
				}
			}
		}

		public string Id;
		public string TypeName;
		public Type MyType;
		public List<string> PartStateIdList;

		/// <summary>
		/// Stays null until the first SetParam or AddParametersFromItemBehaviorData, so every
		/// reader checks for null first.
		/// </summary>
		Dictionary<string, ParamValue> _parameters;
		internal Dictionary<string, ParamValue> ParametersInternal
		{
			get { return _parameters; }
		}

		/// <summary>
		/// A null PartStateIdList means the behavior applies to every state.
		/// </summary>
		public bool IsForState(PartState partState)
		{
			return (PartStateIdList == null || PartStateIdList.Contains(partState.Id));
		}

		/// <summary>
		/// Keys are normalized with ToLowerLazy on both write and read, so differently cased keys
		/// reach the same entry.
		/// </summary>
		public bool HasParam(string key)
		{
			return _parameters != null && _parameters.ContainsKey(key.ToLowerLazy());
		}

		public string[] GetStrings(string key)
		{
			ParamValue paramValue;
			if(_parameters == null || _parameters.TryGetValue(key.ToLowerLazy(), out paramValue) == false || paramValue._strings == null)
			{
				return null;
			}
			return paramValue._strings;
		}

		public float[] GetFloats(string key)
		{
			ParamValue paramValue;
			if(_parameters == null || _parameters.TryGetValue(key.ToLowerLazy(), out paramValue) == false || paramValue._floats == null)
			{
				return null;
			}
			return paramValue._floats;
		}

		public float[] GetMultipliedFloats(string key, float factor)
		{
			ParamValue paramValue;
			if(_parameters == null || _parameters.TryGetValue(key.ToLowerLazy(), out paramValue) == false || paramValue._floats == null)
			{
				return null;
			}
			return paramValue.MultiplyFloats(factor);
		}

		public int[] GetInts(string key)
		{
			ParamValue paramValue;
			// The check is on _floats and not _ints, so only float parameters can be read as ints.
			if(_parameters == null || _parameters.TryGetValue(key.ToLowerLazy(), out paramValue) == false || paramValue._floats == null)
			{
				return null;
			}
			return paramValue.GetInts();
		}

		/// <summary>
		/// A non-empty float array wins over item data, and only its first element is used. Item
		/// data is evaluated at itemLevel. Otherwise defaultValue is returned.
		/// </summary>
		public float GetFloatOrItemData(string key, int itemLevel, float defaultValue = 0.0f)
		{
			ParamValue paramValue;
			if(_parameters == null || _parameters.TryGetValue(key.ToLowerLazy(), out paramValue) == false)
			{
				return defaultValue;
			}
			if(paramValue._floats != null && paramValue._floats.Length > 0)
			{
				return paramValue._floats[0];
			}
			if(paramValue._itemData != null)
			{
				return paramValue._itemData.GetValue(itemLevel);
			}
			return defaultValue;
		}

		/// <summary>
		/// Each SetParam overload replaces any existing entry for the key, along with its cached
		/// arrays.
		/// </summary>
		public void SetParam(string key, string[] strings)
		{
			if(_parameters == null)
			{
				_parameters = new Dictionary<string, ParamValue>();
			}
			_parameters[key.ToLowerLazy()] = new ParamValue(strings);
		}

		public void SetParam(string key, float[] floats)
		{
			if(_parameters == null)
			{
				_parameters = new Dictionary<string, ParamValue>();
			}
			_parameters[key.ToLowerLazy()] = new ParamValue(floats);
		}

		public void SetParam(string key, HeroItemDataParam itemData)
		{
			if(_parameters == null)
			{
				_parameters = new Dictionary<string, ParamValue>();
			}
			_parameters[key.ToLowerLazy()] = new ParamValue(itemData);
		}

		/// <summary>
		/// Copies every parameter of behData into this object and overwrites existing keys. String
		/// and float arrays are cloned. Item data is collapsed into a one-element float array
		/// holding its value at itemLevel, so the copy no longer depends on the level. Keys are
		/// copied as stored because they were already normalized.
		/// </summary>
		public void AddParametersFromItemBehaviorData(BehaviorData behData, int itemLevel)
		{
			if(behData == null || behData._parameters == null)
			{
				return;
			}
			if(_parameters == null)
			{
				_parameters = new Dictionary<string, ParamValue>();
			}
			foreach(KeyValuePair<string, ParamValue> pair in behData._parameters)
			{
				ParamValue paramValue;
				if(pair.Value._strings != null)
				{
					paramValue = new ParamValue((string[])pair.Value._strings.Clone());
				}
				else if(pair.Value._floats != null)
				{
					paramValue = new ParamValue((float[])pair.Value._floats.Clone());
				}
				else if(pair.Value._itemData != null)
				{
					pair.Value._itemData.GetValue(itemLevel);
					paramValue = new ParamValue(new float[] { pair.Value._itemData.GetValue(itemLevel) });
				}
				else
				{
					paramValue = new ParamValue();
				}
				_parameters[pair.Key] = paramValue;
			}
		}

		public Type SetTypeName(string typeName)
		{
			TypeName = typeName;
			if(Id == null)
			{
				Id = TypeName;
			}
			// Only types in the SyreVel.Script namespace resolve. If no such type exists, MyType
			// is null.
			MyType = Type.GetType(string.Format("SyreVel.Script.{0}", TypeName));
			return MyType;
		}

		public void AddPartStates(List<PartState> stateList)
		{
			if(PartStateIdList == null)
			{
				PartStateIdList = new List<string>();
			}
			foreach(PartState partState in stateList)
			{
				PartStateIdList.Add(partState.Id);
			}
		}

        /// <summary>
        /// The part-state list is copied into a new list, but the ParamValue objects are shared, so
        /// caches built through either object are seen by both.
        /// </summary>
        public object Clone()
        {
            BehaviorData behData = new BehaviorData();
            behData.Id = Id;
            behData.TypeName = TypeName;
            behData.MyType = MyType;
            if(PartStateIdList != null)
            {
                behData.PartStateIdList = new List<string>();
                behData.PartStateIdList.AddRange(PartStateIdList);
            }
            if(_parameters != null)
            {
                behData._parameters = new Dictionary<string, ParamValue>();
                foreach(KeyValuePair<string, ParamValue> kvp in _parameters)
                {
                    behData._parameters.Add(kvp.Key, kvp.Value);
                }
            }
            return behData;
        }
    }
}
