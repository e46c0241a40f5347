/*
 * A text field with no label width, narrowed to 40 pixels for emitter timeline markers.
 */
namespace SyreVel.Editor
{
    public class EmitterTimeField : TextField
    {
        public EmitterTimeField(Panel panel) : base(panel)
        {
            LabelWidth = 0;
            Width = 40;
        }
    }
}
