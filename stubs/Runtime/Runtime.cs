// Stand-in for the generated application's runtime, which the host provides and which is not
// rebuilt here: the context type and class loader that a generated call factory uses, and one type
// in each namespace that the call factory imports.
using System.IO;
using System.Reflection;

namespace EldeRen.Application
{
	public interface IGxContext
	{
	}
}

namespace EldeRen.Utils
{
	public static class ClassLoader
	{
		/// <summary>
		/// Loads bin\<assembly>.dll, creates the type with the constructor arguments and calls the
		/// method, each argument that is not null converted to its parameter's type (for out and
		/// ref, the type referred to); out and ref values come back in the arguments array.
		/// </summary>
		public static void Execute(string assemblyName, string typeName, object[] constructorArgs, string methodName, object[] args)
		{
			Assembly assembly = Assembly.LoadFrom(Path.Combine("bin", assemblyName + ".dll"));
			object instance = System.Activator.CreateInstance(assembly.GetType(typeName, true), constructorArgs);
			MethodInfo method = instance.GetType().GetMethod(methodName);
			ParameterInfo[] parameters = method.GetParameters();
			for (int i = 0; args != null && i < args.Length && i < parameters.Length; i++)
			{
				System.Type type = parameters[i].ParameterType;
				if (type.IsByRef)
					type = type.GetElementType();
				if (args[i] != null && !type.IsInstanceOfType(args[i]))
					args[i] = System.Convert.ChangeType(args[i], type);
			}
			method.Invoke(instance, args);
		}
	}
}

namespace EldeRen.Metadata { public class MetadataMarker { } }
namespace EldeRen.Http { public class HttpMarker { } }
namespace EldeRen.Http.Client { public class HttpClientMarker { } }
namespace EldeRen.Http.Server { public class HttpServerMarker { } }
namespace EldeRen.Data.ADO { public class AdoMarker { } }
namespace EldeRen.XML { public class XmlMarker { } }
