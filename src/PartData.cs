/*
 * Holds the loaded definition of a game part as a tree of PartData nodes, each carrying named
 * states, behaviors, physics shapes, Spine links and destroy rules. LoadFromIniFile reads an ini
 * file line by line. It creates or revisits child nodes, applies templates through CopyValuesFrom,
 * and writes each setting into the current node or into selected PartState entries. After loading,
 * Init is meant to run on the root: it resolves atlas, Spine, bone and emitter references by id,
 * fills derived values such as Score and FxRect, then sorts and initialises the children.
 * ParentData links and ChildList entries are kept in step by AddChild, SetChild and the copy
 * methods, and the lookup helpers walk those links up and down.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Spine;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;
using SyreVel.Script;

namespace SyreVel
{
	/// <summary>
	/// Fields are public and written directly by the loader. A field that is never set keeps its
	/// initialiser value, or the value given by the id constructor.
	/// </summary>
	public class PartData
	{
		public string Id;
		public GameContent MyContent;
		public PartData RootPart;
		public string DefaultStateName;
		public string InitStateId;
		public string TeplateId;
		public string FileName;
		public FloatRange LifeTime;
		public string SpineDataId;
		public long MaxHP;
		public long Damage;
		public bool UseDamageFactor;
		public float HPMainPercentage;
		public int SoundUpdateMode;
		public int LightOrShadow;
		public bool IsSharedOnSwitch;
		public bool IgnoreShock;
		public bool IgnoreParentState;
		public bool IgnoreParentHitEffect;
		public bool IsTargetPart;
		public bool IsAlwaysInStats;
		public int MinLOD;
		public bool ShowDebugInfo;
		public Vector2 DebugOffset;
		public string HitPartId;
		public IntRange DifficultyRange;
		public float LightFactor;
		public Vector2 TargetOffset;
		public HashSet<string> ListedStateSet;
		public string EditorStateId;
		public int RemconLevel;
		/// <summary>
		/// Backing field for EditorName; while it is null the getter returns Id instead.
		/// </summary>
		string _editorName;
		public int EditorSet;
		public int EditorGizmo;
		public Rectangle VisibilityRect;
		public Rectangle FrameRect;
		public Rectangle FxRect;
		public OutOfFrame DestroyOutOfLevel;
		public int AutolinkMode;
		public PolygonData PolygonData;
		public List<BehaviorData> BehaviorDataList;
		public int PhysType;
		public float PhysRestitution;
		public float PhysLinearDamping;
		public float PhysAngularDamping;
		public List<Vector4> PhysRectangleList;
		public List<Vector3> PhysCircleList;
		public List<float[]> PhysPolygonList;
		public bool PhysFixedRotation;
		public bool PhysFixedScale;
		public bool PhysIsSensor;
		public bool PhysEvent;
		public bool PhysOnActivate;
		public bool IgnoreWater;
		public bool UsePhysData;
		public Vector2 PhysLocalCenter;
		public bool IsMovable;
		public bool IsBullet;
		public bool IsDestroyOnKillDefined;
		public bool DestroyOnCollision;
		public bool DestroyOutOfAction;
		public bool MoveOnKill;
		public int DestroyOnPathEndMode;
		public ActiveModeEnum ActiveMode;
		public string SkinId;
		public string SpineBoneId;
		public BoneData SpineBoneData;
		public int SpineTrack;
		public string EmitterDataId;
		public ParticleEmitterData EmitterData;
		public float HitEffectFactor;
		public ColorMode PartColorMode;
		public SpineData SpineData;
		/// <summary>
		/// Every entry added in this class is keyed by the lowercased state id (ToLowerLazy), while
		/// FindPartState matches on the PartState's own Id rather than on the key.
		/// </summary>
		public Dictionary<string, PartState> PartStates;
		public PartData ParentData;
		/// <summary>
		/// Init reorders this list by the ZOrder of each child's default state before initialising
		/// the children.
		/// </summary>
		public List<PartData> ChildList;
		public bool DetachOnParentDestroy;
		public bool IsRotationFixed;
		/// <summary>
		/// Created lazily by InitBehaviorData and keyed by the composed event name; it stays null
		/// when no behavior type exposes path events.
		/// </summary>
		public Dictionary<string, BehaviorEventType> AvailableEventTypes;

		/// <summary>
		/// Becomes true only as the last step of Init, so it stays false if Init throws partway
		/// through.
		/// </summary>
		public bool IsInitialised { get; private set; }

		public string EditorName
		{
			get
			{
				if (_editorName == null)
				{
					return Id;
				}
				return _editorName;
			}
			set
			{
				_editorName = value;
			}
		}

		/// <summary>
		/// Prefers the state stored under the key "idle" and falls back to the first value the
		/// dictionary enumerates; with no states at all, First throws from inside the catch and the
		/// exception reaches the caller.
		/// </summary>
		public PartState DefaultPartState
		{
			get
			{
				try
				{
					return PartStates["idle"];
				}
				catch
				{
					return PartStates.Values.First();
				}
			}
		}



		public PhysClass PhysClass = PhysClass.Undefined;
		public TargetClass TargetClass = TargetClass.Undefined;
		public float PathSpeed = 100;
		public float PathFront = -MathHelper.PiOver2;
		public PathFollowModeEnum PathFollowMode = PathFollowModeEnum.FreeRotation;
		public int Hardness = 3;
		public int DefaultLayerNumber = 1;
		/// <summary>
		/// Holds -999 until a beh_angle line stores a radian angle here.
		/// </summary>
		public float BehaviorRotation = -999;
		public bool PlaySoundInEditor = true;
		public bool DoLinkedListCheck = true;
		public DamageTypeEnum DamageType = DamageTypeEnum.Collision;
		public bool HitOnCollision = true;
		/// <summary>
		/// Stays -1 until a skip_expired line gives an explicit value.
		/// </summary>
		public int SkipExpired = -1;
		public float FxMass = 250;
		public float RemconHackSpeedFactor = 1;
		public Color EditorColor = Color.White;
		public OutOfFrame DestroyOutOfView = OutOfFrame.Undefined;
		public BlendModeEnum BlendMode = BlendModeEnum.Default;
		/// <summary>
		/// Any negative value, including this initial one, makes Init derive the score from MaxHP;
		/// an explicit score line of 0 or more is kept.
		/// </summary>
		public int Score = -9999;
		public float PhysMass = 1;
		public float PhysFriction = 0.5f;
		public float PhysGravityScale = 1;
		/// <summary>
		/// Three-valued: -1 means not set, while phys_on_collision stores 0 for the text "0" and 1
		/// for anything else.
		/// </summary>
		public int PhysOnCollisionEnabled = -1;
		public bool PhysSleepingAllowed = true;
		public bool DestroyOnKill = true;
		public bool KillChildren = true;
		public ParticleSpace EmitterParticleSpace = ParticleSpace.Undefined;
		public bool KillWithParent = true;

		/// <summary>
		/// Leaves ChildList and PartStates null, so AddChild, FindChild and DefaultPartState would
		/// throw on an instance built this way.
		/// </summary>
		private PartData()
		{

		}

		/// <summary>
		/// Every node built through this constructor starts with an empty child list and an "idle"
		/// state, which InitStateId also names.
		/// </summary>
		public PartData(string id)
		{
			Id = id;
			ChildList = new List<PartData>();
			DefaultStateName = null;
			CreatePartState("idle");

			// A lifetime of float.MaxValue combined with the 0..999 difficulty range acts as the
			// default when the ini file gives neither.
			LifeTime = new FloatRange(float.MaxValue);
			DifficultyRange = new IntRange(0, 999);
			LightFactor = 1;
			PhysEvent = true;
			InitStateId = "idle";
		}

		/// <summary>
		/// Copies settings from partData onto this node. Lists, sets, polygon data, behaviors and
		/// child parts are rebuilt as new collections, while references such as SpineData,
		/// EmitterData, SpineBoneData and ParentData are assigned directly. With mergeStates true
		/// and existing states present, states with the same Id are combined through MergeCopy
		/// instead of replaced.
		/// </summary>
		public void CopyValuesFrom(PartData partData, bool mergeStates = false)
		{
			DefaultStateName = partData.DefaultStateName;

			LightOrShadow = partData.LightOrShadow;
			InitStateId = partData.InitStateId;

			LifeTime = partData.LifeTime;
			PhysClass = partData.PhysClass;
			TargetClass = partData.TargetClass;
			MaxHP = partData.MaxHP;
			HPMainPercentage = partData.HPMainPercentage;
			Damage = partData.Damage;
			DamageType = partData.DamageType;
			UseDamageFactor = partData.UseDamageFactor;
			Hardness = partData.Hardness;
			DefaultLayerNumber = partData.DefaultLayerNumber;
			BehaviorRotation = partData.BehaviorRotation;
			HitOnCollision = partData.HitOnCollision;
			HitEffectFactor = partData.HitEffectFactor;
			LightFactor = partData.LightFactor;
			FxMass = partData.FxMass;
			PathSpeed = partData.PathSpeed;
			PathFront = partData.PathFront;
			PathFollowMode = partData.PathFollowMode;
			PartColorMode = partData.PartColorMode;
			Score = partData.Score;
			AutolinkMode = partData.AutolinkMode;
			TargetOffset = partData.TargetOffset;
			IsSharedOnSwitch = partData.IsSharedOnSwitch;
			IsTargetPart = partData.IsTargetPart;
			IsAlwaysInStats = partData.IsAlwaysInStats;
			MinLOD = partData.MinLOD;
			SoundUpdateMode = partData.SoundUpdateMode;
			PlaySoundInEditor = partData.PlaySoundInEditor;
			DoLinkedListCheck = partData.DoLinkedListCheck;
			IgnoreShock = partData.IgnoreShock;
			IgnoreParentState = partData.IgnoreParentState;
			IgnoreParentHitEffect = partData.IgnoreParentHitEffect;
			ShowDebugInfo = partData.ShowDebugInfo;
			DebugOffset = partData.DebugOffset;
			RemconHackSpeedFactor = partData.RemconHackSpeedFactor;
			RemconLevel = partData.RemconLevel;
			HitPartId = partData.HitPartId;
			IsRotationFixed = partData.IsRotationFixed;
			KillWithParent = partData.KillWithParent;
			VisibilityRect = partData.VisibilityRect;
			FrameRect = partData.FrameRect;
			FxRect = partData.FxRect;
			// Each behavior is cloned, so later $param lines on this node do not change the
			// template's behavior data.
			if (partData.BehaviorDataList != null)
			{
				BehaviorDataList = new List<SyreVel.Script.BehaviorData>();
				partData.BehaviorDataList.ForEach((o) => BehaviorDataList.Add(o.Clone() as SyreVel.Script.BehaviorData));
			}
			if (partData.ListedStateSet != null)
			{
				ListedStateSet = new HashSet<string>(partData.ListedStateSet);
			}
			EditorStateId = partData.EditorStateId;
			DestroyOutOfView = partData.DestroyOutOfView;
			DestroyOnKill = partData.DestroyOnKill;
			IsDestroyOnKillDefined = partData.IsDestroyOnKillDefined;
			DestroyOutOfAction = partData.DestroyOutOfAction;
			DestroyOnCollision = partData.DestroyOnCollision;
			DestroyOutOfLevel = partData.DestroyOutOfLevel;
			DestroyOnPathEndMode = partData.DestroyOnPathEndMode;
			BlendMode = partData.BlendMode;
			MoveOnKill = partData.MoveOnKill;
			KillChildren = partData.KillChildren;
			if (partData.PolygonData != null)
			{
				//copy
				PolygonData = partData.PolygonData.Copy();
			}

			PhysType = partData.PhysType;
			PhysMass = partData.PhysMass;
			PhysRestitution = partData.PhysRestitution;
			PhysFriction = partData.PhysFriction;
			PhysLinearDamping = partData.PhysLinearDamping;
			PhysAngularDamping = partData.PhysAngularDamping;
			PhysGravityScale = partData.PhysGravityScale;
			PhysSleepingAllowed = partData.PhysSleepingAllowed;
			IsBullet = partData.IsBullet;
			IsMovable = partData.IsMovable;
			PhysOnCollisionEnabled = partData.PhysOnCollisionEnabled;
			PhysFixedRotation = partData.PhysFixedRotation;
			PhysFixedScale = partData.PhysFixedScale;
			PhysIsSensor = partData.PhysIsSensor;
			PhysEvent = partData.PhysEvent;
			PhysOnActivate = partData.PhysOnActivate;
			SkipExpired = partData.SkipExpired;
			DifficultyRange = partData.DifficultyRange;
			IgnoreWater = partData.IgnoreWater;
			// UsePhysData can only be switched on here and never off: a node that already uses
			// physics keeps it even when the template does not.
			if (!UsePhysData)
			{
				UsePhysData = partData.UsePhysData;
			}
			PhysLocalCenter = partData.PhysLocalCenter;

			ActiveMode = partData.ActiveMode;

			EmitterDataId = partData.EmitterDataId;
			EmitterData = partData.EmitterData;
			EmitterParticleSpace = partData.EmitterParticleSpace;

			SpineDataId = partData.SpineDataId;
			SpineBoneId = partData.SpineBoneId;
			SpineBoneData = partData.SpineBoneData;
			SpineTrack = partData.SpineTrack;
			SkinId = partData.SkinId;

			SpineData = partData.SpineData;

			// Takes over the template's parent link; a caller that must keep this node in its own
			// tree has to restore ParentData afterwards, as TemplateByIniFile does.
			ParentData = partData.ParentData;
			DetachOnParentDestroy = partData.DetachOnParentDestroy;

			#region PartStates
			if (partData.PartStates != null)
			{
				// Merge happens only when asked for and when this node already has states;
				// otherwise the state table is thrown away and rebuilt from clones.
				if (mergeStates && PartStates != null)
				{
					foreach (KeyValuePair<string, PartState> item in partData.PartStates)
					{
						var originalState = FindPartState(item.Value.Id);
						if (originalState != null)
						{
							// Stores the merged copy under the lowercased Id of the incoming
							// state, replacing whatever object was held under that key.
							PartStates[item.Value.Id.ToLowerLazy()] = originalState.MergeCopy(item.Value);
						}
						else
						{
							PartStates.Add(item.Key.ToLowerLazy(), item.Value.Clone());
						}
					}
				}
				else
				{
					PartStates = new Dictionary<string, PartState>();
					foreach (KeyValuePair<string, PartState> item in partData.PartStates)
					{
						PartStates.Add(item.Key.ToLowerLazy(), item.Value.Clone());
					}
				}
			}
			#endregion

			#region ChildList
			// Copied children are appended to any children this node already has, so copying twice
			// yields duplicate children.
			if (partData.ChildList != null)
			{
				if (ChildList == null)
				{
					ChildList = new List<PartData>();
				}
				foreach (PartData childData in partData.ChildList)
				{
					// The fresh child starts with its own "idle" state, which the recursive copy
					// then replaces or merges with the source child's states; its parent link is
					// pointed back here afterwards.
					var copyChildData = new PartData(childData.Id);
					copyChildData.CopyValuesFrom(childData, mergeStates);
					copyChildData.ParentData = this;
					ChildList.Add(copyChildData);
				}
			}
			#endregion

			#region Phys data
			// The rectangle and circle entries are vector values, so adding them to a new list
			// leaves the source list untouched when this one changes.
			if (partData.PhysRectangleList != null)
			{
				PhysRectangleList = new List<Vector4>();
				partData.PhysRectangleList.ForEach((o) => PhysRectangleList.Add(o));
			}
			if (partData.PhysCircleList != null)
			{
				PhysCircleList = new List<Vector3>();
				partData.PhysCircleList.ForEach((o) => PhysCircleList.Add(o));
			}
			if (partData.PhysPolygonList != null)
			{
				PhysPolygonList = new List<float[]>();
				// Each polygon array is copied element by element, so editing a vertex in the copy
				// does not change the template.
				partData.PhysPolygonList.ForEach((o) =>
				{
					//copy array
					var newArray = new float[o.Length];
					o.CopyTo(newArray, 0);
					PhysPolygonList.Add(newArray);
				});
			}
			#endregion
		}

		/// <summary>
		/// Copy values from other PartData to self. Using path bejaviors only.
		/// </summary>
		private bool CopyValuesAsPathTemplate(PartData originalData)
		{
			// True once any behavior whose Id starts with "Path" is taken from originalData or
			// from any descendant. Children whose subtree holds no such behavior are not added.
			bool bResult = false;
			//copy behavior data
			if (originalData.BehaviorDataList != null)
			{
				// The list is replaced as soon as the original has one, even when no path behavior
				// matches, which discards this node's earlier behaviors.
				BehaviorDataList = new List<SyreVel.Script.BehaviorData>();

				foreach (var item in originalData.BehaviorDataList)
				{
					if (item.Id.StartsWith("Path"))
					{
						BehaviorDataList.Add(item.Clone() as SyreVel.Script.BehaviorData);
						bResult = true;
					}
				}
			}

			//copy state data
			if (bResult)
			{
				//copy listed state
				if (originalData.ListedStateSet != null)
				{
					ListedStateSet = new HashSet<string>(originalData.ListedStateSet);
				}

				//copy full state range to keep state switching 
				if (originalData.PartStates != null)
				{
					// Only state ids are copied, as new empty PartState objects, so path behaviors
					// can still switch to those states without taking over their visual settings.
					PartStates = new Dictionary<string, PartState>();
					foreach (KeyValuePair<string, PartState> item in originalData.PartStates)
					{
						PartStates.Add(item.Key.ToLowerLazy(), new PartState(item.Value.Id));
					}
				}
			}

			//copy child hierarchy
			if (originalData.ChildList != null)
			{
				if (ChildList == null)
				{
					ChildList = new List<PartData>();
				}
				foreach (PartData childData in originalData.ChildList)
				{
					var copyChildData = new PartData(childData.Id);
					// The child copy is built and attached only when its own subtree returns true;
					// a child without path behaviors is dropped.
					if (copyChildData.CopyValuesAsPathTemplate(childData))
					{
						copyChildData.ParentData = this;
						ChildList.Add(copyChildData);

						bResult = true;
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Adds the bone's rotation to the summed rotations of all its ancestors; for example 30 on
		/// a bone under a 45 parent under a 0 root gives 75.
		/// </summary>
		private float GetBoneDataAngle(BoneData boneData)
		{
			var angle = boneData.Rotation;
			if (boneData.Parent != null)
			{
				angle += GetBoneDataAngle(boneData.Parent);
			}
			return angle;
		}

		/// <summary>
		/// Starts from (X, -Y) and subtracts the parent's result, so signs alternate along the
		/// chain: bone (10,5) under parent (3,2) under root (0,0) gives (10,-5) - (3,-2) = (7,-3).
		/// </summary>
		private Vector2 GetBoneDataOffset(BoneData boneData)
		{
			var offset = new Vector2(boneData.X, -boneData.Y);
			if (boneData.Parent != null)
			{
				offset -= GetBoneDataOffset(boneData.Parent);
			}
			return offset;
		}

		/// <summary>
		/// Builds a bounding rectangle over all physics shapes. The box starts at the origin, so
		/// the origin is always inside it.
		/// </summary>
		private void SetFrameRectByPhys()
		{
			var topLeft = Vector2.Zero;
			var rightBottom = Vector2.Zero;

			if (PhysRectangleList != null)
			{
				foreach (var item in PhysRectangleList)
				{
					// Rectangle entries hold (halfWidth - offsetX, halfHeight - offsetY, width,
					// height) as stored by phys_rect, so the left edge works out to -X and the
					// right edge to Z - X; for 40x20 with no offset that is -20..20 by -10..10.
					topLeft.X = Math.Min(topLeft.X, item.Z - item.X - item.Z);
					topLeft.Y = Math.Min(topLeft.Y, item.W - item.Y - item.W);

					rightBottom.X = Math.Max(rightBottom.X, item.Z - item.X);
					rightBottom.Y = Math.Max(rightBottom.Y, item.W - item.Y);
				}
			}

			if (PhysCircleList != null)
			{
				foreach (var item in PhysCircleList)
				{
					// Circle entries hold (centerX, centerY, radius), so each circle stretches the
					// box by its radius around its centre.
					topLeft.X = Math.Min(topLeft.X, item.X - item.Z);
					topLeft.Y = Math.Min(topLeft.Y, item.Y - item.Z);

					rightBottom.X = Math.Max(rightBottom.X, item.X + item.Z);
					rightBottom.Y = Math.Max(rightBottom.Y, item.Y + item.Z);
				}
			}

			if (PhysPolygonList != null)
			{
				foreach (var item in PhysPolygonList)
				{
					// Only arrays with an even count of at least two are read as x,y pairs; any
					// other array is skipped.
					if (item.Length > 1 & item.Length % 2 == 0)
					{
						for (int i = 0; i < item.Length; i += 2)
						{
							float x = item[i];
							float y = item[i + 1];
							topLeft.X = Math.Min(topLeft.X, x);
							topLeft.Y = Math.Min(topLeft.Y, y);

							rightBottom.X = Math.Max(rightBottom.X, x);
							rightBottom.Y = Math.Max(rightBottom.Y, y);
						}
					}
				}
			}

			// Casting to int truncates toward zero, so fractional edges shrink the rectangle
			// slightly.
			int width = (int)(rightBottom.X - topLeft.X);
			int height = (int)(rightBottom.Y - topLeft.Y);
			FrameRect = new Rectangle((int)topLeft.X, (int)topLeft.Y, width, height);
		}

		/// <summary>
		/// Depth-first search: the part's own skeleton is searched first, then each child subtree
		/// in list order, and the first bone found wins. A part without loaded SpineData or
		/// skeleton data only passes the search on to its children.
		/// </summary>
		public static BoneData FindBoneDataByName(string name, PartData partData)
		{
			if (partData == null)
			{
				return null;
			}

			BoneData result = null;

			if (partData.SpineData != null && partData.SpineData.SkeletonData != null)
			{
				result = partData.SpineData.SkeletonData.FindBone(name);
				if (result != null)
				{
					return result;
				}
			}

			if (partData.ChildList != null)
			{
				foreach (var item in partData.ChildList)
				{
					result = FindBoneDataByName(name, item);
					if (result != null)
					{
						return result;
					}
				}
			}

			return null;
		}

		private void LogErr(string message)
		{
			// Adds the slash-joined hierarchy id and the source file name to every error this node
			// reports.
			GameCore.LogErr("{0} for part data [{1}] in file '{2}'.", message, this.GetHierarchyId(), this.FileName);
		}

		/// <summary>
		/// Resolves the references loaded by id and fills derived defaults, then recurses into the
		/// children after sorting them. Because each node finishes its own lookups before
		/// initialising its children, a child's bone lookup through the root sees the root's
		/// SpineData already resolved.
		/// </summary>
		public void Init()
		{
			#region PartStates
			if (PartStates != null)
			{
				foreach (KeyValuePair<string, PartState> kvp in PartStates)
				{
					PartState data = kvp.Value;

					// A state without AtlasId has its Atlas cleared to null; a missing atlas is
					// logged and also leaves null.
					var atlasId = data.AtlasId;
					if (atlasId != null)
					{
						data.Atlas = GameCore.GetSpriteAtlas(atlasId, false);
						if (data.Atlas == null)
						{
							this.LogErr(String.Format("Atlas '{0}' not found", atlasId));
						}
					}
					else
					{
						data.Atlas = null;
					}

					var animId = data.AnimId;
					if (animId != null)
					{
						if (data.Atlas != null)
						{
							// An animation id is checked against the atlas's AnimFrames; it is
							// reported when the atlas has no frames or lacks that key.
							if (data.Atlas.AnimFrames.IsNullOrEmpty() || data.Atlas.AnimFrames.ContainsKey(animId) == false)
							{
								this.LogErr(String.Format("Anim '{0}' not defined in Atlas '{1}' in state '{2}'", animId, atlasId, kvp.Key));
							}
						}
						else
						{
							this.LogErr(String.Format("Anim '{0}' has undefined Atlas in state '{1}'", animId, kvp.Key));
						}
					}
				}
			}
			#endregion

			// SpineData is overwritten with whatever the lookup returns, even null, so a Spine
			// reference copied from a template is replaced whenever SpineDataId is set.
			if (SpineDataId != null)
			{
				var spineData = GameCore.GetSpineData(SpineDataId);
				if (spineData == null)
				{
					this.LogErr(String.Format("Spine '{0}' not found", SpineDataId));
				}
				SpineData = spineData;
			}

			// Bone data already set, for example by BuildBySkeletonData or kept across a template
			// copy, is not looked up again. Otherwise the whole tree is searched from the main
			// part.
			if (SpineBoneData == null && SpineBoneId != null)
			{
				SpineBoneData = FindBoneDataByName(SpineBoneId, GetMainPartData());
				if (SpineBoneData == null)
				{
					this.LogErr(String.Format("Unable to find spine_bone = {0}", SpineBoneId));
				}
			}

			InitBehaviorData();

			if (EmitterDataId != null)
			{
				EmitterData = GameCore.GetParticleEmitterData(EmitterDataId, true);
				if (EmitterData == null)
				{
					this.LogErr(String.Format("Unable to find emmitter '{0}'", EmitterDataId));
				}
			}

			// Polygon data receives this node so it can read the node's settings during its own
			// setup.
			if(PolygonData != null)
			{
				PolygonData.Init(this);
			}

			// Root example: MaxHP 300 fails the 1000 and 500 checks and passes the 250 check, so
			// Score becomes 250; MaxHP 49 gives 0. Child parts with no explicit score always get
			// 0.
			if (Score < 0)
			{
				if (ParentData == null)
				{
					//calc score by hp
					if (MaxHP >= 1000)
					{
						Score = 1000;
					}
					else if (MaxHP >= 500)
					{
						Score = 500;
					}
					else if (MaxHP >= 250)
					{
						Score = 250;
					}
					else if (MaxHP >= 100)
					{
						Score = 100;
					}
					else if (MaxHP >= 50)
					{
						Score = 50;
					}
					else
					{
						Score = 0;
					}
				}
				else
				{
					Score = 0;
				}
			}

			// Whichever class is still undefined is derived from the other. When both are
			// undefined, TargetClass is derived from the undefined PhysClass.
			if (TargetClass == TargetClass.Undefined)
			{
				TargetClass = DataUtils.GetTargetClassByPhysClass(PhysClass);
			}
			else if (PhysClass == PhysClass.Undefined)
			{
				PhysClass = DataUtils.GetPhysClassByTargetClass(TargetClass);
			}

			// An effect rectangle not given in the file falls back to the frame rectangle, which
			// may itself be empty.
			if (FxRect.IsEmpty)
			{
				FxRect = FrameRect;
			}

			if (ChildList != null)
			{
				// OrderBy is a stable sort, so children with equal ZOrder keep their loading
				// order; a child with no states makes DefaultPartState throw here.
				ChildList = ChildList.OrderBy(o => o.DefaultPartState.ZOrder).ToList();
				ChildList.ForEach((childData) =>
				{
					childData.Init();
				});
			}

			IsInitialised = true;
		}

		/// <summary>
		/// Builds scale, then rotation in degrees, then a translation by (-X, Y), and multiplies by
		/// the parent's matrix on the right, so with XNA's row vectors the local transform applies
		/// before the ancestors'.
		/// </summary>
		private Matrix GetSpineBoneDataMatrix(BoneData boneData)
		{
			var matrix = Matrix.CreateScale(boneData.ScaleX, boneData.ScaleY, 1)
				        * Matrix.CreateRotationZ(MathHelper.ToRadians(boneData.Rotation))
				        * Matrix.CreateTranslation(-boneData.X, boneData.Y, 0);
			if (boneData.Parent != null)
			{
				return matrix * GetSpineBoneDataMatrix(boneData.Parent);
			}
			return matrix;
		}

		/// <summary>
		/// Reads the public static string array PathEvents from each behavior type through
		/// reflection and registers one event per entry. The dictionary persists between calls, so
		/// running this twice finds every name already present and logs each one.
		/// </summary>
		public void InitBehaviorData()
		{
			if (BehaviorDataList != null)
			{
				foreach (var item in BehaviorDataList)
				{
					if (item.MyType != null)
					{
						TypeInfo typeInfo = item.MyType.GetTypeInfo();

						// Events are read only when the reflected type name equals the behavior's
						// TypeName.
						if (Utils.Equals(typeInfo.Name, item.TypeName))
						{
							FieldInfo fieldInfo = typeInfo.GetField("PathEvents", BindingFlags.Public | BindingFlags.Static);
							if (fieldInfo != null)
							{
								var events = fieldInfo.GetValue(null) as string[];

								foreach (var itemId in events)
								{
									if (AvailableEventTypes == null)
									{
										AvailableEventTypes = new Dictionary<string, BehaviorEventType>();
									}

									string eventName;
									// A child part prefixes its own Id: behavior "Path1" on child
									// "gun" with event "State" becomes "gun/Path1/State", while on
									// a root part it is "Path1/State".
									if (ParentData != null)
									{
										eventName = string.Format("{0}/{1}/{2}", Id, item.Id, itemId);
									}
									else
									{
										eventName = string.Format("{0}/{1}", item.Id, itemId);
									}

									BehaviorEventTypeEnum eventType;
									// Only the entry named "State" is typed as a state event;
									// every other entry is numeric.
									if (Utils.Equals(itemId, "State"))
									{
										eventType = BehaviorEventTypeEnum.State;
									}
									else
									{
										eventType = BehaviorEventTypeEnum.Number;
									}

									// On a duplicate name the first registration is kept and the
									// later one is only logged.
									if (AvailableEventTypes.ContainsKey(eventName))
									{
										GameCore.LogErr("Event '{0}' already added to Script class '{1}' part data '{2}'",
											eventName, item.TypeName, GetHierarchyId());
									}
									else
									{
										AvailableEventTypes.Add(eventName, new BehaviorEventType(eventName, eventType));
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a node through the id constructor, links it both ways and returns it; this
		/// node's ChildList must not be null.
		/// </summary>
		public PartData AddChild(string id)
		{
			var newPart = new PartData(id);
			newPart.ParentData = this;
			ChildList.Add(newPart);
			return newPart;
		}

		/// <summary>
		/// Detaches the child from its previous parent's list before appending it here, so a node
		/// that is already a child of this one moves to the end of the list.
		/// </summary>
		public void SetChild(PartData childData)
		{
			if (childData.ParentData != null)
			{
				childData.ParentData.ChildList.Remove(childData);
			}
			childData.ParentData = this;
			ChildList.Add(childData);
		}

		/// <summary>
		/// Walks ParentData to the top. Only a node that is its own parent is detected; that link
		/// is cut and logged, and the walk stops there.
		/// </summary>
		public PartData FindRootPart()
		{
			var rootData = this;
			for (var data = ParentData; data != null; data = data.ParentData)
			{
				rootData = data;
				if (data == data.ParentData)
				{
					//parent = child warning
					data.ParentData = null;
					LogErr("FindRootPart: Parent = child warning");
					break;
				}
			}
			return rootData;
		}

		/// <summary>
		/// Depth-first search that includes this node itself, comparing ids with Utils.Equals; it
		/// returns the first match in child order and needs every ChildList on the way to be
		/// non-null.
		/// </summary>
		public PartData FindChild(string id)
		{
			if (Utils.Equals(Id, id))
			{
				return this;
			}

			foreach (var item in ChildList)
			{
				var result = item.FindChild(id);
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Searches the whole subtree, checking each child list from the end, and removes the first
		/// occurrence found; it never removes this node itself.
		/// </summary>
		public bool RemoveChild(PartData removePart)
		{
			for (var i = ChildList.Count - 1; i >= 0; i--)
			{
				var childData = ChildList[i];

				if (removePart == childData)
				{
					ChildList.RemoveAt(i);
					return true;
				}
				else if (childData.RemoveChild(removePart))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Path segments are matched against children only, starting below this node: "wings/wing1"
		/// finds child "wings", then its child "wing1". Any missing segment returns null.
		/// </summary>
		public PartData FindChildOnPath(string path)
		{
			var pathArray = path.Split(new char[] { '/' });
			var curPartData = this;
			PartData nextPartData = null;
			foreach (var pathItem in pathArray)
			{
				nextPartData = null;
				if (curPartData.ChildList != null)
				{
					foreach (var item in curPartData.ChildList)
					{
						if (Utils.Equals(item.Id, pathItem))
						{
							nextPartData = item;
							break;
						}
					}
				}

				if (nextPartData == null)
				{
					break;
				}
				else
				{
					curPartData = nextPartData;
				}
			}

			return nextPartData;
		}

		/// <summary>
		/// Linear scan comparing each stored state's Id with Utils.Equals, so it does not depend on
		/// how the key was lowercased.
		/// </summary>
		public PartState FindPartState(string id)
		{
			if (PartStates != null)
			{
				foreach (var item in PartStates.Values)
				{
					if (Utils.Equals(item.Id, id))
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds ids from the root down, e.g. "boss/turret/gun". Like FindRootPart, it stops at a
		/// node that is its own parent, but here it only logs.
		/// </summary>
		public string GetHierarchyId()
		{
			string hID = this.Id;
			for (var data = ParentData; data != null; data = data.ParentData)
			{
				hID = data.Id + "/" + hID;
				if (data == data.ParentData)
				{
					GameCore.LogErr("GetHierarchyId: Parent = child warning part '{0}'", data.Id);
					break;
				}
			}

			return hID;
		}

		/// <summary>
		/// Returns the state stored under id, or creates one and stores it under the lowercased id.
		/// A null PartStates is created first.
		/// </summary>
		public PartState CreatePartState(string id)
		{
			bool bFind = false;
			PartState partState = null;
			if (PartStates == null)
			{
				PartStates = new Dictionary<string, PartState>();
			}
			else
			{
				bFind = PartStates.TryGetValue(id, out partState);
			}
			if (!bFind)
			{
				partState = new PartState(id);
				PartStates.Add(id.ToLowerLazy(), partState);
			}

			return partState;
		}

		/// <summary>
		/// For every slot on this bone that has an attachment name, the attachment is taken from
		/// the first skin. Bounding box vertices become a physics polygon and switch UsePhysData
		/// on.
		/// </summary>
		private void BuildPhysPolyByBoneData(SkeletonData skeletonData, BoneData boneData)
		{
			foreach (var slotData in skeletonData.Slots.FindAll(s => s.BoneData == boneData && s.AttachmentName != null))
			{
				var attData = skeletonData.Skins.First().GetAttachment(slotData.Index, slotData.AttachmentName);

				if (attData is BoundingBoxAttachment bbAttachment && bbAttachment.Vertices != null && bbAttachment.Vertices.Length > 1 & bbAttachment.Vertices.Length % 2 == 0)
				{
					// Rotating by 90 degrees and then negating Y maps each vertex (x, y) to about
					// (-y, -x): (1,0) turns into (0,1) and then (0,-1).
					var rotMatrix = Matrix.CreateRotationZ(MathHelper.ToRadians(90));
					//copy array
					var newArray = new float[bbAttachment.Vertices.Length];
					bbAttachment.Vertices.CopyTo(newArray, 0);
					for (int i = 0; i < newArray.Length; i += 2)
					{
						var newVector = Vector2.Transform(new Vector2(newArray[i], newArray[i + 1]), rotMatrix);
						newArray[i] = newVector.X;
						newArray[i + 1] = newVector.Y * -1;
					}

					if (PhysPolygonList == null)
					{
						PhysPolygonList = new List<float[]>();
					}
					PhysPolygonList.Add(newArray);
					UsePhysData = true;
				}
			}
		}

		/// <summary>
		/// Links this node to the bone, sets up its default Spine animation, builds physics
		/// polygons, and then does the same for each child bone through a matching child part.
		/// Bones are matched to parts by name across the whole tree.
		/// </summary>
		private void BuildBySkeletonData(SkeletonData skeletonData, BoneData myBoneData)
		{
			SpineBoneData = myBoneData;

			//init default part state
			string animId;
			// The root bone uses the animation "idle"; any other bone uses "<part id>/idle". The
			// animation is set only when the skeleton defines it.
			if (myBoneData.Parent == null)
			{
				animId = "idle";//root bone
			}
			else
			{
				animId = Id + "/idle";
			}

			if (skeletonData.FindAnimation(animId) != null)
			{
				DefaultPartState.SpineAnimId = animId;
				DefaultPartState.UseSpineAnim = true;
			}

			//init part phys poly shape
			BuildPhysPolyByBoneData(skeletonData, myBoneData);

			//part data for all child bone data
			foreach (var child in skeletonData.Bones)
			{
				if (child.Parent == myBoneData)
				{
					// A part with the bone's name anywhere in the tree is reused and moved under
					// this node. If the name matches the root part itself, a new child is made
					// instead and the clash is logged.
					var rootData = FindRootPart();
					var childData = rootData.FindChild(child.Name);

					if (rootData == childData)
					{
						GameCore.LogErr("Bone name '{0}' is same as root part.", child.Name);
						childData = AddChild(child.Name);
					}
					else if (childData == null)
					{
						childData = AddChild(child.Name);
					}
					else
					{
						SetChild(childData);//move to the parent level
					}

					childData.BuildBySkeletonData(skeletonData, child);
				}
			}
		}

		/// <summary>
		/// Builds the part tree from a Spine skeleton. An unknown id returns quietly, and nothing
		/// is built unless the first bone has no parent.
		/// </summary>
		private void BuildBySpine(string spineId)
		{
			var spineData = GameCore.GetSpineData(spineId);
			if (spineData == null)
			{
				return;
			}

			// Spine data loaded but not yet initialised is initialised here so its skeleton data
			// is available.
			if (!spineData.IsInitialized)
			{
				spineData.Init();
			}
			if (spineData.SkeletonData != null)
			{
				//spine root bone
				var rootBoneData = spineData.SkeletonData.Bones.First();
				if (rootBoneData.Parent == null)
				{
					SpineData = spineData;
					BuildBySkeletonData(spineData.SkeletonData, rootBoneData);
				}
			}
		}

		/// <summary>
		/// Same walk as FindRootPart, but without the self-parent check or any logging.
		/// </summary>
		public PartData GetMainPartData()
		{
			var mainData = this;
			while (mainData.ParentData != null)
			{
				mainData = mainData.ParentData;
			}
			return mainData;
		}

		/// <summary>
		/// Uses iniFile.Id as the template name. A "main/" prefix looks the remainder up inside the
		/// current root's tree, so "main/wing" finds part "wing". Without the prefix the part is
		/// looked up globally. Returns false when the template is missing or is the part itself.
		/// </summary>
		internal static bool TemplateByIniFile(PartData currentData, IniFile iniFile)
		{
			if (iniFile.Id != null)//part template
			{
				string templateId = iniFile.Id;
				PartData templateData;
				if (templateId.StartsWith("main/"))
				{
					templateId = templateId.Substring(5);
					templateData = currentData.FindRootPart().FindChild(templateId);
				}
				else
				{
					templateData = GameCore.GetPartData(templateId, true);
				}
				if (templateData == null)
				{
					iniFile.LogErr("Unable to find [Main = {0}] for template of part '{1}'", templateId, currentData.Id);
					return false;
				}
				if (templateData == currentData)
				{
					iniFile.LogErr("Unable to teplate from myself '{0}'", templateId);
					return false;
				}
				// CopyValuesFrom overwrites the parent link and bone data with the template's, so
				// both are saved here and restored afterwards to keep this node in place.
				var oldBoneData = currentData.SpineBoneData;
				var oldParentData = currentData.ParentData;
				currentData.CopyValuesFrom(templateData, mergeStates: false);
				currentData.TeplateId = templateData.Id;
				currentData.ParentData = oldParentData;
				currentData.SpineBoneData = oldBoneData;//save spine bone override
			}

			return true;
		}

		/// <summary>
		/// Returns null when there is no behavior list or no id matches; otherwise the first match.
		/// </summary>
		internal SyreVel.Script.BehaviorData GetBehaviorDataById(string id)
		{
			return BehaviorDataList?.Find(o => Utils.Equals(o.Id, id));
		}

		/// <summary>
		/// True creates polygon data only if absent, so earlier poly_* settings survive; false
		/// discards it.
		/// </summary>
		private void SetUsePolygonData(bool bUse)
		{
			if(bUse)
			{
				if (PolygonData == null)
				{
					PolygonData = new PolygonData();
				}
			}
			else
			{
				PolygonData = null;
			}
		}

		/// <summary>
		/// With no ids on the line, every existing state is returned in a new list. Otherwise each
		/// id is looked up lowercased, and states that do not exist yet are created on the spot, so
		/// any per-state line can introduce new states.
		/// </summary>
		private List<PartState> GetPartStateList(IniFile iniFile, PartData partData)
		{
			string[] idArray = iniFile.GetIdStringArray();
			var resultArray = new List<PartState>();
			if(idArray.IsNullOrEmpty())
			{
				//return all part states
				return partData.PartStates.Values.ToList();
			}

			PartState state;
			foreach (var item in idArray)
			{
				if(partData.PartStates.TryGetValue(item.ToLowerLazy(), out state) == false)
				{
					state = new PartState(item);
					partData.PartStates.Add(state.Id.ToLowerLazy(), state);
				}
				resultArray.Add(state);
			}

			return resultArray;
		}

		/// <summary>
		/// Creates a state for each id not yet present under its lowercased key; existing states
		/// are left unchanged.
		/// </summary>
		private void AddPartStateIdArray(string[] idArray, PartData partData)
		{
			foreach (var item in idArray)
			{
				if (partData.PartStates.ContainsKey(item.ToLowerLazy()) == false)
				{
					var partState = new PartState(item);
					partData.PartStates.Add(partState.Id.ToLowerLazy(), partState);
				}
			}
		}

		/// <summary>
		/// Reads lines until the file ends or an unknown main section appears. currentData is the
		/// node that property lines write to: part and mod_part move it, end moves it back.
		/// Difficulty blocks can hide lines from processing.
		/// </summary>
		internal void LoadFromIniFile(IniFile iniFile, GameContent content)
		{
			int[] intArray;
			float[] floatArray;
			Color color;
			PartData currentData = this;
			// Remembers only one step back; end restores it and then moves it to its own parent,
			// which tracks the nesting for plain part sections.
			PartData prevData = this;
			SyreVel.Script.BehaviorData lastBehData = null;

			FileName = iniFile.FileName;

			TemplateByIniFile(currentData, iniFile);

			// While true, every line up to the next "/diff" block is skipped. Nesting is not
			// counted, so the first "/diff" always ends skipping.
			bool bDifficultyCheck = false;
			while (iniFile.NextLine(true))
			{
				// Lines consumed by the shared parameter check never reach the part commands.
				if (DataLoader.CheckParams(iniFile, content))
				{
					continue;
				}

				if (iniFile.ValueType == IniFileValueType.BlockSection && iniFile.KeyEquals("/diff"))
				{
					bDifficultyCheck = false;
				}
				else if (bDifficultyCheck)
				{
					continue;
				}
				else if (iniFile.ValueType == IniFileValueType.BlockSection && iniFile.KeyEquals("diff"))
				{
					IntRange diffRange = new IntRange();
					if (iniFile.TryGetIntRange(ref diffRange))
					{
						// A range such as 2..4 skips the block when the current difficulty is 1 or
						// 5; if the range cannot be parsed the block is read.
						if (JnG.GameJnG.Difficulty < diffRange.From || JnG.GameJnG.Difficulty > diffRange.To)
						{
							bDifficultyCheck = true;
						}
					}
				}
				else if (iniFile.ValueType == IniFileValueType.BlockSection && iniFile.KeyEquals("diff_set") && iniFile.TryGetIntArray(1, 100, out var diffrArray))
				{
					// Skipping is assumed and lifted only when the current difficulty appears in
					// the listed values (one to a hundred of them).
					bDifficultyCheck = true;
					foreach (var item in diffrArray)
					{
						if (JnG.GameJnG.Difficulty == item)
						{
							bDifficultyCheck = false;
							break;
						}
					}
				}
				else if (iniFile.ValueType == IniFileValueType.MainSection)
				{
					if (iniFile.KeyEquals("part"))
					{
						// A new child always hangs under the current node, so nested part sections
						// build a deeper tree.
						prevData = currentData;
						currentData = currentData.AddChild(iniFile.Value);
						currentData.FileName = iniFile.FileName;

						TemplateByIniFile(currentData, iniFile);
						// Resetting the last behavior stops later beh_id and $ lines from reaching
						// a behavior of the previous part.
						lastBehData = null;
					}
					else if (iniFile.KeyEquals("mod_part"))
					{
						prevData = currentData;
						currentData.FileName = iniFile.FileName;

						var rootPart = currentData.FindRootPart();

						PartData modPart = null;
						var pathString = iniFile.Value;
						var pos = pathString.IndexOf('/');//main/wings/wing1 => main/wings
						if (pos >= 0)
						{
							// Text before the first '/' is found from the root, and the rest is
							// passed as one id to FindChild under that part; "wings/wing1" looks
							// for "wing1" below "wings".
							var partId = pathString.Substring(0, pos);
							pathString = pathString.Substring(pos + 1);
							
							var rootChild = rootPart.FindChild(partId);
							if (rootChild != null)
							{
								modPart = rootChild.FindChild(pathString);
							}
							else
							{
								iniFile.LogErr("Unable to find parent [part = {0}]", partId);
							}
						}
						else
						{
							// A plain name is searched in the current subtree first and then in
							// the whole tree from the root.
							modPart = currentData.FindChild(iniFile.Value) ?? rootPart.FindChild(iniFile.Value);
						}

						if (modPart != null)
						{
							currentData = modPart;
							TemplateByIniFile(currentData, iniFile);
						}
						else
						{
							// When the part is missing it is logged, and a new child is still
							// created under the current node and templated as usual.
							iniFile.LogErr(string.Format("Unable to find [mod_part = {0}] - create new part", iniFile.Value));
							currentData = currentData.AddChild(iniFile.Value);
							currentData.FileName = iniFile.FileName;
							TemplateByIniFile(currentData, iniFile);
						}
						lastBehData = null;
					}
					else if (iniFile.KeyEquals("end"))
					{
						// At the root nothing moves, so an extra end line is harmless.
						if (currentData.ParentData != null)
						{
							currentData = prevData;
							prevData = prevData?.ParentData;
						}
						lastBehData = null;
					}
					else
					{
						//break to check main commons parameters
						break;
					}
				}
				else if (currentData != null)//properties from section "Part"
				{
					// The lookup starts at the current node and may return it, while RemoveChild
					// only searches below it.
					if (iniFile.KeyEquals("del_part"))
					{
						var childData = currentData.FindChild(iniFile.Value);
						if(childData != null)
						{
							currentData.RemoveChild(childData);
						}
						else
						{
							iniFile.LogErr("Unable to delete unefined part '{0}'", iniFile.Value);
						}
					}
					else if (iniFile.KeyEquals("part_id"))
					{
						currentData.Id = iniFile.Value;
					}
					else if (iniFile.KeyEquals("default_state_name"))
					{
						currentData.DefaultStateName = iniFile.Value;
					}
					else if (iniFile.KeyEquals("init_state"))
					{
						AddPartStateIdArray(iniFile.GetStringArray(), currentData);
						// The whole value, lowercased, becomes the initial state id; the listed
						// ids are created as states first.
						currentData.InitStateId = iniFile.Value.ToLowerLazy();
					}
					else if (iniFile.KeyEquals("listed_state"))
					{
						AddPartStateIdArray(iniFile.GetStringArray(), currentData);
						// The listed-state set keeps the ids as written, while the created states
						// are keyed lowercase.
						currentData.ListedStateSet = new HashSet<string>(iniFile.GetStringArray());
					}
					else if (iniFile.KeyEquals("editor_state"))
					{
						var editorStateId = iniFile.Value.ToLowerLazy();
						// The lowercased id is used both as the key and as the new state's own Id.
						if (currentData.PartStates.TryGetValue(editorStateId, out var editorPartState) == false)
						{
							currentData.PartStates.Add(editorStateId, new PartState(editorStateId));
						}
						currentData.EditorStateId = editorStateId;
					}
					else if (iniFile.KeyEquals("target_part"))
					{
						currentData.IsTargetPart = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("always_in_stats"))
					{
						currentData.IsAlwaysInStats = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("state"))
					{
						AddPartStateIdArray(iniFile.GetStringArray(), currentData);
					}
					else if (iniFile.KeyEquals("phys_enabled"))
					{
						// Per-state commands from here on write the value and raise the matching
						// Use flag on each selected state, so only states named on the line
						// change.
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.PhysEnabled = iniFile.GetBoolValue(false);
							item.UsePhysEnabled = true;
						}
					}
					else if (iniFile.KeyEquals("path_paused"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.PathPaused = iniFile.GetBoolValue(false);
							item.UsePathPaused = true;
						}
					}
					else if (iniFile.KeyEquals("offset") && iniFile.TryGetIntArray(1, 2, out intArray))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.Offset.X = intArray[0];
							if (intArray.Length > 1)
							{
								item.Offset.Y = intArray[1];
							}
							else
							{
								// A single number sets both axes: "offset = 5" gives (5, 5).
								item.Offset.Y = item.Offset.X;
							}
							item.UseOffset = true;
						}
					}
					else if (iniFile.KeyEquals("Scale") && iniFile.TryGetIntArray(1, 2, out intArray))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// Values are percentages: "Scale = 50" gives 0.5 on both axes, "Scale
							// = 50, 200" gives (0.5, 2).
							item.Scale.X = intArray[0] / 100f;
							if (intArray.Length > 1)
							{
								item.Scale.Y = intArray[1] / 100f;
							}
							else
							{
								item.Scale.Y = item.Scale.X;
							}
							item.UseScale = true;
						}
					}
					else if (iniFile.KeyEquals("Color") && iniFile.TryGetColorValue(out color))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.Color = color;
							item.UseColor = true;
						}
					}
					else if (iniFile.KeyEquals("alpha"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// Only the alpha byte changes; the cast keeps the low eight bits of
							// the value.
							item.Color.A = (byte)iniFile.GetIntValue(0);
							item.UseColor = true;
						}
					}
					else if (iniFile.KeyEquals("zorder"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.ZOrder = iniFile.GetIntValue(0);
							item.UseZOrder = true;
						}
					}
					else if (iniFile.KeyEquals("enabled"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.IsEnabled = iniFile.GetBoolValue(false);
							item.UseEnabled = true;
						}
					}
					else if (iniFile.KeyEquals("visible"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.IsVisible = iniFile.GetBoolValue(false);
							item.UseVisible = true;
						}
					}
					else if (iniFile.KeyEquals("immortal"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.IsImmortal = iniFile.GetBoolValue(false);
							item.UseImmortal = true;
						}
					}
					else if (iniFile.KeyEquals("emitter_reset"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.EmitterReset = iniFile.GetBoolValue(false);
							item.UseEmitterReset = true;
						}
					}
					else if (iniFile.KeyEquals("sound"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.SoundIdArray = iniFile.GetStringArray();
							item.UseSound = true;
						}
					}
					else if (iniFile.KeyEquals("sound_loop"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.IsSoundLooped = iniFile.GetBoolValue(false);
						}
					}
					else if (iniFile.KeyEquals("sound_update"))
					{
						currentData.SoundUpdateMode = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("sound_in_editor"))
					{
						currentData.PlaySoundInEditor = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("linked_list_check"))
					{
						currentData.DoLinkedListCheck = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("Anim"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// A whole number is taken as a fixed frame; any other text is an
							// animation id.
							if (int.TryParse(iniFile.Value, out int frame))
							{
								item.Frame = frame;
								item.UseFrame = true;
							}
							else
							{
								item.AnimId = iniFile.Value;
								item.UseAnim = true;
							}
						}
					}
					else if (iniFile.KeyEquals("spine_anim"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// "none" sets a null animation id but still marks it as set, so it
							// overrides a template's animation.
							if (iniFile.ValueEquals("none"))
							{
								item.SpineAnimId = null;
								item.UseSpineAnim = true;
							}
							else
							{
								item.SpineAnimId = iniFile.Value;
								item.UseSpineAnim = true;
							}
						}
					}
					else if (iniFile.KeyEquals("anim_duration"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// Milliseconds become seconds: 250 gives 0.25.
							item.AnimDuration = iniFile.GetIntValue(0) / 1000f;
						}
					}
					else if (iniFile.KeyEquals("anim_loop"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.IsAnimLooped = iniFile.GetBoolValue(false);
						}
					}
					else if (iniFile.KeyEquals("angle"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// Degrees are converted to radians for the state rotation.
							item.Rotation = Utils.DegToRad(iniFile.GetIntValue(0));
							item.UseRotation = true;
						}
					}
					else if (iniFile.KeyEquals("velocity"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.Velocity = iniFile.GetVector2();
							item.UseVelocity = true;
						}
					}
					else if (iniFile.KeyEquals("remcon_text"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							item.RemconText = iniFile.Value;
							item.UseRemconText = true;
						}
					}
					else if (iniFile.KeyEquals("atlas"))
					{
						foreach (var item in GetPartStateList(iniFile, currentData))
						{
							// "none" clears the atlas, and Init then leaves the state without one.
							if (Utils.Equals(iniFile.Value, "none"))
							{
								item.AtlasId = null;
								item.UseAtlas = true;
							}
							else
							{
								item.AtlasId = iniFile.Value;
								item.UseAtlas = true;
							}
						}
					}
					else if (iniFile.KeyEquals("path_template"))
					{
						// The template is fetched globally, and only its path behaviors, state ids
						// and the children holding them are taken over.
						PartData originalData = GameCore.GetPartData(iniFile.Value, true);
						if (originalData != null)
						{
							currentData.CopyValuesAsPathTemplate(originalData);
						}
						else
						{
							iniFile.LogErr("Unable to find [path_template = {0}]", iniFile.Value);
						}
					}
					else if (iniFile.KeyEquals("detach"))
					{
						currentData.DetachOnParentDestroy = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("beh"))//Behavior
					{
						// The behavior is added only when SetTypeName recognises the type name; it
						// stays the target for later beh_id and $ lines.
						lastBehData = new BehaviorData();
						if (lastBehData.SetTypeName(iniFile.Value) != null)
						{
							//check local for
							if (!string.IsNullOrEmpty(iniFile.Id))
							{
								// When the line carries ids, the behavior is limited to those
								// states, which are created if missing.
								lastBehData.AddPartStates(GetPartStateList(iniFile, currentData));
							}
							//set behavior data
							if (currentData.BehaviorDataList == null)
							{
								currentData.BehaviorDataList = new List<SyreVel.Script.BehaviorData>();
							}
							currentData.BehaviorDataList.Add(lastBehData);
						}
						else
						{
							iniFile.LogErr("Undefined behavior class '{0}'", iniFile.Value);
							lastBehData = null;
						}
					}
					else if (iniFile.KeyEquals("beh_remove"))
					{
						// Every behavior with a matching id is removed; the line is logged only
						// when nothing was removed.
						bool bResult = false;
						if (currentData.BehaviorDataList != null)
						{
							var countBefore = currentData.BehaviorDataList.Count;
							currentData.BehaviorDataList?.RemoveAll(bd => Utils.Equals(bd.Id, iniFile.Value));
							bResult = currentData.BehaviorDataList.Count < countBefore;
						}
						if (!bResult)
						{
							iniFile.LogErr("Unable to remove behavior '{0}'", iniFile.Value);
						}
					}
					else if (iniFile.KeyEquals("beh_angle"))
					{
						currentData.BehaviorRotation = Utils.DegToRad(iniFile.GetIntValue(0));
					}
					else if (iniFile.KeyEquals("target_offset"))
					{
						currentData.TargetOffset = iniFile.GetVector2();
					}
					else if (iniFile.KeyEquals("shared_on_switch"))
					{
						currentData.IsSharedOnSwitch = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("ignore_shock"))
					{
						currentData.IgnoreShock = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("ignore_parent_state"))
					{
						currentData.IgnoreParentState = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("ignore_parent_hit_effect"))
					{
						currentData.IgnoreParentHitEffect = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("lod"))
					{
						currentData.MinLOD = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("debug"))
					{
						currentData.ShowDebugInfo = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("debug_offset"))
					{
						currentData.DebugOffset = iniFile.GetVector2();
					}
					else if (iniFile.KeyEquals("skip_expired"))
					{
						currentData.SkipExpired = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("diff"))
					{
						if (!iniFile.TryGetIntRange(ref currentData.DifficultyRange))
						{
							currentData.DifficultyRange = new IntRange(0, 999);
						}
					}
					else if (iniFile.KeyEquals("beh_id"))
					{
						if (lastBehData != null)
						{
							lastBehData.Id = iniFile.Value;
						}
						else
						{
							iniFile.LogErr(string.Format("Undefined behavior for beh_id = {0}", iniFile.Value));
						}
					}
					else if (iniFile.Key.StartsWith("$") && iniFile.Key.Length > 1 && iniFile.Value.Length > 0)
					{
						//local beh properties
						SyreVel.Script.BehaviorData beh;
						// With an id on the line the parameter goes to that named behavior,
						// otherwise to the behavior declared last.
						if (iniFile.Id != null)
						{
							beh = currentData.GetBehaviorDataById(iniFile.Id);
							if (beh == null)
							{
								iniFile.LogErr(string.Format("Undefined behavior '{0}' for param '{1}'", iniFile.Id, iniFile.Key));
								continue;
							}
						}
						else
						{
							beh = lastBehData;
						}
						if (beh != null)
						{
							var key = iniFile.Key.Substring(1);
							// Values starting with a digit, or with '-' followed by a digit, are
							// stored as numbers: "$speed = -5" is numeric, "$target = -x" is text.
							if (Char.IsDigit(iniFile.Value[0]) || (iniFile.Value.Length > 1 && iniFile.Value[0] == '-' && Char.IsDigit(iniFile.Value[1])))
							{
								beh.SetParam(key, iniFile.GetFloatArray());
							}
							else
							{
								//all other strings
								beh.SetParam(key, iniFile.GetStringArray());
							}
						}
					}
					else if (iniFile.KeyEquals("blend"))
					{
						// 0 keeps the default blend; any other number selects additive.
						currentData.BlendMode = iniFile.GetIntValue(0) == 0 ? BlendModeEnum.Default : BlendModeEnum.Additive;
					}
					else if (iniFile.KeyEquals("spine"))
					{
						currentData.SpineDataId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("spine_tree"))
					{
						// Builds child parts from the Spine skeleton immediately, while spine only
						// stores an id for Init to resolve later.
						currentData.BuildBySpine(iniFile.Value);
					}
					else if (iniFile.KeyEquals("spine_bone"))
					{
						currentData.SpineBoneId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("spine_track"))
					{
						currentData.SpineTrack = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("destroy_out_of_view") && iniFile.TryGetIntArray(2, out intArray))
					{
						// The first number picks the horizontal sides (1 left, 2 right, 3 both)
						// and the second the vertical ones (1 top, 2 bottom, 3 both); "3 0" gives
						// OnLeftAndRight only.
						currentData.DestroyOutOfView = OutOfFrame.None;
						if (intArray[0] == 1)
						{
							currentData.DestroyOutOfView |= OutOfFrame.OnLeft;
						}
						else if (intArray[0] == 2)
						{
							currentData.DestroyOutOfView |= OutOfFrame.OnRight;
						}
						else if (intArray[0] == 3)
						{
							currentData.DestroyOutOfView |= OutOfFrame.OnLeftAndRight;
						}

						if (intArray[1] == 1)
						{
							currentData.DestroyOutOfView |= OutOfFrame.OnTop;
						}
						else if (intArray[1] == 2)
						{
							currentData.DestroyOutOfView |= OutOfFrame.OnBottom;
						}
						else if (intArray[1] == 3)
						{
							currentData.DestroyOutOfView |= OutOfFrame.OnTopAndBottom;
						}
					}
					else if (iniFile.KeyEquals("destroy_out_of_level") && iniFile.TryGetIntArray(2, out intArray))
					{
						// Uses the same encoding as destroy_out_of_view, written to the level
						// flags.
						currentData.DestroyOutOfLevel = OutOfFrame.None;
						if (intArray[0] == 1)
						{
							currentData.DestroyOutOfLevel |= OutOfFrame.OnLeft;
						}
						else if (intArray[0] == 2)
						{
							currentData.DestroyOutOfLevel |= OutOfFrame.OnRight;
						}
						else if (intArray[0] == 3)
						{
							currentData.DestroyOutOfLevel |= OutOfFrame.OnLeftAndRight;
						}

						if (intArray[1] == 1)
						{
							currentData.DestroyOutOfLevel |= OutOfFrame.OnTop;
						}
						else if (intArray[1] == 2)
						{
							currentData.DestroyOutOfLevel |= OutOfFrame.OnBottom;
						}
						else if (intArray[1] == 3)
						{
							currentData.DestroyOutOfLevel |= OutOfFrame.OnTopAndBottom;
						}
					}
					else if (iniFile.KeyEquals("destroy_on_kill"))
					{
						currentData.DestroyOnKill = iniFile.GetBoolValue(false);
						// The value is also pushed to children that exist at this moment; children
						// added later keep their own setting.
						currentData.IsDestroyOnKillDefined = true;//for child calc
						currentData.ChildList?.ForEach((child) =>
						{
							child.DestroyOnKill = currentData.DestroyOnKill;
						});
					}
					else if (iniFile.KeyEquals("destroy_on_path_end"))
					{
						currentData.DestroyOnPathEndMode = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("destroy_on_collision"))
					{
						currentData.DestroyOnCollision = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("destroy_out_of_action"))
					{
						currentData.DestroyOutOfAction = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("active_mode"))
					{
						// 1, 2 and 3 pick the special modes; any other number resets to Normal.
						switch (iniFile.GetIntValue(0))
						{
							case 1:
								currentData.ActiveMode = ActiveModeEnum.AlwaysActive;
								break;
							case 2:
								currentData.ActiveMode = ActiveModeEnum.NeverDeactivate;
								break;
							case 3:
								currentData.ActiveMode = ActiveModeEnum.NotActivateByLink;
								break;
							default:
								currentData.ActiveMode = ActiveModeEnum.Normal;
								break;
						}
					}
					else if (iniFile.KeyEquals("move_on_kill"))
					{
						currentData.MoveOnKill = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("kill_children"))
					{
						currentData.KillChildren = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("vis_rect") && iniFile.TryGetIntArray(2, 4, out intArray))
					{
						if (intArray.Length >= 4)
						{
							// Width and height are centred on the origin, then the optional offset
							// moves them: "100 50 10 0" gives x -40, y -25, 100 by 50. The halving
							// uses integer division.
							currentData.VisibilityRect = new Rectangle(-intArray[0] / 2 + intArray[2], -intArray[1] / 2 + intArray[3], intArray[0], intArray[1]);
						}
						else
						{
							currentData.VisibilityRect = new Rectangle(-intArray[0] / 2, -intArray[1] / 2, intArray[0], intArray[1]);
						}
					}
					else if (iniFile.KeyEquals("fx_rect") && iniFile.TryGetIntArray(2, 4, out intArray))
					{
						if (intArray.Length >= 4)
						{
							currentData.FxRect = new Rectangle(-intArray[0] / 2 + intArray[2], -intArray[1] / 2 + intArray[3], intArray[0], intArray[1]);
						}
						else
						{
							currentData.FxRect = new Rectangle(-intArray[0] / 2, -intArray[1] / 2, intArray[0], intArray[1]);
						}
					}
					else if (iniFile.KeyEquals("frame_rect") && iniFile.TryGetIntArray(2, 4, out intArray))
					{
						if (intArray.Length >= 4)
						{
							// Same centring as vis_rect, written to the frame rectangle.
							currentData.FrameRect = new Rectangle(intArray[2] - intArray[0] / 2, intArray[3] - intArray[1] / 2, intArray[0], intArray[1]);
						}
						else
						{
							currentData.FrameRect = new Rectangle(-intArray[0] / 2, -intArray[1] / 2, intArray[0], intArray[1]);
						}
					}
					else if (iniFile.KeyEquals("movable"))
					{
						currentData.IsMovable = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("autolink"))
					{
						currentData.AutolinkMode = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("poly") && iniFile.TryGetFloatArray(6, 99, out floatArray))
					{
						// Between 6 and 99 numbers are read as x,y pairs, so the polygon has at
						// least three vertices.
						if (floatArray.Length % 2 != 0)
						{
							iniFile.LogErr("Polygon vertex count must be even number.");
						}
						else
						{
							currentData.SetUsePolygonData(true);
							currentData.PolygonData.VertextArray = floatArray;
						}
					}
					else if (iniFile.KeyEquals("poly_texture"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.TextureId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("poly_atlas"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.AtlasId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("poly_frame"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.AtlasFrame = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("poly_pivot_offset"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.PivotOffset = iniFile.GetVector2();
						currentData.PolygonData.UseAtlasPivot = false;
					}
					else if (iniFile.KeyEquals("poly_orientation"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.Orientation = (PolygonOritentation)iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("poly_sampler"))
					{
						currentData.SetUsePolygonData(true);
						// 1, 2 and 3 pick the other samplers; anything else gives PointWrap.
						switch (iniFile.GetIntValue(0))
						{
							case 1:
								currentData.PolygonData.SamplerState = SamplerState.LinearWrap;
								break;
							case 2:
								currentData.PolygonData.SamplerState = SamplerState.PointClamp;
								break;
							case 3:
								currentData.PolygonData.SamplerState = SamplerState.LinearClamp;
								break;
							default:
								currentData.PolygonData.SamplerState = SamplerState.PointWrap;
								break;
						}
					}
					else if (iniFile.KeyEquals("poly_top_atlas"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.TopAtlasId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("poly_top_frame") && iniFile.TryGetIntArray(1, 999, out intArray))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.TopAtlasFrameArray = intArray;
					}
					else if (iniFile.KeyEquals("poly_top_texture"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.TopTextureId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("poly_bottom_texture"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.BottomTextureId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("poly_top_offset"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.TopOffset = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("poly_bottom_offset"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.BottomOffset = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("poly_mapping"))
					{
						currentData.SetUsePolygonData(true);
						switch (iniFile.GetIntValue(0))
						{
							case 1:
								currentData.PolygonData.TextureMappingMode = PolygonTextureMappingModeEnum.RelativeToPivot;
								break;
							case 2:
								currentData.PolygonData.TextureMappingMode = PolygonTextureMappingModeEnum.FixedRect;
								break;
							case 3:
								currentData.PolygonData.TextureMappingMode = PolygonTextureMappingModeEnum.FixedHeight;
								break;
							default:
								currentData.PolygonData.TextureMappingMode = PolygonTextureMappingModeEnum.RelativeToLevel;
								break;
						}
					}
					else if (iniFile.KeyEquals("poly_phys"))
					{
						currentData.SetUsePolygonData(true);
						currentData.PolygonData.CreatePhysBody = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("phys_remove") && iniFile.GetBoolValue(false))
					{
						// Shapes are cleared, but UsePhysData keeps its value.
						currentData.PhysRectangleList?.Clear();
						currentData.PhysCircleList?.Clear();
						currentData.PhysPolygonList?.Clear();
					}
					else if (iniFile.KeyEquals("phys_bullet"))
					{
						currentData.IsBullet = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("phys_sleeping_allowed"))
					{
						currentData.PhysSleepingAllowed = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("phys_dynamic"))
					{
						currentData.PhysType = iniFile.GetIntValue(0);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_rect") && iniFile.TryGetIntArray(2, 4, out intArray))
					{
						// Only a positive width and height are stored; the rest of the node is
						// unchanged.
						if (intArray[0] <= 0 || intArray[1] <= 0)
						{
							iniFile.LogErr("phys rectangle width and height must be > 0");
						}
						else
						{
							if (currentData.PhysRectangleList == null)
							{
								currentData.PhysRectangleList = new List<Vector4>();
							}
							if (intArray.Length >= 4)
							{
								// Stores the layout that SetFrameRectByPhys reads: 40 20 gives
								// (20, 10, 40, 20), and 40 20 5 0 gives (15, 10, 40, 20).
								currentData.PhysRectangleList.Add(new Vector4(intArray[0] / 2f - intArray[2], intArray[1] / 2f - intArray[3], intArray[0], intArray[1]));
							}
							else
							{
								currentData.PhysRectangleList.Add(new Vector4(intArray[0] / 2f, intArray[1] / 2f, intArray[0], intArray[1]));
							}
							currentData.UsePhysData = true;
						}
					}
					else if (iniFile.KeyEquals("phys_poly") && iniFile.TryGetFloatArray(6, 16, out floatArray))
					{
						if (floatArray.Length % 2 != 0)
						{
							iniFile.LogErr("Phys polygon vertex count must be even number.");
						}
						else
						{
							if (currentData.PhysPolygonList == null)
							{
								currentData.PhysPolygonList = new List<float[]>();
							}
							// The parsed array itself is stored, and CopyValuesFrom later copies
							// it into any node that uses this one as a template.
							currentData.PhysPolygonList.Add(floatArray);
							currentData.UsePhysData = true;
						}
					}
					else if (iniFile.KeyEquals("phys_circle") && iniFile.TryGetIntArray(1, 3, out intArray))
					{
						if (intArray[0] <= 0)
						{
							iniFile.LogErr("phys circle radius must be > 0");
						}
						else
						{
							if (currentData.PhysCircleList == null)
							{
								currentData.PhysCircleList = new List<Vector3>();
							}
							// Three numbers mean radius, x, y. With one number the circle is
							// centred at the origin; with exactly two the second is ignored.
							if (intArray.Length > 2)
							{
								currentData.PhysCircleList.Add(new Vector3(intArray[1], intArray[2], intArray[0]));
							}
							else
							{
								currentData.PhysCircleList.Add(new Vector3(0, 0, intArray[0]));
							}
							currentData.UsePhysData = true;
						}
					}
					else if (iniFile.KeyEquals("phys_mass"))
					{
						currentData.PhysMass = iniFile.GetIntValue(0);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_restitution"))
					{
						currentData.PhysRestitution = iniFile.GetPercentage(100);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_friction"))
					{
						currentData.PhysFriction = iniFile.GetPercentage(100);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_damping"))
					{
						currentData.PhysLinearDamping = iniFile.GetPercentage(100);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_angular_damping"))
					{
						currentData.PhysAngularDamping = iniFile.GetPercentage(100);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_gravity"))
					{
						currentData.PhysGravityScale = iniFile.GetPercentage(100);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_on_collision"))
					{
						// Only the text "0" disables; any other value enables.
						if (iniFile.ValueEquals("0"))
						{
							currentData.PhysOnCollisionEnabled = 0;
						}
						else//true
						{
							currentData.PhysOnCollisionEnabled = 1;
						}
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_rotation"))
					{
						// The flag is inverted: "phys_rotation = 1" means rotation is not fixed.
						currentData.PhysFixedRotation = iniFile.GetBoolValue(false) == false;
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_scale"))
					{
						currentData.PhysFixedScale = iniFile.GetBoolValue(false) == false;
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_center"))
					{
						currentData.PhysLocalCenter = iniFile.GetVector2();
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_sensor"))
					{
						currentData.PhysIsSensor = iniFile.GetBoolValue(false);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_event"))
					{
						currentData.PhysEvent = iniFile.GetBoolValue(false);
						currentData.UsePhysData = true;
					}
					else if (iniFile.KeyEquals("phys_on_activate"))
					{
						currentData.PhysOnActivate = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("ignore_water"))
					{
						currentData.IgnoreWater = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("editor_name"))
					{
						currentData.EditorName = iniFile.Value;
					}
					else if (iniFile.KeyEquals("hp"))
					{
						currentData.MaxHP = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("hp_main"))
					{
						currentData.HPMainPercentage = iniFile.GetPercentage(100);
					}
					else if (iniFile.KeyEquals("hit_on_collision"))
					{
						currentData.HitOnCollision = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("light"))
					{
						currentData.LightOrShadow = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("hit_part"))
					{
						currentData.HitPartId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("path_speed"))
					{
						currentData.PathSpeed = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("path_front"))
					{
						currentData.PathFront = Utils.DegToRad(iniFile.GetIntValue(0));
					}
					else if (iniFile.KeyEquals("path_follow"))
					{
						switch (iniFile.GetIntValue(0))
						{
							case -1:
								currentData.PathFollowMode = PathFollowModeEnum.NoMove;
								break;
							case 1:
								currentData.PathFollowMode = PathFollowModeEnum.Follow;
								break;
							default:
								currentData.PathFollowMode = PathFollowModeEnum.FreeRotation;
								break;
						}
					}
					else if (iniFile.KeyEquals("light_factor"))
					{
						currentData.LightFactor = iniFile.GetPercentage(100);
					}
					else if (iniFile.KeyEquals("fx_mass"))
					{
						currentData.FxMass = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("remcon_factor"))
					{
						currentData.RemconHackSpeedFactor = iniFile.GetPercentage(100);
					}
					else if (iniFile.KeyEquals("remcon_level"))
					{
						currentData.RemconLevel = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("hit_effect"))
					{
						currentData.HitEffectFactor = iniFile.GetPercentage(100);
					}
					else if (iniFile.KeyEquals("score"))
					{
						currentData.Score = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("damage"))
					{
						currentData.Damage = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("use_damage_factor"))
					{
						currentData.UseDamageFactor = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("damage_type"))
					{
						var value = DataUtils.GetDamageTypeByString(iniFile.Value);
						if (value != DamageTypeEnum.Unknown)
						{
							currentData.DamageType = value;
						}
						else
						{
							iniFile.LogErr("Unknown damage type '{0}'", iniFile.Value);
						}
					}
					else if (iniFile.KeyEquals("hardness"))
					{
						currentData.Hardness = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("default_layer"))
					{
						currentData.DefaultLayerNumber = iniFile.GetIntValue(0);
					}
					else if (iniFile.KeyEquals("phys_class"))
					{
						var value = DataUtils.GetPhysClassByString(iniFile.Value);
						if (value != PhysClass.Undefined)
						{
							currentData.PhysClass = value;
						}
						else
						{
							iniFile.LogErr("Unknown hit class '{0}'", iniFile.Value);
						}
					}
					else if (iniFile.KeyEquals("target_class"))
					{
						var value = DataUtils.GetTargetClassByString(iniFile.Value);
						if (value != TargetClass.Undefined)
						{
							currentData.TargetClass = value;
						}
						else
						{
							iniFile.LogErr("Unknown target class '{0}'", iniFile.Value);
						}
					}
					else if (iniFile.KeyEquals("color_mode"))
					{
						currentData.PartColorMode = DataUtils.GetColorModeByString(iniFile.Value);
						if (currentData.PartColorMode == ColorMode.Unknown)
						{
							currentData.PartColorMode = ColorMode.Local;
							iniFile.LogErr("Unknown value for color_mode");
						}
					}
					else if (iniFile.KeyEquals("emitter"))
					{
						currentData.EmitterDataId = iniFile.Value;
					}
					else if (iniFile.KeyEquals("fixed_angle"))
					{
						currentData.IsRotationFixed = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("kill_with_parent"))
					{
						currentData.KillWithParent = iniFile.GetBoolValue(false);
					}
					else if (iniFile.KeyEquals("emitter_space"))
					{
						var value = 1;
						// TryParse writes 0 when the text is not a number, so such text reaches
						// the default branch and is logged.
						int.TryParse(iniFile.Value, out value);
						switch (value)
						{
							case -1:
								currentData.EmitterParticleSpace = ParticleSpace.MyPartBack;
								break;
							case 11:
								currentData.EmitterParticleSpace = ParticleSpace.MainPartFront;
								break;
							case -11:
								currentData.EmitterParticleSpace = ParticleSpace.MainPartBack;
								break;
							case 2:
								currentData.EmitterParticleSpace = ParticleSpace.MyLayerFront;
								break;
							case -2:
								currentData.EmitterParticleSpace = ParticleSpace.MyLayerBack;
								break;
							case 3:
								currentData.EmitterParticleSpace = ParticleSpace.LastParticleLayerFront;
								break;
							case -3:
								currentData.EmitterParticleSpace = ParticleSpace.FirstMainLayerBack;
								break;
							case 4:
								currentData.EmitterParticleSpace = ParticleSpace.LevelFront;
								break;
							case -9:
								currentData.EmitterParticleSpace = ParticleSpace.Distortion;
								break;
							case 1:
								currentData.EmitterParticleSpace = ParticleSpace.MyPartFront;
								break;
							default:
								iniFile.LogErr("Wrong emitter_space = {0}", value);
								break;
						}
					}
					else if (iniFile.KeyEquals("life_time") && iniFile.TryGetFloatRange(ref currentData.LifeTime))
					{
						// Milliseconds become seconds through the range's division: 2000 becomes
						// 2.
						currentData.LifeTime /= 1000; // to seconds
					}
					else
					{
						// Any property key not matched above is logged and otherwise ignored.
						iniFile.LogErr("Unknown part command");
					}
				}
			}
		}

		/// <summary>
		/// Returns just the part id, so logs and debug views show the node by its id alone.
		/// </summary>
		public override string ToString()
		{
			return Id;
		}
	}
}
