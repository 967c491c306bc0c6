/*
 * Declares one method that maps an IP address and port to a Browser.
 */
namespace Vrml.EAI
{
	using System;
	using System.Net;

  public interface BrowserFactoryImpl
  {
    Browser GetBrowser(IPAddress address, Int32 port);
  }
}
