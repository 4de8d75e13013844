/*
 * Pairs a region of a texture with the quadrangle it is drawn into and a colour adjustment. The
 * texture region is fixed after construction, while the display area and colour can be replaced.
 * ToString formats all three with the invariant culture.
 */
using System.Globalization;

namespace Dalrovo.MediaFramework.Graphics
{
    public class Graphic
    {
        #region Constructors

        public Graphic(TextureArea textureArea, MutableQuadrangle displayArea, Color colorAdjustment)
        {
            TextureArea = textureArea;
            DisplayArea = displayArea;
            ColorAdjustment = colorAdjustment;
        }

        #endregion

        #region Properties

        public TextureArea TextureArea { get; private set; }

        public MutableQuadrangle DisplayArea { get; set; }

        public Color ColorAdjustment { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Texture:[{0}], Display:[{1}], Color:[{2}]", TextureArea, DisplayArea, ColorAdjustment);
        }

        #endregion
    }
}
