using EnvDTE;

namespace AopDotNetAddIn
{
	public partial class Connect
	{
		/// <summary>
		/// Keeps the host and the add-in, hooks the build-done event and registers the commands.
		/// </summary>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			applicationObject = (_DTE)application;
			addInInstance = (AddIn)addInInst;

			// A failed weave build is rolled back when it is done.
			buildEvents = applicationObject.Events.BuildEvents;
			buildEvents.OnBuildProjConfigDone += new _dispBuildEvents_OnBuildProjConfigDoneEventHandler(OnBuildProjConfigDone);

			if(connectMode == Extensibility.ext_ConnectMode.ext_cm_UISetup)
			{
				object[] contextGUIDS = new object[] { };
				Commands commands = applicationObject.Commands;
				int flags = (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled;
				commands.AddNamedCommand(addInInstance, "AspectAddin", "AspectAddin", "Aspect Add-in", true, 59, ref contextGUIDS, flags);
				commands.AddNamedCommand(addInInstance, "WeaveAspects", "Weave Aspects", "Weaves the aspects into the project", true, 59, ref contextGUIDS, flags);
			}
		}
	}
}
