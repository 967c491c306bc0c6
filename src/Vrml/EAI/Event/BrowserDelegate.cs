/*
 * Declares the obsolete one-argument browser callback and its sender-plus-arguments replacement.
 */
using System;

namespace Vrml.EAI.Event
{
  [Obsolete("Class BrowserDelegate is obsolete; use class BrowserEventHandler instead")]
  public delegate void BrowserDelegate( BrowserEvent evt );


  public delegate void BrowserEventHandler(Object sender,
					   BrowserEventArgs e);
}
