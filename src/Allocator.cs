/*
 * Pools reusable game, render and helper objects so that repeated creation and release reuse
 * instances instead of allocating new ones. Each Get method asks its InstanceBuffer for a stored
 * instance and builds a new one when none comes back, re-initializing reused ones as needed. Most
 * Delete methods reset the instance and put it back in the same buffer. Game objects instead enter
 * a ten-slot cooldown ring that Update advances once per call: ClearResources runs partway through
 * and the objects are dropped at the end. List deletes come in an owning form, which destroys and
 * deletes every element, and an aliasing form, which only empties the list.
 */
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace SyreVel
{
  // This is not the best attempt at automatic memory management here, but it does reduce GC calls at least
  public class Allocator
  {
    /// <summary>
    /// Number of slots in the cooldown ring; a deleted game object stays in the ring for this many
    /// Update calls before its slot list is emptied.
    /// </summary>
    private const int GoCooldownLength = 10;
    /// <summary>
    /// Ring index whose objects get ClearResources; it must stay below GoCooldownLength. Traced: an
    /// object deleted before Update 1 is in slot k after Update k, so ClearResources runs on the
    /// 6th Update and the object leaves the ring on the 10th.
    /// </summary>
    private const int GoCooldownClearResources = 5;
    #region Containers

    /// <summary>
    /// Every buffer gets an initial capacity of 4096, passed to the InstanceBuffer constructor.
    /// </summary>
    private InstanceBuffer<Transformation> Transformations = new InstanceBuffer<Transformation>(4096);
    private InstanceBuffer<GameObject> GameObjects = new InstanceBuffer<GameObject>(4096);
    private InstanceBuffer<List<GameObject>> GameObjectLists = new InstanceBuffer<List<GameObject>>(4096);
    
    private InstanceBuffer<Particle> Particles = new InstanceBuffer<Particle>(4096);
    private InstanceBuffer<List<Particle>> ParticleLists = new InstanceBuffer<List<Particle>>(4096);
    private InstanceBuffer<StripLine> StripLines = new InstanceBuffer<StripLine>(4096);
    private InstanceBuffer<List<StripLine>> StripLineLists = new InstanceBuffer<List<StripLine>>(4096);
    /// <summary>
    /// Four times the other capacities (16384), since polygon vertices are requested in larger
    /// numbers than the other types.
    /// </summary>
    private InstanceBuffer<PolygonVertex> PolygonVertices = new InstanceBuffer<PolygonVertex>(4096*4);
    private InstanceBuffer<List<PolygonVertex>> PolygonVertexLists = new InstanceBuffer<List<PolygonVertex>>(4096);
    private InstanceBuffer<PolygonRenderer> PolygonRenderers = new InstanceBuffer<PolygonRenderer>(4096);
    private InstanceBuffer<SpriteAnimator> SpriteAnimators = new InstanceBuffer<SpriteAnimator>(4096);
    private InstanceBuffer<SpriteRenderer> SpriteRenderers = new InstanceBuffer<SpriteRenderer>(4096);
    /// <summary>
    /// Vertex arrays are pooled in size buckets (up to 8, 16, 32 and larger) so a request can reuse
    /// an array at least as long as it needs.
    /// </summary>
    private InstanceBuffer<BatchVertextTextured[]> BatchVertextTextured8 = new InstanceBuffer<BatchVertextTextured[]>(4096);
    private InstanceBuffer<BatchVertextTextured[]> BatchVertextTextured16 = new InstanceBuffer<BatchVertextTextured[]>(4096);
    private InstanceBuffer<BatchVertextTextured[]> BatchVertextTextured32 = new InstanceBuffer<BatchVertextTextured[]>(4096);
    private InstanceBuffer<BatchVertextTextured[]> BatchVertextTexturedLarge = new InstanceBuffer<BatchVertextTextured[]>(4096);

    /// <summary>
    /// Length used for new arrays in the large bucket; it only ever grows, to the biggest size
    /// requested so far.
    /// </summary>
    private int BatchVertextTexturedLargeSize = 64;

    private InstanceBuffer<List<Vector2>> Vector2Lists = new InstanceBuffer<List<Vector2>>(4096);
    private InstanceBuffer<Vector2[]> RectangleVertices = new InstanceBuffer<Vector2[]>(4096);

    /// <summary>
    /// Ring of lists of deleted game objects; slot 0 collects this frame's deletions and higher
    /// slots are older.
    /// </summary>
    private List<GameObject>[] GoCooldown = new List<GameObject>[GoCooldownLength];

    #endregion

    #region Public functions

    public Allocator()
    {
      // Fills every slot up front so Update and DeleteGameObject never meet a null list.
      for (var i = 0; i < GoCooldown.Length; i++)
      {
        GoCooldown[i] = new List<GameObject>();
      }
    }

    public void Update()
    {
      // In editor we are using inneficient way of iterating over things, so we aren't locking
      // any components here, also avoid memory leaks after 
      if (GameCore.IsEditorEnabled)
      {
        // In the editor every slot is emptied without calling ClearResources and the ring does not
        // rotate.
        for (var i = 0; i < GoCooldown.Length; i++)
        {
          GoCooldown[i].Clear();
        }
        return;
      }

      var go = GoCooldown[GoCooldownClearResources];
      var count = go.Count;
      // Uses the count read before the loop, so objects added to this list during ClearResources
      // are not visited in this call.
      for (var i = 0; i < count; i++)
      {
        go[i].ClearResources();
      }

      // The oldest slot; its objects have passed ClearResources four Updates earlier and are
      // dropped here.
      var buffer = GoCooldown[GoCooldown.Length - 1];

      // At some point we cannot clear resources of anything so we can return object back to cooldown
      buffer.Clear();

      // Push elements door by one place
      for (var i = GoCooldown.Length - 1; i > 0; i--)
      {
        GoCooldown[i] = GoCooldown[i - 1];
      }
      GoCooldown[0] = buffer;
    }

    // Exceptions in destroy functions are considered a bug, all paramters
    // are (hopefully) possible to set to null, returning value is used 
    // to additionally check that lists are returned and not stale paramters

    public Transformation GetTransformation()
    {
      var object_ = this.Transformations.Get();
      // InstanceBuffer.Get yields null when nothing is stored, so a fresh instance is built
      // instead.
      if (object_ == null) return new Transformation();
      return object_;
    }

    public void DeleteTransformation(Transformation t)
    {
      if (t == null) return;
      // Resets the transformation before it goes back in the buffer so the next GetTransformation
      // does not hand out old state.
      t.ClearTransformation(false);
      this.Transformations.Put(t);
    }

    public GameObject GetGameObject()
    {
      var object_ = this.GameObjects.Get();
      if (object_ == null) return new GameObject();
      return object_;
    }

    public void DeleteGameObject(GameObject go)
    {
      if (go == null) return;
      // Game objects are not reset here; they wait in the cooldown ring and get ClearResources
      // during a later Update.
      this.GoCooldown[0].Add(go);
    }

    public List<GameObject> GetGameObjectList()
    {
      // A pooled list may carry a larger capacity than a fresh one; its contents were cleared when
      // it was deleted.
      return this.GameObjectLists.Get() ?? new List<GameObject>();
    }

    public List<GameObject> GetGameObjectList(int capacity)
    {
      // The capacity is applied only when a new list is built; a pooled list keeps whatever
      // capacity it already had.
      return this.GameObjectLists.Get() ?? new List<GameObject>(capacity);
    }

    public List<GameObject> CloneGameObjectList(List<GameObject> other)
    {
      var result = this.GetGameObjectList();
      // Copies only references, so the result aliases the same game objects and should be released
      // with DeleteAliasingGameObjectList.
      Utils.AddList(result, other);
      return result;
    }

    public List<GameObject> DeleteOwningGameObjectList(List<GameObject> l)
    {
      if (l == null) return null;
      var count = l.Count;
      for (var i = 0; i < count; i++)
      {
        // Each element is destroyed first and then queued in the cooldown ring, so the list must
        // own its objects and hold no nulls.
        l[i].Destroy();
        DeleteGameObject(l[i]);
      }
      l.Clear();
      this.GameObjectLists.Put(l);
      return null;
    }

    public List<GameObject> DeleteAliasingGameObjectList(List<GameObject> l)
    {
      if (l == null) return null;
      // Only the list is recycled; the game objects stay alive for whoever else references them.
      l.Clear();
      this.GameObjectLists.Put(l);
      return null;
    }

    public Particle GetParticle()
    {
      var object_ = this.Particles.Get();
      if (object_ == null) return new Particle();
      return object_;
    }

    public void DeleteParticle(Particle p)
    {
      if (p == null) return;
      // Reset before pooling, same as transformations.
      p.ClearParticle();
      this.Particles.Put(p);
    }

    public List<Particle> GetParticleList()
    {
      return this.ParticleLists.Get() ?? new List<Particle>();
    }

    public List<Particle> DeleteOwningParticleList(List<Particle> l)
    {
      if (l == null) return null;
      var count = l.Count;
      for (var i = 0; i < count; i++)
      {
        // Same owning pattern: destroy, then reset and pool each particle.
        l[i].Destroy();
        DeleteParticle(l[i]);
      }
      l.Clear();
      this.ParticleLists.Put(l);
      return null;
    }

    public List<Particle> DeleteAliasingParticleList(List<Particle> l)
    {
      if (l == null) return null;
      l.Clear();
      this.ParticleLists.Put(l);
      return null;
    }

    public StripLine GetStripLine(Layer l)
    {
      var object_ = this.StripLines.Get();
      // A reused strip line gets the requested layer assigned, matching what the constructor takes
      // for a new one.
      if (object_ == null) return new StripLine(l);
      object_.MyLayer = l;
      return object_;
    }

    public void DeleteStripLine(StripLine s)
    {
      if (s == null) return;
      s.ClearStripLine();
    }

    public List<StripLine> GetStripLineList()
    {
      return this.StripLineLists.Get() ?? new List<StripLine>();
    }

    public List<StripLine> DeleteOwningStripLineList(List<StripLine> l)
    {
      if (l == null) return null;
      var count = l.Count;
      for (var i = 0; i < count; i++)
      {
        l[i].Destroy();
        DeleteStripLine(l[i]);
      }
      l.Clear();
      this.StripLineLists.Put(l);
      return null;
    }

    public List<StripLine> DeleteAliasingStripLineList(List<StripLine> l)
    {
      if (l == null) return null;
      l.Clear();
      this.StripLineLists.Put(l);
      return null;
    }

    public PolygonVertex GetPolygonVertex(Vector2 position)
    {
      var object_ = this.PolygonVertices.Get();
      if (object_ == null) return new PolygonVertex(position);
      // Color is set back to white on reuse so a recycled vertex does not keep the color of its
      // previous use.
      object_.Position = position;
      object_.Color = Color.White;
      return object_;
    }

    public PolygonVertex GetPolygonVertex(Vector2 position, Color color)
    {
      var object_ = this.PolygonVertices.Get();
      if (object_ == null) return new PolygonVertex(position, color);
      object_.Position = position;
      object_.Color = color;
      return object_;
    }

    public PolygonVertex ClonePolygonVertex(PolygonVertex v)
    {
      // Makes a separate vertex with the same position and color, so the clone can be deleted on
      // its own.
      return this.GetPolygonVertex(v.Position, v.Color);
    }

    public void DeletePolygonVertex(PolygonVertex v)
    {
      if (v == null) return;
      // Vertices go back without a reset; GetPolygonVertex overwrites position and color on reuse.
      this.PolygonVertices.Put(v);
    }

    public List<PolygonVertex> GetPolygonVertexList()
    {
      return this.PolygonVertexLists.Get() ?? new List<PolygonVertex>();
    }

    public List<PolygonVertex> DeleteOwningPolygonVertexList(List<PolygonVertex> l)
    {
      if (l == null) return null;
      var count = l.Count;
      for (var i = 0; i < count; i++)
      {
        // Polygon vertices have no Destroy step, so owning deletion only returns each one to the
        // pool.
        DeletePolygonVertex(l[i]);
      }
      l.Clear();
      this.PolygonVertexLists.Put(l);
      return null;
    }

    public List<PolygonVertex> DeleteAliasingPolygonVertexList(List<PolygonVertex> l)
    {
      if (l == null) return null;
      l.Clear();
      this.PolygonVertexLists.Put(l);
      return null;
    }

    public PolygonRenderer GetPolygonRenderer(PolygonData data, GameObject go)
    {
      var object_ = this.PolygonRenderers.Get();
      if (object_ == null) object_ = new PolygonRenderer();
      // Unlike most getters, Init runs on both new and reused renderers, so every renderer comes
      // out tied to the given data and game object.
      object_.Init(data, go);
      return object_;
    }

    public void DeletePolygonRenderer(PolygonRenderer p)
    {
      if (p == null) return;
      p.ClearPolygonRenderer();
      this.PolygonRenderers.Put(p);
    }

    public SpriteAnimator GetSpriteAnimator()
    {
      var object_ = this.SpriteAnimators.Get();
      if (object_ == null) return new SpriteAnimator();
      return object_;
    }

    public void DeleteSpriteAnimator(SpriteAnimator s)
    {
      if (s == null) return;
      s.ClearSpriteAnimator();
      this.SpriteAnimators.Put(s);
    }

    public SpriteRenderer GetSpriteRenderer(SpriteAtlas atlas, string skinSuffix = null)
    {
      var object_ = this.SpriteRenderers.Get();
      if (object_ == null) return new SpriteRenderer(atlas, skinSuffix);
      // A reused renderer is pointed at the new atlas and skin suffix, matching the constructor
      // arguments of a new one.
      object_.SetAtlas(atlas, skinSuffix);
      return object_;
    }

    public void DeleteSpriteRenderer(SpriteRenderer s)
    {
      if (s == null) return;
      s.ClearSpriteRenderer();
      this.SpriteRenderers.Put(s);
    }

    public BatchVertextTextured[] GetBatchVertextTextured(int size)
    {
      BatchVertextTextured[] result = null;
      var counter = size;

      // The bucket is chosen by the requested size. Example: a request for 5 looks in the 8 bucket
      // and, if that is empty, returns a new array of length 8.
      if (size <= 8)
      {
        result = this.BatchVertextTextured8.Get();
        counter = 8;
      }
      else if (size <= 16)
      {
        result = this.BatchVertextTextured16.Get();
        counter = 16;
      }
      else if (size <= 32)
      {
        result = this.BatchVertextTextured32.Get();
        counter = 32;
      }
      else
      {
        result = this.BatchVertextTexturedLarge.Get();
        // Example: with a large size of 64, a request for 40 builds arrays of 64; a request for
        // 100 raises the large size to 100, so later large arrays hold at least 100.
        counter = System.Math.Max(size, this.BatchVertextTexturedLargeSize);
        this.BatchVertextTexturedLargeSize = counter;
      }
      // A pooled large array can be shorter than the request, so the length is checked and a new
      // array of the bucket length is built when it is too short.
      if (result == null || result.Length < size) return new BatchVertextTextured[counter];
      return result;
    }

    public void DeleteBatchVertextTextured(BatchVertextTextured[] a)
    {
      if (a == null) return;
      // The bucket is chosen by array length, not by the size first requested, so an array of 64
      // goes back to the large bucket. Contents are not cleared.
      if (a.Length <= 8)
      {
        this.BatchVertextTextured8.Put(a);
      }
      else if (a.Length <= 16)
      {
        this.BatchVertextTextured16.Put(a);
      }
      else if (a.Length <= 32)
      {
        this.BatchVertextTextured32.Put(a);
      }
      else
      {
        this.BatchVertextTexturedLarge.Put(a);
      }
    }

    public List<Vector2> GetVector2List()
    {
      return this.Vector2Lists.Get() ?? new List<Vector2>();
    }

    public List<Vector2> DeleteVector2List(List<Vector2> l)
    {
      if (l == null) return null;
      l.Clear();
      this.Vector2Lists.Put(l);
      return null;
    }

    public Vector2[] GetRectangleVertices()
    {
      // Four vectors, one per rectangle corner; pooled arrays come back with the values they held
      // before.
      return this.RectangleVertices.Get() ?? new Vector2[4];
    }

    public Vector2[] DeleteRectangleVertices(Vector2[] r)
    {
      if (r == null) return null;
      this.RectangleVertices.Put(r);
      return null;
    }

    /// <summary>
    /// Forwards to every buffer's own Report, one call per pooled type.
    /// </summary>
    public void Report()
    {
      this.Transformations.Report();
      this.GameObjects.Report();
      this.GameObjectLists.Report();
      this.Particles.Report();
      this.ParticleLists.Report();
      this.StripLines.Report();
      this.StripLineLists.Report();
      this.PolygonVertices.Report();
      this.PolygonVertexLists.Report();
      this.PolygonRenderers.Report();
      this.SpriteAnimators.Report();
      this.SpriteRenderers.Report();
      this.BatchVertextTextured8.Report();
      this.BatchVertextTextured16.Report();
      this.BatchVertextTextured32.Report();
      this.BatchVertextTexturedLarge.Report();
      this.Vector2Lists.Report();
      this.RectangleVertices.Report();
    }

    public string FormatGameForDebug()
    {
      // Each pair shows a buffer's Position against its Capacity for the game-side pools.
      return string.Format(
        "Alloc - Game: trn {0} / {1},  go {2} / {3}, gol {4} / {5}",
           this.Transformations.Position, this.Transformations.Capacity,
           this.GameObjects.Position, this.GameObjects.Capacity,
           this.GameObjectLists.Position, this.GameObjectLists.Capacity
        );
    }

    public string FormatRenderAForDebug()
    {
      return string.Format(
        "Alloc - Render: prt {0} / {1}, prtl {2} / {3}, str {4} / {5}, strl {6} / {7}, pv {8} / {9}, pvl {10} / {11}, pr {12} / {13}",
           this.Particles.Position, this.Particles.Capacity,
           this.ParticleLists.Position, this.ParticleLists.Capacity,
           this.StripLines.Position, this.StripLines.Capacity,
           this.StripLineLists.Position, this.StripLineLists.Capacity,
           this.PolygonVertices.Position, this.PolygonVertices.Capacity,
           this.PolygonVertexLists.Position, this.PolygonVertexLists.Capacity,
           this.PolygonRenderers.Position, this.PolygonRenderers.Capacity
        );
    }

    public string FormatRenderBForDebug()
    {
      return string.Format(
        "Alloc - Render: sa {0} / {1}, sr {2} / {3}, bvt8 {4} / {5}, bvt16 {6} / {7}, bvt32 {8} / {9}, bvtl {10} / {11}",
           this.SpriteAnimators.Position, this.SpriteAnimators.Capacity,
           this.SpriteRenderers.Position, this.SpriteRenderers.Capacity,
           this.BatchVertextTextured8.Position, this.BatchVertextTextured8.Capacity,
           this.BatchVertextTextured16.Position, this.BatchVertextTextured16.Capacity,
           this.BatchVertextTextured32.Position, this.BatchVertextTextured32.Capacity,
           this.BatchVertextTexturedLarge.Position, this.BatchVertextTexturedLarge.Capacity
        );
    }

    public string FormatHelpersForDebug()
    {
      return string.Format(
        "Helpers: v2l {0} / {1}, rv {2} / {3}",
           this.Vector2Lists.Position, this.Vector2Lists.Capacity,
           this.RectangleVertices.Position, this.RectangleVertices.Capacity
        );
    }
    #endregion
  }
}
