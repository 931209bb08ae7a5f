// Part of the Visual Studio stand-in (not Visual Studio): a project is a folder. Served as Project,
// ProjectItems, CodeModel, ConfigurationManager, Configuration, VSProject and References.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;

namespace AopHost
{
    class FolderProject
    {
        // The source file pattern, project kind and template folder of each language; C# when no other fits.
        static readonly string[][] languages = {
            new[] { "*.vb", VSLangProj.PrjKind.prjKindVBProject, "VB" },
            new[] { "*.jsl", VSLangProj2.PrjKind2.prjKindVJSharpProject, "VJSharp" },
            new[] { "*.cs", VSLangProj.PrjKind.prjKindCSharpProject, "CSharp" } };

        public readonly string Dir;

        public FolderProject(string folder)
        {
            Dir = Path.GetFullPath(folder).TrimEnd('/');
        }

        public static string[] LanguageOf(string kind)
        {
            return languages.First(language => language[1] == kind);
        }

        string[] Language => languages.FirstOrDefault(language => Directory.GetFiles(Dir, language[0]).Length > 0) ?? languages[2];

        public string Name => Path.GetFileName(Dir);
        public string UniqueName => Name;
        public string Kind => Language[1];
        public object ProjectItems => this;
        public object CodeModel => this;
        public object ConfigurationManager => this;
        public object ActiveConfiguration => this;
        /// <summary>
        /// Always Debug here; Visual Studio gives the name of whichever configuration is active.
        /// </summary>
        public string ConfigurationName => "Debug";
        /// <summary>
        /// Holds only DefaultNamespace, set to the folder's name, whereas Visual Studio reads it
        /// from the project's settings.
        /// </summary>
        public object Properties => new Properties { { "DefaultNamespace", Name } };
        public object Object => StandIn.Wrap<VSLangProj.VSProject>(this);
        public object References => this;

        public string[] Sources()
        {
            return Directory.GetFiles(Dir, Language[0]);
        }

        public SyntaxTree Parse(string file)
        {
            string text = File.ReadAllText(file);
            return Kind == VSLangProj.PrjKind.prjKindVBProject ? VisualBasicSyntaxTree.ParseText(text, path: file) : CSharpSyntaxTree.ParseText(text, path: file);
        }

        public object CodeElements => Sources().SelectMany(file => CodeElement.Read(Parse(file).GetRoot(), new SourceFile(file))).ToList();

        public object Item(object name)
        {
            string file = Path.Combine(Dir, (string)name);
            return File.Exists(file) ? new Item(file) : null;
        }

        public object AddFromTemplate(string template, string name)
        {
            string file = Path.Combine(Dir, name);
            File.Copy(template.Replace('\\', '/'), file);
            return new Item(file);
        }

        public object Find(string name)
        {
            string file = Path.Combine(Dir, name + ".dll");
            return File.Exists(file) ? file : null;
        }

        public object Add(string assembly)
        {
            string file = Path.Combine(Dir, Path.GetFileName(assembly.Replace('\\', '/')));
            File.Copy(assembly.Replace('\\', '/'), file);
            return file;
        }
    }

    // A file of the project, served as ProjectItem, Window, Document and TextDocument.
    class Item
    {
        readonly string file;

        public Item(string file)
        {
            this.file = file;
        }

        public string get_FileNames(short index) => file;
        public object Open(string viewKind) => this;
        public object Document => this;
        public bool Visible { get; set; }
        public object Object(string modelKind) => StandIn.Wrap<EnvDTE.TextDocument>(this);

        /// <summary>
        /// The flags and replacedRanges are ignored: this is a literal, case-sensitive replace
        /// written straight to disk, unlike Visual Studio, where the find options choose how the
        /// pattern matches.
        /// </summary>
        public bool ReplacePattern(string pattern, string replacement, int flags, object replacedRanges)
        {
            string text = File.ReadAllText(file);
            File.WriteAllText(file, text.Replace(pattern, replacement));
            return text.Contains(pattern);
        }
    }

    class Properties : Dictionary<string, object>
    {
        public object Item(object name) => new Property { Value = this[(string)name] };
    }

    class Property
    {
        public object Value { get; set; }
    }
}
