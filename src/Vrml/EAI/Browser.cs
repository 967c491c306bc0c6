using System;

using Vrml.EAI.Event;

namespace Vrml.EAI
{
  /// <summary>
  /// Remote handle to a viewer, covering world loading, node lookup, routes and status.
  /// </summary>
  public interface Browser : IDisposable
  {
    /// <summary>
    /// Returns the name of this browser.
    /// </summary>
    String Name
    {
      get;
    }
    
    /// <summary>
    /// Returns the version of this browser.
    /// </summary>
    String Version
    {
      get;
    }

    /// <summary>
    /// Returns the current speed of this browser.
    /// </summary>
    float CurrentSpeed
    {
      get;
    }
    
    /// <summary>
    /// Returns the current frame rate of this browser.
    /// </summary>
    float CurrentFrameRate
    {
      get;
    }
    
    /// <summary>
    /// Returns the URL of the current world loaded in this browser.
    /// </summary>
    String WorldURL
    {
      get;
    }

    /// <summary>
    /// Sets the current world's description.
    /// </summary>
    String Description
    {
      set;
    }

    event BrowserEventHandler BrowserEvent;

    /// <summary>
    /// Replaces the current world with that specified in an array of Vrml
    /// nodes.
    /// </summary>
    void ReplaceWorld(Node[] nodes);
    
    void LoadURL(String[] url, String[] parameter);
    Node[] CreateVrmlFromString(String vrmlString);
    void CreateVrmlFromURL(String[] url, Node node, String eventIn);
    Node GetNode(String name);

    void AddRoute(Node fromNode, String eventOut, 
		  Node toNode, String eventIn);
    void DeleteRoute(Node fromNode, String eventOut, 
		     Node toNode, String eventIn);

    /// <summary>
    /// BeginUpdate and EndUpdate are expected to be called as a pair around a group of changes.
    /// </summary>
    void BeginUpdate();
    void EndUpdate();

    [Obsolete("Method Browser.AddBrowserDelegate() is obsolete; use Browser.BrowserEvent event instead")]
    void AddBrowserDelegate(BrowserDelegate browserDelegate);
    [Obsolete("Method Browser.RemoveBrowserDelegate() is obsolete; use Browser.BrowserEvent event instead")]
    void RemoveBrowserDelegate(BrowserDelegate browserDelegate);

    /// <summary>
    /// Redeclared with new so the method also appears on this interface itself.
    /// </summary>
    new void Dispose();
  }
}
