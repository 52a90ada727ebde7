/*
 * Pairs a source name with a class name for one called object; the parameterless constructor
 * starts both as empty strings rather than null.
 */
namespace EldeRen.Builder
{
	public class CalledObject
	{
		public CalledObject()
		{
			sourceName = "";
			className = "";
		}
		public CalledObject(string sourceName, string className)
		{
			SourceName=sourceName;
			this.className = className;
		}
		private string sourceName, className;
		public string SourceName
		{
			get
			{
				return sourceName;
			}
			set
			{
				sourceName = value;
			}
		}
		public string ClassName
		{
			get
			{
				return className;
			}
			set
			{
				className = value;
			}
		}
	}
}
