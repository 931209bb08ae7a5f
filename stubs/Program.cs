// The host's part of the Visual Studio stand-in (not Visual Studio): loads the add-in on a project
// folder as Visual Studio would, and prints what came back.
//   AopHost <folder> WeaveAspects|AspectAddin|NewAspect <Name>
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AopDotNetAddIn;
using EnvDTE;
using Extensibility;

namespace AopHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The user's part: each message box is printed, then closed (it needs a display: xvfb-run).
            if (Environment.GetEnvironmentVariable("DISPLAY") != null)
                Application.Idle += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        Console.WriteLine(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box));
                        box.Close();
                    }
                };

            Ide ide = new Ide(args[0]);
            _DTE dte = StandIn.Wrap<_DTE>(ide);
            Connect connect = new Connect();

            if (args[1] == "NewAspect")
            {
                object[] contextParams = { null, ide.Project.Name, null, null, args[2] };
                object[] customParams = { };
                wizardResult result = wizardResult.wizardResultSuccess;
                connect.Execute(dte, IntPtr.Zero, ref contextParams, ref customParams, ref result);
                Console.WriteLine("Execute: " + result);
                return;
            }

            string progID = typeof(Connect).GetCustomAttribute<ProgIdAttribute>().Value;
            Array custom = new object[0];
            // Connects with ext_cm_UISetup on every run, a mode Visual Studio passes only on the
            // add-in's first load.
            connect.OnConnection(dte, ext_ConnectMode.ext_cm_UISetup, StandIn.Wrap<EnvDTE.AddIn>(new AddIn { ProgID = progID }), ref custom);

            string command = progID + "." + args[1];
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object commandText = null;
            connect.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
            Console.WriteLine("QueryStatus " + command + ": " + status);
            if (!ide.RegisteredCommands.Contains(command))
            {
                Console.WriteLine(command + " is not registered");
                return;
            }
            object varIn = null, varOut = null;
            bool handled = false;
            // Runs whatever QueryStatus reported, whereas Visual Studio executes only a command
            // whose status is enabled.
            connect.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            Console.WriteLine("Exec " + command + ": handled " + handled);
        }
    }
}
