/*
 * Finds particle emitter definitions that no part definition refers to, logs them and returns
 * them. Emitters and parts are each gathered from the global content first and then from the
 * level's content. Each emitter is checked against every part by a depth-first search through the
 * part's child tree. Emitters with no match are collected, logged one id per line with an
 * unused-of-total count, and returned.
 */
using System.Collections.Generic;

namespace SyreVel.Debug
{
	public static class DebugUtils
	{
    public static List<ParticleEmitterData> DumpUnusedEmitters(GameLevel level)
    {
			List<ParticleEmitterData> allEmitters = GetAllParticleEmitterData(level);
			List<ParticleEmitterData> unusedList = new();
			foreach (var emitter in allEmitters)
      {
				bool isUsed = false;
				foreach (var layer in level.LayerList)
				{
					foreach (var part in GetAllPartData(level))
					{
						// A match anywhere in a part tree settles this emitter; the flag also
						// breaks the outer loop so no further parts are searched.
						if (IsUsingEmitterData(part, emitter))
						{
							isUsed = true;
							break;
						}
					}
					if (isUsed)
						break;
				}
				if (!isUsed)
					unusedList.Add(emitter);
			}

			GameCore.Log("--- Dump of unused emitters ---");
			foreach (var emitter in unusedList)
				GameCore.Log("  {0}", emitter.Id);
			// Example: with 3 of 40 emitters unreferenced this logs "Total count: 3 / 40".
			GameCore.Log("Total count: {0} / {1}", unusedList.Count, allEmitters.Count);
			GameCore.Log("------");

			return unusedList;
		}

		/// <summary>
		/// Checks this object's own emitter, then recurses into the front children and then the
		/// back children; a null child list ends that branch.
		/// </summary>
		private static bool IsUsingEmitterData(GameObject go, ParticleEmitterData data)
    {
			if (go.Emitter != null && go.Emitter.Data == data)
				return true;
			if (go.ChildObjectListFront != null)
				foreach (var child in go.ChildObjectListFront)
        {
					if (IsUsingEmitterData(child, data))
						return true;
				}
			if (go.ChildObjectListBack != null)
				foreach (var child in go.ChildObjectListBack)
				{
					if (IsUsingEmitterData(child, data))
						return true;
				}
			return false;
		}

		private static bool IsUsingEmitterData(PartData partData, ParticleEmitterData data)
    {
			// Checks this node first, then recurses depth-first through ChildList; a null
			// ChildList ends that branch.
			if (partData.EmitterData == data)
				return true;
			if (partData.ChildList != null)
				foreach (var child in partData.ChildList)
        {
					if (IsUsingEmitterData(child, data))
						return true;
				}
			return false;
		}

		private static List<ParticleEmitterData> GetAllParticleEmitterData(GameLevel level)
    {
			List<ParticleEmitterData> list = new();
			// Global entries come first, then level entries; an object present in both
			// dictionaries appears twice.
			list.AddRange(GameCore.GlobalContent.ParticleEmitterDatas.Values);
			list.AddRange(level.Content.ParticleEmitterDatas.Values);
			return list;
		}

		private static List<PartData> GetAllPartData(GameLevel level)
		{
			List<PartData> list = new();
			list.AddRange(GameCore.GlobalContent.PartDatas.Values);
			list.AddRange(level.Content.PartDatas.Values);
			return list;
		}

	}
}
