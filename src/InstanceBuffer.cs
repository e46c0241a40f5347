/*
 * A fixed-capacity stack of reusable instances: Put pushes, Get pops the most recently stored
 * item, and Position is the top index, with -1 meaning empty.
 */
using static SyreVel.GameCore;

namespace SyreVel
{
  public class InstanceBuffer<T> where T : class
  {
    private T[] _array;

    public int Capacity
    {
      get { return _array.Length; }
    }

    public int Position { get; protected set; }

    public InstanceBuffer(int bufferSize)
    {
      _array = new T[bufferSize];
      this.Position = -1;
    }

    /// <summary>
    /// Returns null when empty, so the caller must create an instance itself. The popped slot is
    /// cleared so the pool stops referencing it.
    /// </summary>
    public T Get() 
    {
      if (Position >= 0)
      {
        T val = _array[Position];
        _array[Position] = null;
        --Position;
        return val;
      }

      return null;
    }

    /// <summary>
    /// Null is ignored, and when the buffer is full the item is silently dropped.
    /// </summary>
    public void Put(T item) 
    {
      if (item == null)
        return;

      //Store instance
      if (Position < _array.Length - 1)
        _array[++Position] = item;
    }

    public void Report()
    {
    }
  }
}
