// Part of the Visual Studio stand-in (not Visual Studio): the IDE that the add-in talks to, served
// as _DTE and DTE, Solution, SolutionBuild, UndoContext, Events, BuildEvents and Commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;

namespace AopHost
{
    class Ide
    {
        public readonly FolderProject Project;
        public readonly List<string> RegisteredCommands = new List<string>();
        readonly EnvDTE.Project projectInterface;
        Dictionary<string, byte[]> undoSnapshot;
        bool undoAborted;
        byte[] lastGoodBuild;

        public Ide(string folder)
        {
            Project = new FolderProject(folder);
            projectInterface = StandIn.Wrap<EnvDTE.Project>(Project);
        }

        public object ActiveSolutionProjects => new object[] { projectInterface };
        public object Solution => this;
        public object Projects => ActiveSolutionProjects;
        public object Events => this;
        public object BuildEvents => this;
        public object Commands => this;
        public object UndoContext => this;
        public object SolutionBuild => this;

        public event EnvDTE._dispBuildEvents_OnBuildProjConfigDoneEventHandler OnBuildProjConfigDone;

        public object AddNamedCommand(EnvDTE.AddIn addIn, string name, string buttonText, string tooltip, bool msoButton,
                                      int bitmap, object[] contextGuids, int disabledFlags)
        {
            // Only records the full name and returns null, whereas Visual Studio returns the new
            // Command.
            RegisteredCommands.Add(addIn.ProgID + "." + name);
            return null;
        }

        public string ProjectItemsTemplatePath(string kind)
        {
            string addInFolder = Path.GetDirectoryName(typeof(AopDotNetAddIn.Connect).Assembly.Location);
            return Path.Combine(addInFolder, "templates", FolderProject.LanguageOf(kind)[2]);
        }

        public bool IsOpen => undoSnapshot != null;

        public void Open(string name, bool strict)
        {
            // Snapshots the folder's top-level files; Close after SetAborted writes them back.
            // Visual Studio's undo context instead reverses the editor changes made within it.
            undoSnapshot = Directory.GetFiles(Project.Dir).ToDictionary(file => file, File.ReadAllBytes);
            undoAborted = false;
        }

        public void SetAborted()
        {
            undoAborted = true;
        }

        public void Close()
        {
            if (undoAborted)
                foreach (KeyValuePair<string, byte[]> file in undoSnapshot)
                    File.WriteAllBytes(file.Key, file.Value);
            undoSnapshot = null;
        }

        // Compiles the folder's sources to bin/<name>.exe, prints the errors, then raises
        // OnBuildProjConfigDone.
        public void BuildProject(string configuration, string uniqueName, bool waitForBuild)
        {
            // waitForBuild is ignored, so the build always finishes before this returns; Visual
            // Studio returns at once when it is false.
            bool vb = Project.Kind == VSLangProj.PrjKind.prjKindVBProject;
            IEnumerable<SyntaxTree> sources = Project.Sources().Select(Project.Parse);
            IEnumerable<MetadataReference> references =
                new[] { typeof(object), typeof(Uri), typeof(Enumerable), typeof(Microsoft.VisualBasic.Constants) }
                .Select(type => type.Assembly.Location).Concat(Directory.GetFiles(Project.Dir, "*.dll"))
                .Select(path => MetadataReference.CreateFromFile(path));
            Compilation compilation = vb
                ? (Compilation)VisualBasicCompilation.Create(Project.Name, sources, references,
                    new VisualBasicCompilationOptions(OutputKind.ConsoleApplication, rootNamespace: Project.Name,
                        globalImports: GlobalImport.Parse("System", "Microsoft.VisualBasic")))
                : CSharpCompilation.Create(Project.Name, sources, references, new CSharpCompilationOptions(OutputKind.ConsoleApplication));

            MemoryStream assembly = new MemoryStream();
            Microsoft.CodeAnalysis.Emit.EmitResult result = compilation.Emit(assembly);
            foreach (Diagnostic error in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
                Console.WriteLine(error);
            if (result.Success)
            {
                lastGoodBuild = assembly.ToArray();
                Directory.CreateDirectory(Path.Combine(Project.Dir, "bin"));
                File.WriteAllBytes(Path.Combine(Project.Dir, "bin", Project.Name + ".exe"), lastGoodBuild);
            }
            OnBuildProjConfigDone?.Invoke(uniqueName, configuration, "Any CPU", configuration, result.Success);
        }

        // Builds the sources as they are now, as Visual Studio does, then runs a good build in this process.
        public void Run()
        {
            lastGoodBuild = null;
            BuildProject("Debug", Project.UniqueName, true);
            if (lastGoodBuild == null)
                return;
            MethodInfo main = Assembly.Load(lastGoodBuild).EntryPoint;
            main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { new string[0] });
        }
    }

    class AddIn
    {
        public string ProgID { get; set; }
    }
}
