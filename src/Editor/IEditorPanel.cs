namespace SyreVel.Editor
{
    /// <summary>
    /// Defines base interface for object which are able to update and draw itself on editors's panel.
    /// </summary>
    public interface IEditorPanel
    {
        /// <summary>
        /// Update an object.
        /// </summary>
        /// <param name="elapsedTime">Elapsed time.</param>
        void Update(float elapsedTime);

        /// <summary>
        /// Draw an object.
        /// </summary>
        void Draw();
    }
}
