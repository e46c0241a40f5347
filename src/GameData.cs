namespace SyreVel
{
    /// <summary>
    /// DataUtils imports this class's members with "using static"; none are read yet.
    /// </summary>
    public static class GameData
    {
    }
}
