using System;
using System.Net;
using System.Configuration;
using System.Reflection;

using Vrml;
using Vrml.EAI;

namespace Vrml.EAI
{
	/// <summary>
	/// This class provides some methods to connect to an existing browser.
	/// </summary>
	public class BrowserFactory
	{
	    /// <summary>
	    /// Stays null until SetBrowserFactoryImpl sets it or the first GetBrowser call loads the
	    /// configured class; after that every GetBrowser call reuses the same instance.
	    /// </summary>
	    private static BrowserFactoryImpl browserFactoryImpl_ = null;

	    // Prevent the creation of new BrowserFactory instances
	    private BrowserFactory ()
	    {
	    }
	
	    /// <summary>
	    /// Set a new factory implementation.
	    /// Subsequent calls to GetBrowser() will use this implementation
	    /// instead of the default ones.
	    /// A factory implementation can be set only once.
	    /// </summary>
	    /// <param name="fac">The new implementation to use.</param>
	    /// <exception cref="VrmlException">If a factory implementation was already set.</exception>
	    public static void SetBrowserFactoryImpl (BrowserFactoryImpl fac)
	    {
		// Once a factory is set, by this method or by a first GetBrowser call, it can no longer be
		// replaced. A null argument leaves the slot empty, so a later call may still set it.
		if (browserFactoryImpl_ != null)
		    throw new VrmlException ("factory already defined");
		browserFactoryImpl_ = fac;
	    }

	    /// <summary>
	    /// Connect to an existing Browser instance.
	    /// This method creates a client object corresponding to the indicated Browser by using the Browser's IAddress and port values.
	    /// </summary>
	    /// <param name="address">IP address of the host to connect to</param>
	    /// <param name="port">Port where the host is listening to</param>
	    /// <returns>The new browser instance.</returns>
	    /// <exception cref="ConnectionException">If no connection to a browser could be established.</exception>
	    /// <exception cref="NoSuchBrowserException">If the selected browser proxy could not be found.</exception>
	    /// <exception cref="NotSupportedException">If the selected browser proxy is an invalid implementation.</exception>
	    public static Browser GetBrowser (IPAddress address, int port)
	    {
		// Every failure while locating or creating the factory comes back as a
		// NotSupportedException, so callers can't tell a missing class from a constructor error.
		return DetermineBrowserFactoryImpl ().GetBrowser (address, port);
	    }

	    /// <summary>
	    /// Resolves the factory. An explicitly set instance comes first, then the
	    /// "vrml.eai.factory.class" app setting, then the built-in InstantReality type. The type is
	    /// loaded by reflection through its public parameterless constructor, and the result is
	    /// cached.
	    /// </summary>
	    private static BrowserFactoryImpl DetermineBrowserFactoryImpl ()
	    {
		try
		{
		    if (browserFactoryImpl_ != null)
			return browserFactoryImpl_;
		    
		    string className = ConfigurationSettings.AppSettings["vrml.eai.factory.class"];
		    
		    // The name is assembly-qualified ("Type, Assembly"), since Type.GetType searches only
		    // the calling assembly and mscorlib otherwise.
		    if (className == null)
			className = "InstantReality.Vrml.EAI.BrowserFactoryImpl,InstantReality.NET";
		    
		    // Type.GetType returns null for an unknown name; the next line then throws
		    // NullReferenceException, which the catch turns into NotSupportedException.
		    Type factoryType = Type.GetType (className);
		    
		    ConstructorInfo ci = factoryType.GetConstructor (Type.EmptyTypes);
		    
		    // A configured type that doesn't derive from BrowserFactoryImpl fails this cast, which
		    // the catch turns into NotSupportedException; nothing is cached.
		    browserFactoryImpl_ = (BrowserFactoryImpl) ci.Invoke (null);

		    return browserFactoryImpl_;
		}
		catch (Exception e)
		{
		    throw new NotSupportedException (e.Message);
		}
	    }
	}
}
