namespace EldeRen.Builder
{
	public enum ObjectReferenceType
	{
		Root,
		Target,
		InnerRef,
		Leaf,
		Copy,
		CopyIfExists,
		ExternalAssembly,
		ExternalPackage
	}

	/// <summary>
	/// A reference from one description to an object, a file to copy or an external assembly or
	/// package. Two references are equal when their names and types are equal.
	/// </summary>
	public class ObjectReference
	{
		private string reference;
		private object arguments;
		private ObjectReferenceType type;

		public ObjectReference(string reference, ObjectReferenceType type) : this(reference, null, type)
		{
		}

		/// <summary>
		/// The arguments are a copy's target folder or a package's version.
		/// </summary>
		public ObjectReference(string reference, object arguments, ObjectReferenceType type) : this(reference, arguments, type, false)
		{
		}

		public ObjectReference(string reference, object arguments, ObjectReferenceType type, bool force)
		{
			this.reference = reference;
			this.arguments = arguments;
			this.type = type;
			Force = force;
		}

		public string Reference
		{
			get
			{
				return reference;
			}
		}

		public object Arguments
		{
			get
			{
				return arguments;
			}
		}

		public ObjectReferenceType Type
		{
			get
			{
				return type;
			}
		}

		public bool IsPostBuild { get; set; }
		public bool Force { get; set; }
		public bool IsBC { get; set; }

		public override bool Equals(object obj)
		{
			ObjectReference other = obj as ObjectReference;
			return other != null && other.reference == reference && other.type == type;
		}

		public override int GetHashCode()
		{
			return (reference == null ? 0 : reference.GetHashCode()) ^ type.GetHashCode();
		}
	}
}
