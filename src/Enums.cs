namespace EldeRen.Builder
{
	/// <summary>
	/// The build types that AssemblyBuilder.Build takes as "exe" and "dll".
	/// </summary>
	public enum BuildType
	{
		EXE,
		DLL
	}

	public enum GeneratorType
	{
		Java = 15
	}

	public enum FactoryAction
	{
		CompileAndExecute,
		CompileOnly
	}

	public enum DbmsType
	{
		POSTGRESQL
	}

	/// <summary>
	/// Message levels of the monitor; the state loader's messages are at the Debug level.
	/// </summary>
	public enum MessageType
	{
		Debug = 3
	}
}
