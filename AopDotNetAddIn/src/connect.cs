using System;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using Extensibility;
using EnvDTE;
using System.CodeDom;
using System.CodeDom.Compiler;
using AopDotNet;
using AopDotNet.Editor;
using System.Windows.Forms;
using AopDotNet.CodeModelXMLTreeBuilder;
using AopDotNet.JoinPointSearchEngine;
using AopDotNet.AspectWeaver;
using System.Collections;
using VSLangProj;
using VSLangProj2;

namespace AopDotNetAddIn
{
	/// <summary>
	/// The object for implementing an Add-In.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("26BB6855-2D1B-4974-9215-D2A2372B1C9B"), ProgId("AopDotNetAddIn.Connect")]
	public partial class Connect : Object, Extensibility.IDTExtensibility2, EnvDTE.IDTCommandTarget,EnvDTE.IDTWizard
	{
		private EnvDTE._DTE applicationObject;
        private EnvDTE.AddIn addInInstance;
        private ICodeGenerator codeGenerator;
        private CodeModelBuilder XmlCodeModel;
        private AopDotNet.Language curLanguage;
        private AopDotNet.JoinPointSearchEngine.JPSearchEngine theSearchEngine;
        private AopDotNet.AspectWeaver.Weaver theWeaver;
        private EnvDTE.Project   curProj;
        private bool IsWeaving;
        private EnvDTE.SolutionEvents solutionEvents;
        private EnvDTE.BuildEvents buildEvents;

       
		public Connect()
		{
            IsWeaving = false;
		}

