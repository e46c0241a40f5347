/*
 * Holds the settings of one particle emitter: value ranges (lifetime, count, delay, velocity,
 * scale, rotation, alpha), mode flags, strip options, frame indices and keyframe lists that change
 * alpha, scale, velocity and colour over a normalized 0..1 lifetime. It loads from an IniFile
 * section in one of two layouts. LoadFromIniFile reads long keys and converts units (milliseconds
 * to seconds, percent to fractions, degrees to radians). LoadFromIniFileEmt reads the short keys
 * that SaveToLines writes. Both first copy a template emitter through CopyValues, then read lines
 * until the next main section. The Build* methods sort each keyframe list and precompute
 * per-segment durations and deltas. Save writes the short layout back into FileName.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel
{
	public class ParticleEmitterData
	{
		/// <summary>
		/// Name of this emitter; it is written into the section header by SaveToLines and used by
		/// Save to find the section to replace.
		/// </summary>
		public string Id;
		/// <summary>
		/// Id of the emitter whose values were last copied in by TemplateByIniFile; nothing else
		/// reads it here.
		/// </summary>
		public string TemplateId;
		/// <summary>
		/// Set from the IniFile during loading and used by Save to reopen and rewrite the same
		/// file, so Save needs one of the load methods to have run first.
		/// </summary>
		public string FileName;
		public SpriteAtlas Atlas;
		public FloatRange LifeTimeRange;
		public FloatRange DelayRange;
		public FloatRange BeginDelayRange;
		public ParticleEmitterShapeEnum OffsetShape;
		public Vector2Range OffsetRange;
		public FloatRange AnimDuration;
		public bool IsAnimDurationAsDelay;
		public bool IsLooped;
		public SortModeEnum SortMode;
		public IntRange CountRange;
		public FloatRange RotationSpeedRange;
		public FloatRange RotationRange;
		/// <summary>
		/// Read by the "time_factor" key as percent, so 150 becomes 1.5; a single value sets Max
		/// equal to Min.
		/// </summary>
		public float TimeFactorMin;
		public float TimeFactorMax;
		public Vector2Range ScaleRange;
		public Vector2Range VelocityRange;
		public Vector2Range ForceRange;
		public IntRange StartAlphaRange;
		public float LightFactor;
		public IntRange LoopCountRange;
		public CompensateScrollingModeEnum CompensateLevelScrollingMode;
		public bool SameScaleXY;
		public bool UseParentScale;
		public ParticleDestroyModeEnum DestroyMode;
		public bool DestroyOnLeftEdge;
		public int FlipVertical;
		public int FlipHorizontal;
		public int PrewarmRepeatCount;
		public int SpreadModeX;
		public int SpreadModeY;
		public float PrewarmTime;
		public bool IsStripLine;
		public float StripTextureFlowSpeed1;
		public float StripTextureFlowSpeed2;
		public float StripBlendFactor2;
		public bool StripLastZeroAlpha;
		public BlendModeEnum BlendMode;
		public ColorMode ColorMode;
		public VelocityMode VelocityMode;
		public RotationMode RotationMode;
		public bool UseVelocityXToRotationDirection;
		public float ParentVelocityFactor;
		public TransformationMode TransformationMode;
		public EnvironmentEnum Environment;
		/// <summary>
		/// Keyframe lists for alpha, scale, velocity and colour. Each is null when absent, never
		/// left empty after a Build* call, and only valid for playback once sorted and given
		/// durations and deltas by the matching Build* method.
		/// </summary>
		public List<TimeFunctionFloat> TimeFunctionAlphaList;
		public List<TimeFunctionVector2> TimeFunctionScaleList;
		public List<TimeFunctionVector2> TimeFunctionVelocityList;
		public List<TimeFunctionColor> TimeFunctionColorList;
		/// <summary>
		/// Frame indices into Atlas. AfterLoad makes it at least a single frame 0, and SaveToLines
		/// leaves out the frm line for exactly that case so a reload gives the same array.
		/// </summary>
		public int[] FrameArray;

		/// <summary>
		/// Only the short "spc" key sets this; the long-key loader and CopyValues leave it at its
		/// current value.
		/// </summary>
		public ParticleSpace Space = ParticleSpace.LastParticleLayerFront;
		public int StripFrame2 = -1;
		public BlendModeEnum StripBlendMode2 = BlendModeEnum.Additive;
		public float BlendFactor = 1f;

		/// <summary>
		/// Sets baseline values that a template or file keys later overwrite: one particle per
		/// emission, unit scale with X and Y tied, lifetime 1, full start alpha, looping, fixed
		/// rotation and world transform.
		/// </summary>
		public ParticleEmitterData(string id)
		{
			Id = id;
			DelayRange = new FloatRange(1);
			LoopCountRange = new IntRange(9999);
			CountRange = new IntRange(1);
			TimeFactorMin = TimeFactorMax = 1;
			UseParentScale = false;
			ScaleRange = new Vector2Range(1, 1, 1, 1);
			SameScaleXY = true;
			IsLooped = true;
			LifeTimeRange = new FloatRange(1, 1);
			StartAlphaRange = new IntRange(255);
			VelocityMode = VelocityMode.Range;
			Environment = EnvironmentEnum.Air;
			RotationMode = RotationMode.Fixed;
			ColorMode = ColorMode.Local;
			TransformationMode = TransformationMode.World;
			LightFactor = 0;
		}

		public void SetCount(int min, int max)
		{
			CountRange = new IntRange(min, max);
		}

		public void SetLifeTime(float min, float max)
		{
			LifeTimeRange = new FloatRange(min, max);
		}

		public void SetLoopCount(int min, int max)
		{
			LoopCountRange = new IntRange(min, max);
		}

		public void SetRotation(float min, float max)
		{
			RotationRange = new FloatRange(min, max);
		}

		public void SetRotationSpeed(float min, float max)
		{
			RotationSpeedRange = new FloatRange(min, max);
		}

		/// <summary>
		/// Takes bytes so the loader's clamped 0..255 values fit; the range itself stores them as
		/// ints.
		/// </summary>
		public void SetAlpha(byte startAlphaMin, byte startAlphaMax)
		{
			StartAlphaRange = new IntRange(startAlphaMin, startAlphaMax);
		}

		/// <summary>
		/// Appends one unsorted keyframe with only its start time and value. Duration and
		/// DeltaValue stay unset until BuildTimeFunctionVector2 runs. The list is passed by ref so
		/// a null field gets replaced by the new list, not just a local copy of it.
		/// </summary>
		void AddTimeFunctionVector2(float startTime, float startX, float startY, ref List<TimeFunctionVector2> list)
		{
			if (list == null)
				list = new List<TimeFunctionVector2>();
			TimeFunctionVector2 tf = new TimeFunctionVector2();
			tf.StartTime = startTime;
			tf.StartValue = new Vector2(startX, startY);
			list.Add(tf);
		}
		/// <summary>
		/// Scale keyframes go through the shared Vector2 helper, and so do the velocity keyframes
		/// below.
		/// </summary>
		public void AddTimeFunctionScale(float startTime, float startX, float startY)
		{
			AddTimeFunctionVector2(startTime, startX, startY, ref TimeFunctionScaleList);
		}
		public void AddTimeFunctionVelocity(float startTime, float startX, float startY)
		{
			AddTimeFunctionVector2(startTime, startX, startY, ref TimeFunctionVelocityList);
		}
		/// <summary>
		/// Same lazy creation and append as the Vector2 helper, for single float alpha keyframes.
		/// </summary>
		public void AddTimeFunctionAlpha(float startTime, float startValue)
		{
			if (TimeFunctionAlphaList == null)
				TimeFunctionAlphaList = new List<TimeFunctionFloat>();
			TimeFunctionFloat tf = new TimeFunctionFloat();
			tf.StartTime = startTime;
			tf.StartValue = startValue;
			TimeFunctionAlphaList.Add(tf);
		}

		/// <summary>
		/// Colour keyframes keep integer channels; the time is already a 0..1 fraction from the
		/// caller.
		/// </summary>
		public void AddTimeFunctionRGB(float startTime, int r, int g, int b)
		{
			if (TimeFunctionColorList == null)
				TimeFunctionColorList = new List<TimeFunctionColor>();
			TimeFunctionColor c = new TimeFunctionColor();
			c.StartTime = startTime;
			c.StartR = r;
			c.StartG = g;
			c.StartB = b;
			TimeFunctionColorList.Add(c);
		}

		/// <summary>
		/// Overwrites this emitter's settings with the source's so the source acts as a template.
		/// Id, TemplateId, FileName, Space, the flip and spread values, StripBlendFactor2 and
		/// CompensateLevelScrollingMode are not touched. Keyframe lists are rebuilt as new lists,
		/// so editing one emitter's list does not change the other's list. A null source list
		/// clears ours. A null source FrameArray leaves our FrameArray as it was.
		/// </summary>
		public void CopyValues(ParticleEmitterData emitterData)
		{
			DestroyMode = emitterData.DestroyMode;
			Atlas = emitterData.Atlas;
			DelayRange = emitterData.DelayRange;
			BeginDelayRange = emitterData.BeginDelayRange;
			AnimDuration = emitterData.AnimDuration;
			IsAnimDurationAsDelay = emitterData.IsAnimDurationAsDelay;
			IsLooped = emitterData.IsLooped;
			SortMode = emitterData.SortMode;
			LifeTimeRange = emitterData.LifeTimeRange;
			ScaleRange = emitterData.ScaleRange;
			CountRange = emitterData.CountRange;
			RotationSpeedRange = emitterData.RotationSpeedRange;
			RotationRange = emitterData.RotationRange;
			TimeFactorMin = emitterData.TimeFactorMin;
			TimeFactorMax = emitterData.TimeFactorMax;
			OffsetRange = emitterData.OffsetRange;
			OffsetShape = emitterData.OffsetShape;
			VelocityRange = emitterData.VelocityRange;
			ForceRange = emitterData.ForceRange;
			StartAlphaRange = emitterData.StartAlphaRange;
			LightFactor = emitterData.LightFactor;
			LoopCountRange = emitterData.LoopCountRange;
			SameScaleXY = emitterData.SameScaleXY;
			UseParentScale = emitterData.UseParentScale;
			IsStripLine = emitterData.IsStripLine;
			DestroyOnLeftEdge = emitterData.DestroyOnLeftEdge;
			StripTextureFlowSpeed1 = emitterData.StripTextureFlowSpeed1;
			StripTextureFlowSpeed2 = emitterData.StripTextureFlowSpeed2;
			StripLastZeroAlpha = emitterData.StripLastZeroAlpha;
			StripBlendMode2 = emitterData.StripBlendMode2;
			BlendFactor = emitterData.BlendFactor;
			StripFrame2 = emitterData.StripFrame2;
			UseVelocityXToRotationDirection = emitterData.UseVelocityXToRotationDirection;
			BlendMode = emitterData.BlendMode;
			VelocityMode = emitterData.VelocityMode;
			ParentVelocityFactor = emitterData.ParentVelocityFactor;
			RotationMode = emitterData.RotationMode;
			ColorMode = emitterData.ColorMode;
			TransformationMode = emitterData.TransformationMode;
			Environment = emitterData.Environment;
			if (emitterData.TimeFunctionAlphaList != null)
			{
				// Each cloned keyframe gets MyList re-pointed at the new list, so it refers to the
				// list it now belongs to and not to the template's list.
				TimeFunctionAlphaList = new List<TimeFunctionFloat>();
				emitterData.TimeFunctionAlphaList.ForEach(tf =>
				{
					var tf1 = tf.Clone();
					tf1.MyList = TimeFunctionAlphaList;
					TimeFunctionAlphaList.Add(tf1);
				});
			}
			else
				TimeFunctionAlphaList = null;


			if (emitterData.TimeFunctionScaleList != null)
			{
				TimeFunctionScaleList = new List<TimeFunctionVector2>();
				emitterData.TimeFunctionScaleList.ForEach(tf =>
				{
					var tf1 = tf.Clone();
					tf1.MyList = TimeFunctionScaleList;
					TimeFunctionScaleList.Add(tf1);
				});
			}
			else
				TimeFunctionScaleList = null;


			if (emitterData.TimeFunctionVelocityList != null)
			{
				TimeFunctionVelocityList = new List<TimeFunctionVector2>();
				emitterData.TimeFunctionVelocityList.ForEach(tf =>
				{
					var tf1 = tf.Clone();
					tf1.MyList = TimeFunctionVelocityList;
					TimeFunctionVelocityList.Add(tf1);
				});
			}
			else
				TimeFunctionVelocityList = null;

			if (emitterData.TimeFunctionColorList != null)
			{
				TimeFunctionColorList = new List<TimeFunctionColor>();
				emitterData.TimeFunctionColorList.ForEach(tf =>
				{
					var tf1 = tf.Clone();
					tf1.MyList = TimeFunctionColorList;
					TimeFunctionColorList.Add(tf1);
				});
			}
			else
				TimeFunctionColorList = null;

			PrewarmRepeatCount = emitterData.PrewarmRepeatCount;
			PrewarmTime = emitterData.PrewarmTime;
			// The frames are copied into a new array so the two emitters never share one array
			// instance.
			if (emitterData.FrameArray != null)
			{
				FrameArray = new int[emitterData.FrameArray.Length];
				emitterData.FrameArray.CopyTo(FrameArray, 0);
			}
		}

		/// <summary>
		/// Finds a template emitter and copies its values into this one. With fromId the name comes
		/// from iniFile.Id, and a null Id returns false without logging. Otherwise the name is the
		/// current line's value. If the lookup fails, an error is logged and no field changes. Both
		/// callers ignore the result.
		/// </summary>
		bool TemplateByIniFile(IniFile iniFile, bool fromId)
		{
			string emitterName;
			if (fromId)
			{
				if (iniFile.Id == null)
					return false;
				emitterName = iniFile.Id;
			}
			else
				emitterName = iniFile.Value;
			ParticleEmitterData data = GameCore.GetParticleEmitterData(emitterName, true);
			if (data == null)
			{
				iniFile.LogErr("Unable to find [Emitter = {0}] for template of '{1}'", emitterName, Id);
				return false;
			}
			CopyValues(data);
			TemplateId = data.Id;
			return true;
		}

		/// <summary>
		/// Parses the long-key layout. Each recognized key ends in continue, and the loop stops at
		/// the next main section. A key that matches but whose value fails the array parse falls
		/// through the later checks and ends at the "Unknown emitter command" log.
		/// </summary>
		internal void LoadFromIniFile(IniFile iniFile, GameContent content)
		{
			FileName = iniFile.FileName;
			// The template is applied before any key, so keys in the section override it.
			TemplateByIniFile(iniFile, true);
			while (iniFile.NextLine(true))
			{
				// Lines that CheckParams handles are consumed here before any key matching.
				if (DataLoader.CheckParams(iniFile, content))
					continue;
				if (iniFile.ValueType == IniFileValueType.MainSection)
					break;
				// A mid-section template line copies over everything read so far, including
				// keyframe lists, so key order matters.
				if (iniFile.KeyEquals("template"))
				{
					TemplateByIniFile(iniFile, false);
					continue;
				}
				if (iniFile.KeyEquals("env"))
				{
					Environment = DataUtils.GetEnvironmentByString(iniFile.Value);
					continue;
				}
				if (iniFile.KeyEquals("atlas"))
				{
					// A missing atlas leaves Atlas null even if a template supplied one; the error
					// is only logged.
					Atlas = GameCore.GetSpriteAtlas(iniFile.Value, false);
					if (Atlas == null)
						iniFile.LogErr("Unable to find atlas '{0}'", iniFile.Value);
					continue;
				}

				if (iniFile.KeyEquals("blend"))
				{
					// 1 selects Additive, 2 selects Random, and any other number falls back to
					// Normal.
					if (iniFile.GetIntValue(0) == 1)
						BlendMode = BlendModeEnum.Additive;
					else if (iniFile.GetIntValue(0) == 2)
						BlendMode = BlendModeEnum.Random;
					else
						BlendMode = BlendModeEnum.Normal;
					continue;
				}
				int[] intValues;
				// One or two values, clamped to 0..255 before the byte cast. For example
				// "alpha=300" gives 255 for both ends, and "alpha=0,128" gives 0..128.
				if (iniFile.KeyEquals("alpha") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					if(intValues.Length > 1)
						SetAlpha((byte)Utils.Clamp(intValues[0], 0, 255), (byte)Utils.Clamp(intValues[1], 0, 255));
					else
						SetAlpha((byte)Utils.Clamp(intValues[0], 0, 255), (byte)Utils.Clamp(intValues[0], 0, 255));
					continue;
				}

				if (iniFile.KeyEquals("alpha_func") && iniFile.TryGetIntArray(2, out intValues))
				{
					// Both numbers are percent. "alpha_func=50,100" adds a keyframe at time 0.5
					// with alpha 1.0. If a template copied keyframes in, new ones are appended to
					// that list and sorted together after the loop.
					AddTimeFunctionAlpha(intValues[0] / 100f, intValues[1] / 100f);
					continue;
				}

				if (iniFile.KeyEquals("color_mode"))
				{
					ColorMode = DataUtils.GetColorModeByString(iniFile.Value);
					// An unrecognized name is replaced by Local so the emitter never keeps the
					// Unknown mode.
					if (ColorMode == ColorMode.Unknown)
					{
						ColorMode = ColorMode.Local;
						iniFile.LogErr("Unknown value '{0}'", iniFile.Value);
					}
					continue;
				}

				if (iniFile.KeyEquals("color_func") && iniFile.TryGetIntArray(4, out intValues))
				{
					// The time is percent, while R, G and B are taken as given.
					// "color_func=100,0,0,255" adds a keyframe at time 1.0.
					AddTimeFunctionRGB(intValues[0] / 100f, intValues[1], intValues[2], intValues[3]);
					continue;
				}

				if (iniFile.KeyEquals("count") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					// A single value sets a fixed count, so "count=3" becomes 3..3.
					if(intValues.Length == 2)
						SetCount(intValues[0], intValues[1]);
					else
						SetCount(intValues[0], intValues[0]);
					continue;
				}
				if (iniFile.KeyEquals("time_factor") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					TimeFactorMin = intValues[0] / 100f;
					if(intValues.Length > 1)
						TimeFactorMax = intValues[1] / 100f;
					else
						TimeFactorMax = TimeFactorMin;
					continue;
				}
				if (iniFile.KeyEquals("sort"))
				{
					// Any exception while reading the value is swallowed and SortMode keeps its
					// previous value.
					try
					{
						SortMode = (SortModeEnum)iniFile.GetIntValue(0);
					}
					catch
					{
					}
					continue;
				}
				
				if (iniFile.KeyEquals("delay") && iniFile.TryGetFloatRange(ref DelayRange))
				{
					// The file gives milliseconds; dividing the range converts to seconds, so
					// "delay=250" becomes 0.25.
					DelayRange = DelayRange / 1000f;
					continue;
				}
				if (iniFile.KeyEquals("begin_delay") && iniFile.TryGetFloatRange(ref BeginDelayRange))
				{
					BeginDelayRange = BeginDelayRange / 1000f;
					continue;
				}
				// Both anim_duration and anim_delay fill AnimDuration from milliseconds. They
				// differ only in IsAnimDurationAsDelay, which decides how the playback code reads
				// that value.
				if (iniFile.KeyEquals("anim_duration") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					if(intValues.Length > 1)
						AnimDuration = new FloatRange(intValues[0] / 1000f, intValues[1] / 1000f);
					else
						AnimDuration = new FloatRange(intValues[0] / 1000f, intValues[0] / 1000f);
					IsAnimDurationAsDelay = false;
					continue;
				}
				if (iniFile.KeyEquals("anim_delay") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					if (intValues.Length > 1)
						AnimDuration = new FloatRange(intValues[0] / 1000f, intValues[1] / 1000f);
					else
						AnimDuration = new FloatRange(intValues[0] / 1000f, intValues[0] / 1000f);
					IsAnimDurationAsDelay = true;
					continue;
				}

				if (iniFile.KeyEquals("anim_loop"))
				{
					IsLooped = iniFile.GetBoolValue(false);
					continue;
				}

				if (iniFile.KeyEquals("force") && iniFile.TryGetIntArray(2, 4, out intValues))
				{
					// Four values give separate start and end vectors. Any other accepted count
					// uses the first two for both ends, making the force fixed.
					if (intValues.Length == 4)
						ForceRange = new Vector2Range(intValues[0], intValues[1], intValues[2], intValues[3]);
					else
						ForceRange = new Vector2Range(intValues[0], intValues[1], intValues[0], intValues[1]);
					continue;
				}

				if (iniFile.KeyEquals("life_time") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					// Milliseconds to seconds: "life_time=500,1500" gives 0.5..1.5.
					if (intValues.Length > 1)
						SetLifeTime(intValues[0] / 1000f, intValues[1] / 1000f);
					else
						SetLifeTime(intValues[0] / 1000f, intValues[0] / 1000f);
					continue;
				}

				if (iniFile.KeyEquals("light_factor"))
				{
					// Percent, so "light_factor=25" gives 0.25.
					LightFactor = iniFile.GetIntValue(0) / 100f;
					continue;
				}

				if (iniFile.KeyEquals("offset") && iniFile.TryGetIntArray(2, 4, out intValues))
				{
					if (intValues.Length == 4)
						OffsetRange = new Vector2Range(intValues[0], intValues[1], intValues[2], intValues[3]);
					else
						OffsetRange = new Vector2Range(intValues[0], intValues[1], intValues[0], intValues[1]);
					continue;
				}

				if (iniFile.KeyEquals("offset_shape"))
				{
					// 1 selects Arc; any other value selects Rectangle.
					if (iniFile.GetIdIntValue(0) == 1)
						OffsetShape = ParticleEmitterShapeEnum.Arc;
					else
						OffsetShape = ParticleEmitterShapeEnum.Rectangle;
					continue;
				}

				if (iniFile.KeyEquals("angle") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					// Degrees in the file are stored as radians, which SaveToLines turns back into
					// whole degrees.
					if (intValues.Length > 1)
						SetRotation(Utils.DegToRad(intValues[0]), Utils.DegToRad(intValues[1]));
					else
						SetRotation(Utils.DegToRad(intValues[0]), Utils.DegToRad(intValues[0]));
					continue;
				}

				if (iniFile.KeyEquals("loop") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					if (intValues.Length > 1)
						SetLoopCount(intValues[0], intValues[1]);
					else
						SetLoopCount(intValues[0], intValues[0]);
					continue;
				}

				if (iniFile.KeyEquals("flip") && iniFile.TryGetIntArray(2, out intValues))
				{
					FlipHorizontal = intValues[0];
					FlipVertical = intValues[1];
					continue;
				}

				if (iniFile.KeyEquals("velocity_rotation"))
				{
					UseVelocityXToRotationDirection = iniFile.GetBoolValue(false);
					continue;
				}

				if (iniFile.KeyEquals("rotation_speed") && iniFile.TryGetIntArray(1, 2, out intValues))
				{
					if(intValues.Length > 1)
						SetRotationSpeed(Utils.DegToRad(intValues[0]), Utils.DegToRad(intValues[1]));
					else
						SetRotationSpeed(Utils.DegToRad(intValues[0]), Utils.DegToRad(intValues[0]));
					continue;
				}

				if (iniFile.KeyEquals("rotation_mode"))
				{
					// Recognized names map to a RotationMode. Anything else only logs and leaves
					// the current mode in place.
					if (iniFile.ValueEquals("velocity"))
						RotationMode = RotationMode.ByVelocity;
					else if (iniFile.ValueEquals("velocity_continual"))
						RotationMode = RotationMode.ByVelocityContinual;
					else if (iniFile.ValueEquals("parent"))
                        RotationMode = RotationMode.Parent;
                    else if (iniFile.ValueEquals("parent_velocity"))
                        RotationMode = RotationMode.ByParentVelocity;
                    else if (iniFile.ValueEquals("fixed"))
                        RotationMode = RotationMode.Fixed;
					else
						iniFile.LogErr("Wrong value");
					continue;
				}

				if (iniFile.KeyEquals("scale_mode"))
				{
					if (iniFile.ValueEquals("parent"))
						UseParentScale = true;
					else if (iniFile.ValueEquals("normal"))
						UseParentScale = false;
					else
						iniFile.LogErr("Unknown value '{0}'", iniFile.Value);
					continue;
				}

				if (iniFile.KeyEquals("scale") && iniFile.TryGetIntArray(1, 4, out intValues))
				{
					// Percent values. One value gives a uniform fixed scale. Four give separate X
					// and Y ranges and untie the axes. Two give a uniform range, so "scale=50,150"
					// spans 0.5..1.5 on both axes with SameScaleXY set.
					if (intValues.Length == 1)
					{
						ScaleRange = new Vector2Range(intValues[0] / 100f, intValues[0] / 100f, intValues[0] / 100f, intValues[0] / 100f);
						SameScaleXY = true;
					}
					else if(intValues.Length == 4)
					{
						ScaleRange = new Vector2Range(intValues[0] / 100f, intValues[1] / 100f, intValues[2] / 100f, intValues[3] / 100f);
						SameScaleXY = false;
					}
					else
					{
						ScaleRange = new Vector2Range(intValues[0] / 100f, intValues[0] / 100f, intValues[1] / 100f, intValues[1] / 100f);
						SameScaleXY = true;
					}
					continue;
				}

				if (iniFile.KeyEquals("scale_func") && iniFile.TryGetIntArray(2, 3, out intValues))
				{
					// Time and values are percent. With only two numbers the Y value copies X, so
					// "scale_func=100,0" ends at a zero scale on both axes.
					if (intValues.Length == 3)
						AddTimeFunctionScale(intValues[0] / 100f, intValues[1] / 100f, intValues[2] / 100f);
					else
						AddTimeFunctionScale(intValues[0] / 100f, intValues[1] / 100f, intValues[1] / 100f);
					continue;
				}

				if (iniFile.KeyEquals("speed_func") && iniFile.TryGetIntArray(2, 3, out intValues))
				{
					if (intValues.Length == 3)
						AddTimeFunctionVelocity(intValues[0] / 100f, intValues[1] / 100f, intValues[2] / 100f);
					else
						AddTimeFunctionVelocity(intValues[0] / 100f, intValues[1] / 100f, intValues[1] / 100f);
					continue;
				}

				if (iniFile.KeyEquals("transform_mode"))
				{
					// parent_position and parent_start both select ParentStart. Any other value
					// logs and resets the mode to World.
					if (iniFile.ValueEquals("parent"))
						TransformationMode = TransformationMode.Parent;
					else if (iniFile.ValueEquals("parent_position"))
                        TransformationMode = TransformationMode.ParentStart;
                    else if (iniFile.ValueEquals("parent_start"))
                        TransformationMode = TransformationMode.ParentStart;
                    else
					{
						iniFile.LogErr("Unknown transform_mode '{0}'", iniFile.Value);
						TransformationMode = TransformationMode.World;
					}
					continue;
				}

				if (iniFile.KeyEquals("velocity") && iniFile.TryGetIntArray(1, 4, out intValues))
				{
					// One value gives a fixed velocity on both axes, four give full X and Y
					// ranges, and two give from (a,a) to (b,b).
					if (intValues.Length == 1)
						VelocityRange = new Vector2Range(intValues[0], intValues[0], intValues[0], intValues[0]);
					else if (intValues.Length == 4)
						VelocityRange = new Vector2Range(intValues[0], intValues[1], intValues[2], intValues[3]);
					else
						VelocityRange = new Vector2Range(intValues[0], intValues[0], intValues[1], intValues[1]);
					continue;
				}

				if (iniFile.KeyEquals("parent_velocity"))
				{
					// Percent converted to a fraction, while the short "pvf" key stores the
					// fraction directly.
					ParentVelocityFactor = iniFile.GetFloatValue(0) / 100;
					continue;
				}


				if (iniFile.KeyEquals("velocity_mode"))
				{
					// Unrecognized names only log, so VelocityMode keeps whatever the constructor
					// or a template set.
					if (iniFile.ValueEquals("radial"))
						VelocityMode = VelocityMode.Radial;
					else if (iniFile.ValueEquals("parent_range"))
						VelocityMode = VelocityMode.ParentRange;
					else if (iniFile.ValueEquals("parent_radial"))
						VelocityMode = VelocityMode.ParentRadial;
					else if (iniFile.ValueEquals("parent_velocity"))
						VelocityMode = VelocityMode.ParentVelocity;
					else if (iniFile.ValueEquals("parent_velocity_angle"))
						VelocityMode = VelocityMode.ParentVelocityAngle;
					else if (iniFile.ValueEquals("range"))
						VelocityMode = VelocityMode.Range;
					else
						iniFile.LogErr($"Unknown velocity_mode = '{iniFile.Value}'");
					continue;
				}

				string[] stringArray;
				if (iniFile.KeyEquals("anim") && iniFile.TryGetStringArray(1, 99, out stringArray))
				{
					continue;
				}

				if (iniFile.KeyEquals("frame") && iniFile.TryGetIntArray(1, 999, out intValues))
				{
					// Takes the parsed array as is, replacing any frames copied from a template.
					FrameArray = intValues;
					continue;
				}

				if (iniFile.KeyEquals("strip"))
				{
					// Any value other than the literal "0" turns strip rendering on.
					if (iniFile.ValueEquals("0"))
						IsStripLine = false;
					else
						IsStripLine = true;
					continue;
				}

				if (iniFile.KeyEquals("strip_flow"))
				{
					// Both flow speeds are percent, so "strip_flow=50" gives 0.5.
					StripTextureFlowSpeed1 = iniFile.GetFloatValue(0) / 100;
					continue;
				}
				if (iniFile.KeyEquals("strip_flow_2"))
				{
					StripTextureFlowSpeed2 = iniFile.GetIntValue(0) / 100f;
					continue;
				}
				if (iniFile.KeyEquals("strip_frame_2"))
				{
					StripFrame2 = iniFile.GetIntValue(0);
					continue;
				}

				if (iniFile.KeyEquals("blend_factor"))
				{
					// Percent clamped to 0..1, so "blend_factor=150" gives 1.
					BlendFactor = MathHelper.Clamp(iniFile.GetFloatValue(0) / 100, 0, 1);
					continue;
				}

				if (iniFile.KeyEquals("strip_blend_2"))
				{
					if (iniFile.GetIntValue(0) == 1)
						StripBlendMode2 = BlendModeEnum.Additive;
					else
						StripBlendMode2 = BlendModeEnum.Normal;
					continue;
				}

				if (iniFile.KeyEquals("destroy_on_left"))
				{
					DestroyOnLeftEdge = iniFile.GetBoolValue(false);
					continue;
				}

				if (iniFile.KeyEquals("destroy_mode"))
				{
					// The number is cast to the enum directly, with no range check.
					DestroyMode = (ParticleDestroyModeEnum)iniFile.GetIntValue(0);
					continue;
				}

				if (iniFile.KeyEquals("prewarm") && iniFile.TryGetIntArray(2, out intValues))
				{
					PrewarmRepeatCount = intValues[0];
					// The first value is a repeat count, and the second is milliseconds converted
					// to seconds.
					PrewarmTime = intValues[1] / 1000f;
					continue;
				}

				// Reached only when no key above matched and consumed the line.
				iniFile.LogErr("Unknown emitter command");
			}
			// The *_func keys appended keyframes in file order. These calls sort them and compute
			// durations and deltas once all lines have been read.
			BuildTimeFunctionFloat(ref TimeFunctionAlphaList);
			BuildTimeFunctionVector2(ref TimeFunctionScaleList);
			BuildTimeFunctionVector2(ref TimeFunctionVelocityList);
			BuildTimeFunctionColor(ref TimeFunctionColorList);
		}

		/// <summary>
		/// Sorts keyframes by start time and fills each one's Duration and DeltaValue toward the
		/// next keyframe. The last keyframe holds its value until time 1. The walk runs backwards
		/// so RemoveAt never shifts entries not yet visited. A keyframe whose time is negative, or
		/// not below the next one's time, is dropped. Example: (0,0),(0.5,1),(1,0.2) gives
		/// durations 0.5, 0.5, 0 and deltas 1, -0.8, 0. An empty list becomes null.
		/// </summary>
		public static void BuildTimeFunctionFloat(ref List<TimeFunctionFloat> tfList)
		{
			if (tfList == null)
				return;

			// OrderBy keeps equal times in file order, so for a duplicate time the later keyframe
			// survives and the earlier one is removed below.
			tfList = tfList.OrderBy(tf => tf.StartTime).ToList();
			for (int i = tfList.Count - 1; i >= 0; i--)
			{
				var tf = tfList[i];
				// The sorted copy is a new list, so MyList must be reset to it here.
				tf.MyList = tfList;
				if (i == tfList.Count - 1)
				{
					tf.Duration = 1 - tf.StartTime;
					tf.DeltaValue = 0;
				}
				else if (tf.StartTime >= tfList[i + 1].StartTime ||
					tf.StartTime < 0)
					tfList.RemoveAt(i);
				else
				{
					tf.Duration = tfList[i+1].StartTime - tf.StartTime;
					tf.DeltaValue = tfList[i + 1].StartValue - tf.StartValue;
				}
			}
			if (tfList.Count < 1)
				tfList = null;
		}

		/// <summary>
		/// Same sort, prune and delta pass as the float version, with Vector2 values. The last
		/// keyframe gets a zero delta so it holds its value until time 1.
		/// </summary>
		public static void BuildTimeFunctionVector2(ref List<TimeFunctionVector2> tfList)
		{
			if (tfList == null)
				return;

			tfList = tfList.OrderBy(tf => tf.StartTime).ToList();
			for (int i = tfList.Count - 1; i >= 0; i--)
			{
				var tf = tfList[i];
				tf.MyList = tfList;
				if (i == tfList.Count - 1)
				{
					tf.Duration = 1 - tf.StartTime;
					tf.DeltaValue = Vector2.Zero;
				}
				else if (tf.StartTime >= tfList[i + 1].StartTime ||
					tf.StartTime < 0)
					tfList.RemoveAt(i);
				else
				{
					tf.Duration = tfList[i + 1].StartTime - tf.StartTime;
					tf.DeltaValue = tfList[i + 1].StartValue - tf.StartValue;
				}
			}
			if (tfList.Count < 1)
				tfList = null;
		}

		/// <summary>
		/// Same pass with per-channel integer deltas. Keyframes (0: 255,0,0) and (1: 0,0,255) give
		/// the first keyframe duration 1, DeltaR -255, DeltaG 0 and DeltaB 255.
		/// </summary>
		public static void BuildTimeFunctionColor(ref List<TimeFunctionColor> tfList)
		{
			if (tfList == null)
				return;

			tfList = tfList.OrderBy(tf => tf.StartTime).ToList();
			for (int i = tfList.Count - 1; i >= 0; i--)
			{
				var tf = tfList[i];
				tf.MyList = tfList;
				if (i == tfList.Count - 1)
				{
					tf.Duration = 1 - tf.StartTime;
					tf.DeltaR = tf.DeltaG = tf.DeltaB = 0;
				}
				else if (tf.StartTime >= tfList[i + 1].StartTime ||
					tf.StartTime < 0)
					tfList.RemoveAt(i);
				else
				{
					tf.Duration = tfList[i + 1].StartTime - tf.StartTime;
					tf.DeltaR = tfList[i + 1].StartR - tf.StartR;
					tf.DeltaG = tfList[i + 1].StartG - tf.StartG;
					tf.DeltaB = tfList[i + 1].StartB - tf.StartB;
				}
			}
			if (tfList.Count < 1)
				tfList = null;
		}

		/// <summary>
		/// Parses the short-key layout that SaveToLines writes. Most values are already in final
		/// units (seconds, fractions, scale factors); only rotation is in degrees and the light
		/// factor in percent. Unlike the long loader, each keyframe key replaces its whole list and
		/// builds it at once. AfterLoad then guarantees a frame array.
		/// </summary>
		internal void LoadFromIniFileEmt(IniFile iniFile, GameContent content)
		{
			FileName = iniFile.FileName;
			TemplateByIniFile(iniFile, true);
			while (iniFile.NextLine(true))
			{
				if (DataLoader.CheckParams(iniFile, content))
					continue;
				if (iniFile.ValueType == IniFileValueType.MainSection)
					break;
				int[] intValues;
				if (iniFile.KeyEquals("frm") && iniFile.TryGetIntArray(1, 999, out intValues))
				{
					FrameArray = intValues;
					continue;
				}
				if (iniFile.KeyEquals("env"))
				{
					Environment = DataUtils.GetEnvironmentByString(iniFile.Value);
					continue;
				}
				if (iniFile.KeyEquals("atl"))
				{
					Atlas = GameCore.GetSpriteAtlas(iniFile.Value, false);
					if (Atlas == null)
						iniFile.LogErr("Unable to find atlas '{0}'", iniFile.Value);
					continue;
				}

				float[] floatValues;
				if (iniFile.KeyEquals("lft") && iniFile.TryGetFloatArray(2, out floatValues))
				{
					// The float array itself is handed to FloatRange; the key expects exactly two
					// values.
					LifeTimeRange = new FloatRange(floatValues);
					continue;
				}

				if (iniFile.KeyEquals("cnt") && iniFile.TryGetFloatArray(6, out floatValues))
				{
					// Packs the count range, the delay range in seconds and the loop count range
					// into one line of six numbers, read back in the same order SaveToLines writes
					// them.
					CountRange = new IntRange((int)floatValues[0], (int)floatValues[1]);
					DelayRange = new FloatRange(floatValues[2], floatValues[3]);
					LoopCountRange = new IntRange((int)floatValues[4], (int)floatValues[5]);
					continue;
				}

				if (iniFile.KeyEquals("bdl") && iniFile.TryGetFloatArray(2, out floatValues))
				{
					BeginDelayRange = new FloatRange(floatValues[0], floatValues[1]);
					continue;
				}

				// Holds horizontal flip, vertical flip and sort mode. If the cast throws, the sort
				// mode falls back to AsLast.
				if (iniFile.KeyEquals("flp") && iniFile.TryGetIntArray(3, out intValues))
				{
					FlipHorizontal = intValues[0];
					FlipVertical = intValues[1];
					try
					{
						SortMode = (SortModeEnum)intValues[2];
					}
					catch
					{
						SortMode = SortModeEnum.AsLast;
					}
					continue;
				}

				if (iniFile.KeyEquals("vel") && iniFile.TryGetIntArray(5, out intValues))
				{
					try
					{
						// The first number is the VelocityMode as an int; the other four are
						// FromX, FromY, ToX, ToY.
						VelocityMode = (VelocityMode)intValues[0];
					}
					catch
					{
						VelocityMode = VelocityMode.Range;
					}
					VelocityRange = new Vector2Range(intValues[1], intValues[2], intValues[3], intValues[4]);
					continue;
				}

				if (iniFile.KeyEquals("pvf"))
				{
					// Stored as the final factor, with no percent conversion.
					ParentVelocityFactor = iniFile.GetFloatValue(0);
					continue;
				}

				if (iniFile.KeyEquals("spc"))
				{
					try
					{
						Space = (ParticleSpace)iniFile.GetIntValue(0);
					}
					catch
					{
					}
					continue;
				}

				if (iniFile.KeyEquals("frc") && iniFile.TryGetIntArray(4, out intValues))
				{
					ForceRange = new Vector2Range(intValues[0], intValues[1], intValues[2], intValues[3]);
					continue;
				}

				// The mode comes as an int, followed by two angle bounds and two speed bounds in
				// degrees, all converted to radians.
				if (iniFile.KeyEquals("rot") && iniFile.TryGetIntArray(5, out intValues))
				{
					try
					{
						RotationMode = (RotationMode)intValues[0];
					}
					catch
					{
						RotationMode = RotationMode.Fixed;
					}
					RotationRange = new FloatRange(Utils.DegToRad(intValues[1]), Utils.DegToRad(intValues[2]));
					RotationSpeedRange = new FloatRange(Utils.DegToRad(intValues[3]), Utils.DegToRad(intValues[4]));
					continue;
				}

				if (iniFile.KeyEquals("uvr"))
				{
					UseVelocityXToRotationDirection = iniFile.GetBoolValue(false);
					continue;
				}

				if (iniFile.KeyEquals("dst") && iniFile.TryGetIntArray(2, out intValues))
				{
					// Any non-zero first value turns on destroy at the left edge; the second value
					// is the destroy mode.
					DestroyOnLeftEdge = intValues[0] == 0 ? false : true;
					DestroyMode = (ParticleDestroyModeEnum)intValues[1];
					continue;
				}

				if (iniFile.KeyEquals("off") && iniFile.TryGetIntArray(6, out intValues))
				{
					// Holds the transform mode, the offset shape (1 is Arc) and then the four
					// offset range values.
					TransformationMode = (TransformationMode)intValues[0];
					try
					{
						OffsetShape = (ParticleEmitterShapeEnum)intValues[1];
					}
					catch
					{
						OffsetShape = ParticleEmitterShapeEnum.Rectangle;
					}
					OffsetRange = new Vector2Range(intValues[2], intValues[3], intValues[4], intValues[5]);
					continue;
				}

				if (iniFile.KeyEquals("spr") && iniFile.TryGetIntArray(2, out intValues))
				{
					SpreadModeX = intValues[0];
					SpreadModeY = intValues[1];
					continue;
				}

				if (iniFile.KeyEquals("scl") && iniFile.TryGetFloatArray(3, 5, out floatValues))
				{
					// The first value is the parent-scale flag. Three values in total mean a tied
					// X/Y range of from..to. Five mean separate FromX, FromY, ToX, ToY.
					UseParentScale = floatValues[0] == 0 ? false : true;
					if (floatValues.Length == 3)
					{
						SameScaleXY = true;
						ScaleRange = new Vector2Range(floatValues[1], floatValues[1], floatValues[2], floatValues[2]);
					}
					else
					{
						SameScaleXY = false;
						ScaleRange = new Vector2Range(floatValues[1], floatValues[2], floatValues[3], floatValues[4]);
					}
					continue;
				}

				if (iniFile.KeyEquals("clm") && iniFile.TryGetIntArray(4, out intValues))
				{
					try
					{
						// ColorMode as an int, then start alpha min and max, then the light factor
						// in percent (25 gives 0.25).
						ColorMode = (ColorMode)intValues[0];
					}
					catch
					{
						ColorMode = ColorMode.Local;
					}
					StartAlphaRange = new IntRange(intValues[1], intValues[2]);
					LightFactor = intValues[3] / 100f;
					continue;
				}

				if (iniFile.KeyEquals("blm") && iniFile.TryGetFloatArray(2, out floatValues))
				{
					try
					{
						// The blend mode is read as a float and truncated to an int; the blend
						// factor is stored as given.
						BlendMode = (BlendModeEnum)(int)floatValues[0];
					}
					catch
					{
						BlendMode = BlendModeEnum.Normal;
					}
					BlendFactor = floatValues[1];
					continue;
				}

				if (iniFile.KeyEquals("prw") && iniFile.TryGetFloatArray(2, out floatValues))
				{
					PrewarmRepeatCount = (int)floatValues[0];
					PrewarmTime = floatValues[1];
					continue;
				}

				if (iniFile.KeyEquals("str") && iniFile.TryGetFloatArray(5, out floatValues))
				{
					// Holds both flow speeds, the second frame, the second blend mode and the
					// last-zero-alpha flag. The key's presence alone enables strip rendering.
					StripTextureFlowSpeed1 = floatValues[0];
					StripTextureFlowSpeed2 = floatValues[1];
					StripFrame2 = (int)floatValues[2];
					StripBlendMode2 = (BlendModeEnum)(int)floatValues[3];
					StripLastZeroAlpha = floatValues[4] == 0 ? false : true;
					IsStripLine = true;
					continue;
				}

				if (iniFile.KeyEquals("adr") && iniFile.TryGetFloatArray(3, out floatValues))
				{
					// AnimDuration in seconds, and a flag choosing whether it is used as a delay.
					AnimDuration = new FloatRange(floatValues[0], floatValues[1]);
					IsAnimDurationAsDelay = floatValues[2] == 0 ? false : true;
					continue;
				}

				if (iniFile.KeyEquals("com"))
				{
					CompensateLevelScrollingMode = (CompensateScrollingModeEnum)iniFile.GetIntValue(0);
					continue;
				}

				if (iniFile.KeyEquals("a_f") && iniFile.TryGetFloatArray(2, 999, out floatValues))
				{
					// Flat time,value pairs. "a_f=0,1, 1,0" makes keyframes (0,1) and (1,0). They
					// replace any template list and are built at once.
					TimeFunctionAlphaList = new List<TimeFunctionFloat>(floatValues.Length / 2);
					for (int i = 0; i < floatValues.Length; i += 2)
					{
						var tf = new TimeFunctionFloat();
						tf.StartTime = floatValues[i];
						tf.StartValue = floatValues[i + 1];
						tf.MyList = TimeFunctionAlphaList;
						TimeFunctionAlphaList.Add(tf);
					}
					BuildTimeFunctionFloat(ref TimeFunctionAlphaList);
					continue;
				}
				if (iniFile.KeyEquals("s_f") && iniFile.TryGetFloatArray(3, 999, out floatValues))
				{
					// Flat time,x,y triples for scale; velocity below uses the same layout.
					TimeFunctionScaleList = new List<TimeFunctionVector2>(floatValues.Length / 3);
					for (int i = 0; i < floatValues.Length; i += 3)
					{
						var tf = new TimeFunctionVector2();
						tf.StartTime = floatValues[i];
						tf.StartValue = new Vector2(floatValues[i + 1], floatValues[i + 2]);
						tf.MyList = TimeFunctionScaleList;
						TimeFunctionScaleList.Add(tf);
					}
					BuildTimeFunctionVector2(ref TimeFunctionScaleList);
					continue;
				}
				if (iniFile.KeyEquals("v_f") && iniFile.TryGetFloatArray(3, 999, out floatValues))
				{
					TimeFunctionVelocityList = new List<TimeFunctionVector2>(floatValues.Length / 3);
					for (int i = 0; i < floatValues.Length; i += 3)
					{
						var tf = new TimeFunctionVector2();
						tf.StartTime = floatValues[i];
						tf.StartValue = new Vector2(floatValues[i + 1], floatValues[i + 2]);
						tf.MyList = TimeFunctionVelocityList;
						TimeFunctionVelocityList.Add(tf);
					}
					BuildTimeFunctionVector2(ref TimeFunctionVelocityList);
					continue;
				}
				if (iniFile.KeyEquals("c_f") && iniFile.TryGetFloatArray(4, 999, out floatValues))
				{
					// Flat time,r,g,b quadruples, with channels truncated to ints.
					TimeFunctionColorList = new List<TimeFunctionColor>(floatValues.Length / 4);
					for (int i = 0; i < floatValues.Length; i += 4)
					{
						var tf = new TimeFunctionColor();
						tf.StartTime = floatValues[i];
						tf.StartR = (int)floatValues[i + 1];
						tf.StartG = (int)floatValues[i + 2];
						tf.StartB = (int)floatValues[i + 3];
						tf.MyList = TimeFunctionColorList;
						TimeFunctionColorList.Add(tf);
					}
					BuildTimeFunctionColor(ref TimeFunctionColorList);
					continue;
				}

				iniFile.LogErr("Unknown param");
			}
			AfterLoad();
		}

		/// <summary>
		/// Guarantees at least one frame (index 0) so later code can index FrameArray after a
		/// short-layout load.
		/// </summary>
		private void AfterLoad()
		{
			if (FrameArray == null)
				FrameArray = new int[1];
		}

		/// <summary>
		/// Produces the short-key section text that LoadFromIniFileEmt reads, in the same units.
		/// Lines for optional settings are left out when they hold zero or default values, so those
		/// keep whatever the constructor or a template gives on reload. A trailing empty line
		/// separates this section from the next.
		/// </summary>
		public List<string> SaveToLines()
		{
			var list = new List<string>();
			list.Add($"[emt={Id}]");
			if (Atlas != null)
				list.Add($"\tatl={Atlas.Id}");
			if (FrameArray != null && FrameArray.Length > 0)
			{
				int i = 0;
				// A lone frame 0 is the AfterLoad default and is not written.
				if (FrameArray.Length > 1 || FrameArray[0] != 0)
				{
					string s = "\tfrm=";
					foreach (var frame in FrameArray)
					{
						if (i > 0)
							s += ",";
						s += frame;
						i++;
					}
					list.Add(s);
				}
			}
			list.Add($"\tspc={(int)Space}");
			// FormatFloat4 is applied to every fractional value; integer ranges are written as
			// they are.
			list.Add($"\tlft={Utils.FormatFloat4(LifeTimeRange.From)},{Utils.FormatFloat4(LifeTimeRange.To)}");
			list.Add($"\tcnt={CountRange.From},{CountRange.To},{Utils.FormatFloat4(DelayRange.From)},{Utils.FormatFloat4(DelayRange.To)},{LoopCountRange.From},{LoopCountRange.To}");
			if (!BeginDelayRange.IsZero)
				list.Add($"\tbdl={Utils.FormatFloat4(BeginDelayRange.From)},{Utils.FormatFloat4(BeginDelayRange.To)}");
			list.Add($"\tflp={FlipHorizontal},{FlipVertical},{(int)SortMode}");
			list.Add($"\tvel={(int)VelocityMode},{VelocityRange.FromX},{VelocityRange.FromY},{VelocityRange.ToX},{VelocityRange.ToY}");
			if (ParentVelocityFactor != 0)
				list.Add($"\tpvf={Utils.FormatFloat4(ParentVelocityFactor)}");
			if (!ForceRange.IsZero)
				list.Add($"\tfrc={(int)ForceRange.FromX},{(int)ForceRange.FromY},{(int)ForceRange.ToX},{(int)ForceRange.ToY}");
			// Radians become whole degrees by truncation. For example 0.5 rad (about 28.6 degrees)
			// is saved as 28.
			list.Add($"\trot={(int)RotationMode},{(int)Utils.RadToDeg(RotationRange.From)},{(int)Utils.RadToDeg(RotationRange.To)},{(int)Utils.RadToDeg(RotationSpeedRange.From)},{(int)Utils.RadToDeg(RotationSpeedRange.To)}");
			if (UseVelocityXToRotationDirection)
				list.Add("\tuvr=1");
			list.Add($"\toff={(int)TransformationMode},{(OffsetShape == ParticleEmitterShapeEnum.Arc ? 1 : 0)},{OffsetRange.FromX},{OffsetRange.FromY},{OffsetRange.ToX},{OffsetRange.ToY}");
			if(SpreadModeX != 0 || SpreadModeY != 0)
				list.Add($"\tspr={SpreadModeX},{SpreadModeY}");
			if (SameScaleXY)
				list.Add($"\tscl={(UseParentScale ? 1 : 0)},{Utils.FormatFloat4(ScaleRange.FromX)},{Utils.FormatFloat4(ScaleRange.ToX)}");
			else
				list.Add($"\tscl={(UseParentScale ? 1 : 0)},{Utils.FormatFloat4(ScaleRange.FromX)},{Utils.FormatFloat4(ScaleRange.FromY)},{Utils.FormatFloat4(ScaleRange.ToX)},{Utils.FormatFloat4(ScaleRange.ToY)}");
			// The light factor goes back to percent and is truncated: 0.255 is written as 25.
			list.Add($"\tclm={(int)ColorMode},{StartAlphaRange.From},{StartAlphaRange.To},{(int)(LightFactor * 100)}");
			list.Add($"\tblm={(int)BlendMode},{Utils.FormatFloat4(BlendFactor)}");
			if (DestroyOnLeftEdge || DestroyMode != ParticleDestroyModeEnum.None)
				list.Add($"\tdst={(DestroyOnLeftEdge ? 1 : 0)},{(int)DestroyMode}");
			if (PrewarmRepeatCount > 0 || PrewarmTime > 0)
				list.Add($"\tprw={PrewarmRepeatCount},{Utils.FormatFloat4(PrewarmTime)}");
			if (IsStripLine)
				list.Add($"\tstr={Utils.FormatFloat4(StripTextureFlowSpeed1)},{Utils.FormatFloat4(StripTextureFlowSpeed2)},{StripFrame2},{(int)StripBlendMode2},{(StripLastZeroAlpha ? 1 : 0)}");
			if(!AnimDuration.IsZero)
				list.Add($"\tadr={Utils.FormatFloat4(AnimDuration.From)},{Utils.FormatFloat4(AnimDuration.To)},{(IsAnimDurationAsDelay ? 1 : 0)}");
			if (CompensateLevelScrollingMode != CompensateScrollingModeEnum.Never)
				list.Add($"\tcom={(int)CompensateLevelScrollingMode}");
			if(!Utils.IsNullOrEmpty(TimeFunctionAlphaList))
			{
				string s = "\ta_f=";
				// Keyframes are joined with ", " and their fields with ",", matching the flat
				// arrays the loader splits into pairs. The other lists below follow the same
				// pattern.
				for (int i = 0; i < TimeFunctionAlphaList.Count; i++)
				{
					if (i > 0)
						s += ", ";
					s += $"{Utils.FormatFloat4(TimeFunctionAlphaList[i].StartTime)},{Utils.FormatFloat4(TimeFunctionAlphaList[i].StartValue)}";
				}
				list.Add(s);
			}
			if (!Utils.IsNullOrEmpty(TimeFunctionScaleList))
			{
				string s = "\ts_f=";
				for (int i = 0; i < TimeFunctionScaleList.Count; i++)
				{
					if (i > 0)
						s += ", ";
					s += $"{Utils.FormatFloat4(TimeFunctionScaleList[i].StartTime)},{Utils.FormatFloat4(TimeFunctionScaleList[i].StartValue.X)},{Utils.FormatFloat4(TimeFunctionScaleList[i].StartValue.Y)}";
				}
				list.Add(s);
			}

			if (!Utils.IsNullOrEmpty(TimeFunctionVelocityList))
			{
				string s = "\tv_f=";
				for (int i = 0; i < TimeFunctionVelocityList.Count; i++)
				{
					if (i > 0)
						s += ", ";
					s += $"{Utils.FormatFloat4(TimeFunctionVelocityList[i].StartTime)},{Utils.FormatFloat4(TimeFunctionVelocityList[i].StartValue.X)},{Utils.FormatFloat4(TimeFunctionVelocityList[i].StartValue.Y)}";
				}
				list.Add(s);
			}

			if (!Utils.IsNullOrEmpty(TimeFunctionColorList))
			{
				string s = "\tc_f=";
				for (int i = 0; i < TimeFunctionColorList.Count; i++)
				{
					if (i > 0)
						s += ", ";
					s += $"{Utils.FormatFloat4(TimeFunctionColorList[i].StartTime)},{TimeFunctionColorList[i].StartR},{TimeFunctionColorList[i].StartG},{TimeFunctionColorList[i].StartB}";
				}
				list.Add(s);
			}

			list.Add("");
			return list;
		}

		/// <summary>
		/// Rewrites the section for this Id in FileName. Either an "emitter" or an "emt" header is
		/// matched, so a long-layout section is replaced by the short layout.
		/// </summary>
		public void Save()
		{
			using (var file = IniFile.OpenFromContent(FileName))
			{
				file.ReplaceMainSection(new string[] { "emitter", "emt" }, null, Id, SaveToLines());
				file.SaveToFile(FileName);
			}
		}

		public override string ToString()
		{
			return Id;
		}
	}
}
