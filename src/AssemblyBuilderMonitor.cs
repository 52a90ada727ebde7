/*
 * Prints indented console progress messages filtered by a verbosity threshold, and counts state
 * loads (bumped by ObjectBuildDescription.Load) and objects that get a build plan.
 */
using System;

namespace EldeRen.Builder
{
	public class AssemblyBuilderMonitor
	{
		public int stateLoadCount, objsBuilt, indentLevel, consoleIndentLevel;
		private int messageLevelToShow;

		public AssemblyBuilderMonitor(int messageLevelToShow)
		{
			stateLoadCount = 0;
			objsBuilt = 0;
			indentLevel = 0;
			this.messageLevelToShow = messageLevelToShow;
		}

		/// <summary>
		/// Shows s only when level is at or below the threshold. Indent changes apply only to shown
		/// messages, so the indentBefore and indentAfter values of messages at one level must
		/// balance. Each indent unit is two spaces.
		/// </summary>
		public void Msg(int level, string s, int indentBefore, int indentAfter)
		{
			if (messageLevelToShow >= level)
			{
				indentLevel += indentBefore;
				Console.WriteLine(new String(' ', indentLevel * 2) + s);
				indentLevel += indentAfter;
			}
		}

		public void Msg(MessageType type, string s)
		{
			Msg((int)type, s, 0, 0);
		}

		public void MsgBuildPlan(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, PlatformBuilder platformBuilder)
		{
			// Copy-only descriptions are neither printed nor counted.
			if (!(target is CSharpCopyObjectBuildDescription) && !(target is JavaCopyObjectBuildDescription))
			{
				string objName = target.FullName;
				if (platformBuilder is CSharpPlatformBuilder)
				{
					Msg(1, "** Build plan for " + objName + " =======================", 0, 4);
					Msg(1, "Sources: ", 0, 2);
					foreach (CalledObject f in sourcesToInclude)
					{
						if (!String.IsNullOrEmpty(f.SourceName))
						{
							Msg(1, f.SourceName, 0, 0);
						}
					}
					// The -6 undoes the +4 and +2 added by the two header lines. objsBuilt still
					// counts non-CSharp platforms, which print nothing.
					Msg(1, "** End build plan for " + objName + " ===================", -6, 0);
				}
				objsBuilt++;
			}
		}
	}
}
