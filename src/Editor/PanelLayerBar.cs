/*
 * Shows one stacked button per layer of the current level and uses them to select layers and to
 * switch each layer's IsEnabledByEditor flag. Refresh rebuilds all buttons, colouring each one by
 * its custom colour, by whether it is the main layer, or by its scroll speed relative to the main
 * layer. The click handlers change CurrentLayer or the enabled flags and then request a refresh so
 * that the bar is rebuilt.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Editor
{
    public class PanelLayerBar : Panel
    {
        private SpriteAtlas _atlasButton;

        public PanelLayerBar(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
			_atlasButton = GameCore.GlobalContent.GetSpriteAtlas("editor_button");
        }

        public void Refresh()
        {
            // Buttons are recreated rather than updated, so after the call they reflect the layer
            // list as it is at that moment.
            RemoveAllComponents();

            int py = TitleBarHeight + 1;

            int n = 0;
            foreach (Layer layer in Editor.CurrentLevel.LayerList)
            {
                n++;

                Button butt = new Button(_atlasButton, this);
                // The caption is the 1-based position in LayerList; the branches below may replace
                // it.
                butt.Caption = "" + n;
                butt.UserData = layer;
                butt.HasClickEffect = false;
                butt.OnClick += OnButtonClick;
                butt.OnDoubleClick += OnButtonDoubleClick;
                butt.OnRightClick += OnButtonRightClick;



                // Black means no custom colour; a main layer with a custom colour keeps its number
                // instead of "M".
                if (layer.EditorButtonColor != Color.Black)
                {  // Layer's editor color
                    butt.BackgroundColor = layer.EditorButtonColor;
                    if (layer == Editor.CurrentLevel.MainLayer)
                        butt.ForegroundColor = new Color(255, 240, 0, 255);  // main layer will show a yellow caption
                    else
                        butt.ForegroundColor = new Color(200, 200, 200, 255);
                }
                else if (layer == Editor.CurrentLevel.MainLayer)
                {  // Main layer
                    butt.BackgroundColor = new Color(100, 90, 70, 240);
                    butt.ForegroundColor = new Color(255, 240, 0, 255);  // main layer will show a yellow caption
                    butt.Caption = "M";
                }
                else if (layer.ScrollFactor.X < Editor.CurrentLevel.MainLayer.ScrollFactor.X)
                {
                    butt.BackgroundColor = new Color(70, 110, 140, 240);
                    butt.ForegroundColor = new Color(200, 200, 200, 255);
                }
                else if (layer.ScrollFactor.X > Editor.CurrentLevel.MainLayer.ScrollFactor.X)
                {
                    butt.BackgroundColor = new Color(70, 120, 90, 240);
                    butt.ForegroundColor = new Color(200, 200, 200, 255);
                }
                else
                {
                    butt.BackgroundColor = new Color(100, 70, 50, 240);
                    butt.ForegroundColor = new Color(200, 200, 200, 255);
                }
                if (layer.EditorButtonCaption != null)
                    butt.Caption = layer.EditorButtonCaption;



                butt.Tooltip = string.Format("Layer: {0}", layer.Id);


                if (layer == Editor.CurrentLayer)
                {  // Selected layer
                    butt.AtlasFrameNumber = 1;
                    butt.SetHighlited();
                    // This runs after the colour branches, so the selected layer is red whatever
                    // its other colour.
                    butt.BackgroundColor = new Color(190, 20, 0, 240);
                }
                else
                { 
                    butt.AtlasFrameNumber = 0;
                }

                if (!layer.IsEnabledByEditor)
                {  // Disabled layer
                    butt.Enabled = false;
                }
                else
                {
                    butt.Enabled = true;
                }

                butt.Position.X = 2;
                butt.Position.Y = py;
                butt.Width = 32;
                butt.Height = 32;
                py += butt.Height;
            }

            // With three layers the height becomes TitleBarHeight + 1 + 96 + 2.
            Height = py + 2;
        }


        private bool IsOtherLayerEnabled()
        {
            foreach (Layer layer in Editor.CurrentLevel.LayerList)
            {
                if (layer != Editor.CurrentLayer)
                {
                    if (layer.IsEnabledByEditor)
                        return true;
                }
            }
            return false;
        }


        private void OnButtonClick(Button button)
        {
            // Computed before CurrentLayer changes, so if only the old layer was enabled, the solo
            // view moves to the clicked layer.
            bool hasOtherLayersEnabled = IsOtherLayerEnabled();

            if (button.UserData.GetType() == typeof(Layer))
            {
                Editor.UnselectAll(false);
                Editor.CurrentLayer = (button.UserData as Layer);

                if (!hasOtherLayersEnabled)
                {  // other layers are not enabled, enable the current layer only, and disable all others
                    foreach (Layer layer in Editor.CurrentLevel.LayerList)
                        layer.IsEnabledByEditor = false;
                    Editor.CurrentLayer.IsEnabledByEditor = true;
                }
                Editor.RequestRefreshLayerBar();
            }
        }
        private void OnButtonDoubleClick(Button button)
        { 
            bool hasOtherLayersEnabled = IsOtherLayerEnabled();

            // Acts on Editor.CurrentLayer: if any other layer is enabled, all others are disabled;
            // otherwise all are enabled again.
            foreach (Layer layer in Editor.CurrentLevel.LayerList)
            {
                if (layer != Editor.CurrentLayer)
                    layer.IsEnabledByEditor = !hasOtherLayersEnabled;
            }
            Editor.CurrentLayer.IsEnabledByEditor = true;

            Editor.RequestRefreshLayerBar();
        }
        private void OnButtonRightClick(Button button)
        {
            Layer layer = (button.UserData as Layer);
            // May hide the current layer too; the button updates at once, and the requested
            // refresh then rebuilds it.
            layer.IsEnabledByEditor = !layer.IsEnabledByEditor;
            button.Enabled = layer.IsEnabledByEditor;
            Editor.RequestRefreshLayerBar();
        }
    }
}
