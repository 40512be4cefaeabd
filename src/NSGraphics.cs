using System.Drawing;
using System.Drawing.Imaging;

namespace ZalviMex
{
	/// <summary>
	/// Common Function (Graphics)
	/// </summary>
	public class NSGraphics
	{
        /// <summary>
        /// These are shared static fields, so concurrent calls would overwrite each other's
        /// rectangles.
        /// </summary>
        static Rectangle srcRect = new Rectangle();
        static Rectangle destRect = new Rectangle();
        static ImageAttributes ia = new ImageAttributes();
        /// <summary>
        /// Method for tiling a background image with the given size
        /// </summary>
        /// <param name="imageSource">The source for the image to use</param>
        /// <param name="newWidth">Width of the new image</param>
        /// <param name="newHeight">Height of the new image</param>
        public static Bitmap MakeBackgroundImage(Bitmap imageSource, int newWidth, int newHeight)
        {
            // Aquamarine pixels in the source are drawn as transparent, so that colour acts as the
            // mask in the tile.
            ia.SetColorKey(Color.Aquamarine, Color.Aquamarine);
            Bitmap newImage = new Bitmap(newWidth, newHeight);
            Graphics g = Graphics.FromImage(newImage);

            // One extra tile covers the remainder; e.g. width 100 with a 30-pixel tile gives
            // 100/30+1 = 4 tiles, reaching 120, and the overhang is clipped. A zero-width source
            // throws DivideByZeroException.
            int repeatCountX = (newImage.Width / imageSource.Width) + 1;
            int repeatCountY = (newImage.Height / imageSource.Height) + 1;
            srcRect.X = 0;
            srcRect.Y = 0;
            srcRect.Width = imageSource.Width;
            srcRect.Height = imageSource.Height;
            // Tiles are drawn at source size, never scaled; only the destination position changes
            // per step.
            destRect.Width = imageSource.Width;
            destRect.Height = imageSource.Height;

            for (int i = 0; i < repeatCountX; i++)
            {
                destRect.X = i * imageSource.Width;
                for (int j = 0; j < repeatCountY; j++)
                {
                    destRect.Y = j * imageSource.Height;
                    g.DrawImage(imageSource,
                                destRect,
                                srcRect.X,
                                srcRect.Y,
                                srcRect.Width,
                                srcRect.Height,
                                GraphicsUnit.Pixel,
                                ia
                                );
                }
            }
            // The caller owns the returned bitmap and must dispose it; only the Graphics is
            // released here.
            g.Dispose();
            return newImage;
        } //MakeBackgroundImage

	} // NSGraphics
}
