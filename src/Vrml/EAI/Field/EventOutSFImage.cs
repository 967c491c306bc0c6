using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFImage : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFImage. The pixel buffer should hold width*height ints, for example 16
	    /// for a 4x4 image.
	    /// </summary>
	    protected EventOutSFImage () : base (SFImage) { }
	
	    /// <summary>
	    /// Get the width of the image.
	    /// </summary>
	    /// <returns>Width in Pixels.</returns>
	    public abstract int GetWidth ();

	    /// <summary>
	    /// Get the height of the image.
	    /// </summary>
	    /// <returns>Height in Pixels.</returns>
	    public abstract int GetHeight ();
	
	    /// <summary>
	    /// Get the number of components per pixel.
	    /// </summary>
	    /// <returns>Number of components per pixel.</returns>
	    public abstract int GetComponents ();
	
	    /// <summary>
	    /// Get all the pixel values.
	    /// </summary>
	    /// <returns>All pixel values.</returns>
	    public abstract int[] GetPixels ();
	
	    /// <summary>
	    /// Get all the pixel values.
	    /// </summary>
	    /// <param name="pixels">All pixel values.</param>
	    public abstract void GetPixels (int[] pixels);
	}
}
