// Part of the Visual Studio stand-in (not Visual Studio): the code model of a project's sources, parsed
// with Roslyn into namespace, class and function elements whose body points stay live as edits go in.
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.CodeAnalysis;
using CS = Microsoft.CodeAnalysis.CSharp.Syntax;
using VB = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace AopHost
{
    // A source file and the bodies of its functions, as {start, end} positions in its text.
    class SourceFile
    {
        readonly string file;
        string text;
        public readonly List<int[]> Bodies = new List<int[]>();

        public SourceFile(string file)
        {
            this.file = file;
            text = File.ReadAllText(file);
        }

        // Text inserted at a body's end goes into that body; the positions after it shift.
        public void Insert(int position, string inserted)
        {
            text = text.Insert(position, inserted);
            foreach (int[] body in Bodies)
            {
                if (body[0] > position)
                    body[0] += inserted.Length;
                if (body[1] >= position)
                    body[1] += inserted.Length;
            }
            // Writes the file at once, whereas an EditPoint insert in Visual Studio changes the
            // open document's text and reaches disk only when saved.
            File.WriteAllText(file, text);
        }
    }

    // Served as CodeElement and CodeFunction.
    class CodeElement
    {
        public string Name { get; set; }
        public vsCMElement Kind { get; set; }
        public object Children { get; set; }
        public bool IsShared { get; set; }
        SourceFile source;
        int[] body;

        /// <summary>
        /// The part argument is ignored, so these are always the body's points; Visual Studio gives
        /// the point of the part asked for.
        /// </summary>
        public object GetStartPoint(vsCMPart part) => new Point(source, body, 0);
        public object GetEndPoint(vsCMPart part) => new Point(source, body, 1);

        public static List<object> Read(SyntaxNode node, SourceFile source)
        {
            List<object> elements = new List<object>();
            foreach (SyntaxNode child in node.ChildNodes())
            {
                CodeElement element = new CodeElement { source = source };
                switch (child)
                {
                    case CS.BaseNamespaceDeclarationSyntax n: element.Set(vsCMElement.vsCMElementNamespace, n.Name.ToString()); break;
                    case CS.ClassDeclarationSyntax c: element.Set(vsCMElement.vsCMElementClass, c.Identifier.Text); break;
                    case CS.MethodDeclarationSyntax m when m.Body != null:
                        element.IsShared = m.Modifiers.ToString().Contains("static");
                        element.Set(vsCMElement.vsCMElementFunction, m.Identifier.Text, m.Body.OpenBraceToken.FullSpan.End, m.Body.CloseBraceToken.FullSpan.Start);
                        break;
                    case VB.NamespaceBlockSyntax n: element.Set(vsCMElement.vsCMElementNamespace, n.NamespaceStatement.Name.ToString()); break;
                    case VB.ClassBlockSyntax c: element.Set(vsCMElement.vsCMElementClass, c.ClassStatement.Identifier.Text); break;
                    case VB.MethodBlockSyntax m:
                        element.IsShared = m.SubOrFunctionStatement.Modifiers.ToString().Contains("Shared");
                        element.Set(vsCMElement.vsCMElementFunction, m.SubOrFunctionStatement.Identifier.Text,
                                    m.SubOrFunctionStatement.FullSpan.End, m.EndSubOrFunctionStatement.FullSpan.Start);
                        break;
                    // Only namespaces, classes and methods with a body are listed, while Visual
                    // Studio's code model also gives interfaces, structs, properties and
                    // constructors.
                    default: continue;
                }
                element.Children = Read(child, source);
                elements.Add(StandIn.Wrap<EnvDTE.CodeElement>(element, typeof(CodeFunction)));
            }
            return elements;
        }

        void Set(vsCMElement kind, string name, int bodyStart = 0, int bodyEnd = 0)
        {
            Kind = kind;
            Name = name;
            body = new[] { bodyStart, bodyEnd };
            source.Bodies.Add(body);
        }
    }

    // A body's start or end, served as TextPoint and EditPoint.
    class Point
    {
        readonly SourceFile source;
        readonly int[] body;
        readonly int end;

        public Point(SourceFile source, int[] body, int end)
        {
            this.source = source;
            this.body = body;
            this.end = end;
        }

        public object CreateEditPoint() => this;

        public void Insert(string text)
        {
            source.Insert(body[end], text);
        }
    }
}