		/// <summary>
		/// Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated
		/// </summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
			if(neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == "AopDotNetAddIn.Connect.WeaveAspects")
				{
					// The weave command is always reported enabled; other commands leave status
					// unchanged.
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
				}
			}
		}

		/// <summary>
		/// Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2'/>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
		}

		/// <summary>
		/// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.
		/// </summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>
		/// Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.
		/// </summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref System.Array custom)
		{
		}


        public void OnBuildProjConfigDone(string szProject,string ProjectConfig,string Platform,string SolutionConfig,bool Success)
        {
            // Only a failed build started by the weave command is rolled back here, a good one after
            // its run; builds the user starts alone never undo edits.
            if (IsWeaving && !Success)
            {
                IsWeaving = false;
                // Marking the undo context aborted before closing it discards every edit made
                // while weaving, so the project's files are restored after the build.
                applicationObject.UndoContext.SetAborted();
                applicationObject.UndoContext.Close();

                MessageBox.Show("Error Compiling the weaved code","AopDotNetAddIn");
            }
        }

		/// <summary>
		/// Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		
		/// <summary>
		/// Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.
		/// </summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// A command is marked handled only when its name matches and the default execute
			// option is used.
			handled = false;
			if(executeOption == EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "AopDotNetAddIn.Connect.AspectAddin")
				{
					handled = true;

				}
                else if (commandName == "AopDotNetAddIn.Connect.WeaveAspects")
                {
                    handled = true;
                    OnWeaveAspects();
                }

			}
		}
		
		private void OnWeaveAspects()
		{
           // Only the first selected project is woven; with none selected the command does
           // nothing.
           System.Array activeSolutionProjects = (Array)applicationObject.ActiveSolutionProjects;	

			if (activeSolutionProjects.Length == 0)
				return;

            curProj = (Project)activeSolutionProjects.GetValue(0);
            
            try
            {                
                InitCodeGenerator();
                
                StartWeaving();
                                
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message,"AopDotNetAddIn");
            }

            // Edits left in the undo context by a run, an early return or a failure are rolled back.
            if (IsWeaving)
            {
                IsWeaving = false;
                applicationObject.UndoContext.SetAborted();
                applicationObject.UndoContext.Close();
            }
		}

        public void InitCodeGenerator()
        {
            System.Reflection.Assembly assem;
            System.Type type;
            Object obj;
            System.Reflection.MethodInfo meth;

            // Each language is matched by two project kind GUIDs. Any other kind can't be woven.
            if (curProj.Kind == PrjKind2.prjKindSDECSharpProject || curProj.Kind == PrjKind.prjKindCSharpProject)
            {//C#
                codeGenerator = new CSharpCodeProvider().CreateGenerator();
                curLanguage = AopDotNet.Language.CSharp;
            }
            else if (curProj.Kind == PrjKind2.prjKindSDEVBProject || curProj.Kind == PrjKind.prjKindVBProject)
            {//VB
                codeGenerator = new VBCodeProvider().CreateGenerator();
                curLanguage = AopDotNet.Language.VB;
            }
            else if (curProj.Kind == PrjKind2.prjKindVJSharpProject)
            {//VJ#
                try
                {//need the full name of the Assemply
                    // Loading by full name binds to one exact assembly version, so a different
                    // installed version fails here and ends up in the catch below.
                    assem = Assembly.Load("VJSharpCodeProvider, version=7.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                    type = assem.GetType("Microsoft.VJSharp.VJSharpCodeProvider");
                    // If the type is missing, no exception is raised and the generator stays
                    // unset.
                    if (type != null)
                    {
                        obj = Activator.CreateInstance(type);
                        meth = type.GetMethod("CreateGenerator", 
                                                BindingFlags.Public | BindingFlags.Instance, null, new Type[] { }, null);
                        this.codeGenerator = (ICodeGenerator)meth.Invoke(obj, new Object[] { });                      

                        curLanguage = AopDotNet.Language.VJSr;
                    }
                }
                catch (Exception e)
                {
                    // Any loading or reflection failure becomes one message, which OnWeaveAspects
                    // shows in a message box.
                    throw new ArgumentNullException("Code Provider", 
                                                    "AopDotNet Can't be used with this project");                    
                }
            }
            else
                throw new ArgumentNullException("Code Provider", "AopDotNet Can't be used with this project");
        } 

        private void StartWeaving()
        {
            // The flag must be set before the build starts, because OnBuildProjConfigDone reads it
            // to decide whether to roll back.
            IsWeaving = true;

            // All edits made while weaving fall inside one undo context so that one abort can
            // revert them together; an already open context is reused rather than nested.
            if (!applicationObject.UndoContext.IsOpen)
            {
                applicationObject.UndoContext.Open("WeavingCheckPoint", true);
            }

            ProjectItem prjItem;


            //get the aspect.xml file
            try
            {
                prjItem = curProj.ProjectItems.Item("aspectDescriptor.xml");
                // On a missing item the lookup may return null or throw, so both paths give the
                // same message; OnWeaveAspects then closes the undo context.
                if (prjItem == null)
                {                    
                    MessageBox.Show("aspectDescriptor.xml is not found in the Project","AopDotNetAddIn");                    
                    return;
                }

            }
            catch(Exception e)
            {
                MessageBox.Show("aspectDescriptor.xml is not found in the Project", "AopDotNetAddIn");
                return;
            }

            //create the editorMonitor
            EditingMonitor editingMonitor = new EditingMonitor(curLanguage);

            
            /********************* Xml Code Model Building **************************/
            
            //Build the xml code model            
            XmlCodeModel = new CodeModelBuilder(codeGenerator,editingMonitor);

            //Building the model
            XmlCodeModel.BuildTreeFromCodeElements(curProj.CodeModel.CodeElements);


            /********************* Join point Search Engine **************************/
            theSearchEngine = new JPSearchEngine(XmlCodeModel, codeGenerator,editingMonitor);//Initialing the search engine            
            theSearchEngine.StartSearch(prjItem.get_FileNames(0));


            /********************* Weaver **************************/
             theWeaver = new Weaver(codeGenerator,
                                                    curLanguage,
                                                    curProj, editingMonitor);

             // Weaving edits the project's code through the editor, so these changes are what the
             // following build compiles and what the abort later reverts.
             theWeaver.Weave(XmlCodeModel, theSearchEngine.markedEditPoints);

             
             string configname = curProj.ConfigurationManager.ActiveConfiguration.ConfigurationName;
             
             //Build the Project
             applicationObject.Solution.SolutionBuild.BuildProject(configname,curProj.UniqueName,true);

             // Only a good build leaves the flag set: its woven program runs before the rollback.
             if (IsWeaving)
                 applicationObject.Solution.SolutionBuild.Run();

            
        }


        /// <summary>
        /// Inserts the selected file into the specified project and opens it.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="hwndOwner"></param>
        /// <param name="contextParams"></param>
        /// <param name="customParams"></param>
        /// <param name="retval"></param>
        public void Execute(Object application,
                            IntPtr hwndOwner,
                            ref Object[] contextParams,
                            ref Object[] customParams,
                            ref wizardResult retval)
        {
            DTE dte = (DTE)application;
            Projects prjcts = dte.Solution.Projects;
            EnvDTE.Project project = null;
            EnvDTE.Window aspectWin;

            // contextParams[1] holds the project name and contextParams[4] the new item name,
            // which is used both as the file name and as the class name in the template.
            string ProjectName = (string)contextParams[1];
            IEnumerator en = prjcts.GetEnumerator();
            // The loop does not stop on a match, so if names repeat, the last project with that
            // name is used. If none matches, project stays null and the next line throws.
            while (en.MoveNext())
            {
                Project p = (Project)en.Current;
                if(p.Name == ProjectName)
                    project = p;
            }
            
            TextRanges aspectPrts = null;
            EnvDTE.ProjectItem aspectFile = null;
            
            string tempPath = dte.Solution.ProjectItemsTemplatePath(project.Kind);
            
            // Each language keeps its templates in a folder whose name is spelled differently. For
            // any other kind, aspectFile stays null, and the Open call further down throws.
            switch (project.Kind)
            {
                case(PrjKind.prjKindCSharpProject):
                    //C#
                    tempPath = tempPath + "\\LocalProjectItems\\templates\\";
                    aspectFile = project.ProjectItems.AddFromTemplate(tempPath + "aspecttemplate.cs",
                                                    (string)contextParams[4]+".cs");
                    break;

                case(PrjKind.prjKindVBProject):
                    //VB
                    tempPath = tempPath + "\\Local Project Items\\templates\\";
                    aspectFile = project.ProjectItems.AddFromTemplate(tempPath + "aspecttemplate.vb",
                                                    (string)contextParams[4]+".vb");
                    break;

                case(PrjKind2.prjKindVJSharpProject):
                    //VJ#
                    tempPath = tempPath + "\\localprojectitems\\templates\\";
                    aspectFile = project.ProjectItems.AddFromTemplate(tempPath + "aspecttemplate.jsl",
                                                    (string)contextParams[4]+".jsl");
                    break;
            }           


            ProjectItem xmlDescFile;
            // The descriptor is added only once per project; a null result and a thrown lookup
            // both mean it is missing.
            try
            { 
                xmlDescFile = project.ProjectItems.Item("aspectDescriptor.xml");

                if (xmlDescFile == null)
                {
                    project.ProjectItems.AddFromTemplate(tempPath + "aspectDescriptor.xml", 
                                                                    "aspectDescriptor.xml");
                }
            }
            catch(Exception e)
            {
                project.ProjectItems.AddFromTemplate(tempPath + "aspectDescriptor.xml", 
                    "aspectDescriptor.xml");
            }

            // The file is opened in a code view so that its TextDocument can be edited in place.
            aspectWin  = aspectFile.Open(Constants.vsViewKindCode);            

            TextDocument doc = (TextDocument)aspectWin.Document.Object("TextDocument");
            // The placeholders are replaced in the open document, not in the template, so the new
            // file gets the chosen class name and the project's default namespace.
            doc.ReplacePattern("%CLASS%", (string)contextParams[4], (int)vsFindOptions.vsFindOptionsNone, ref aspectPrts);            
            string prjNamespace = project.Properties.Item("DefaultNamespace").Value.ToString();
            doc.ReplacePattern("%NAMESPACE%", prjNamespace, (int)vsFindOptions.vsFindOptionsNone, ref aspectPrts);
            aspectFile.Open(Constants.vsViewKindCode).Visible = true;



            VSLangProj.VSProject VSProj = (VSLangProj.VSProject)project.Object;            
           
            // The reference is added only when a lookup by this name finds nothing, so running the
            // wizard again does not add it twice.
            VSLangProj.Reference AspectLibRef = VSProj.References.Find("AspectLib");

            if (AspectLibRef == null)
            {
                string AssembleyPath = Assembly.GetExecutingAssembly().Location;
                string filedel = "\\";

                //get assemply directory
                int last = AssembleyPath.LastIndexOf("\\");
                if (last != -1)
                {
                    AssembleyPath = AssembleyPath.Substring(0, last);
                    filedel = "\\";
                }
                else
                {
                    last = AssembleyPath.LastIndexOf("/");
                    if (last != -1)
                    {
                        AssembleyPath = AssembleyPath.Substring(0, last);
                        filedel = "/";
                    }
                }

                AssembleyPath += filedel ;
                AssembleyPath += "AspectLib.dll";

                VSProj.References.Add(AssembleyPath);
            }

        }
	}
}
