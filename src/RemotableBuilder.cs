using System;
using System.Collections.Specialized;

namespace EldeRen.Builder
{
	/// <summary>
	/// Builds an object on behalf of a generated call factory, which reaches it through remoting.
	/// </summary>
	public class RemotableBuilder : MarshalByRefObject
	{
		public bool Build(string infoFileName, string objName, string buildType, int messageLevel)
		{
			return new AssemblyBuilder(new ListDictionary(), infoFileName, messageLevel, false).Build(objName, buildType);
		}
	}
}
