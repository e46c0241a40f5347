/*
 * Holds one float per item level and clamps the lookup. With values {1, 2, 3}, level 5 returns 3,
 * while a negative level or an empty or null array returns 0.
 */
namespace SyreVel.JnG
{
    public class HeroItemDataParam
    {
        float[] _valueArray;

        public HeroItemDataParam(float[] valueArray)
        {
            _valueArray = valueArray;
        }

        public float GetValue(int level)
        {
            if (_valueArray.IsNullOrEmpty() || level < 0) return 0;
            if (level >= _valueArray.Length) return _valueArray[_valueArray.Length - 1];
            return _valueArray[level];
        }
    }
}
