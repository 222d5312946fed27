using System;

namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Marks a service class that the server registry must not host, although it implements
	/// service interfaces.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class IgnoreServiceInterfaceAttribute : Attribute
	{
	}
}
