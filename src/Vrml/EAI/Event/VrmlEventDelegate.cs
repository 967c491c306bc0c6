/*
 * Declares the obsolete one-argument VRML event callback and its sender-plus-arguments
 * replacement.
 */
using System;

namespace Vrml.EAI.Event
{
  [Obsolete("Class VrmlEventDelegate is obsolete; use class VrmlEventHandler instead")]
  public delegate void VrmlEventDelegate( VrmlEvent evt );

  
  public delegate void VrmlEventHandler(Object sender, VrmlEventArgs e);
}
