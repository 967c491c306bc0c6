using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFImage : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFImage. The pixel count is expected to be width*height, for example 4*2
	    /// gives 8 ints.
	    /// </summary>
	    protected EventInSFImage () : base (SFImage) { } 
	
	    /// <summary>
	    /// Set the value of a SFImage node.
	    /// </summary>
	    /// <param name="width">Width of the image in Pixels.</param>
	    /// <param name="height">Height of the image in Pixels.</param>
	    /// <param name="components">Number of components per pixel.</param>
	    /// <param name="pixels">All pixel values.</param>
	    public abstract void SetValue (int width, int height, int components, int[] pixels);
	}
}
