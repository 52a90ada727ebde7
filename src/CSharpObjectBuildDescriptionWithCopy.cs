using System;
using System.Collections;
namespace EldeRen.Builder
{
	/// <summary>
	/// Per-object record of call parameters, factory action and business-component flag. Every
	/// field stays null or false until it is set.
	/// </summary>
	public class ObjectCalledInfo
	{
		private System.Collections.ArrayList parms;
		private FactoryAction actionOnCall;
		private bool isBC;

		public ObjectCalledInfo()
		{
		}
		public System.Collections.ArrayList Parms
		{
			get
			{
				return parms;
			}
			set
			{
				parms = value;
			}
		}
		public FactoryAction ActionOnCall
		{
			get
			{
				return actionOnCall;
			}
			set
			{
				this.actionOnCall = value;
			}
		}
		public bool isBusinessComponent
		{
			get
			{
				return isBC;
			}
			set
			{
				this.isBC = value;
			}
		}

	}
	/// <summary>
	/// Read-only description of one parameter: its name, its type and its direction text, stored as
	/// given.
	/// </summary>
	public class ObjectParm
	{
		private string name;
		private string type;
		private string io;
		public ObjectParm(string name, string type, string IO)
		{
			this.name = name;
			this.type = type;
			this.io = IO;
		}

		public string Name
		{
			get { return name; }
		}

		public string Type
		{
			get { return type; }
		}

		public string IO
		{
			get { return io; }
		}
	}
}
