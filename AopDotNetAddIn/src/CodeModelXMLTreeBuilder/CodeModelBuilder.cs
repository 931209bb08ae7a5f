/*
 * Walks a project's code elements recursively and mirrors its namespaces, classes and functions as
 * XML elements, dropping every other kind together with its children. Each function is registered
 * with the EditingMonitor when it is met, and the number it gets back becomes the id attribute.
 * That id later lets a function found in the tree be edited by number.
 */
using System.CodeDom.Compiler;
using System.Xml;
using AopDotNet.Editor;
using EnvDTE;

namespace AopDotNet.CodeModelXMLTreeBuilder
{
    /// <summary>
    /// Builds an xml tree: &lt;CodeModel&gt; holding &lt;Namespace name&gt;, &lt;Class name&gt; and
    /// &lt;Function name id&gt;, id being the function's number in the EditingMonitor.
    /// </summary>
    public class CodeModelBuilder
    {
        private ICodeGenerator codeGenerator;
        private EditingMonitor editingMonitor;
        public XmlDocument xmlCodeModel;

        public CodeModelBuilder(ICodeGenerator codeGenerator, EditingMonitor editingMonitor)
        {
            this.codeGenerator = codeGenerator;
            this.editingMonitor = editingMonitor;
        }

        public void BuildTreeFromCodeElements(CodeElements codeElements)
        {
            // A fresh document is built on each call, but the monitor's list is not cleared, so a
            // second build gives its functions new, higher ids.
            xmlCodeModel = new XmlDocument();
            AddCodeElements(xmlCodeModel.AppendChild(xmlCodeModel.CreateElement("CodeModel")), codeElements);
        }

        private void AddCodeElements(XmlNode parent, CodeElements codeElements)
        {
            foreach (CodeElement codeElement in codeElements)
            {
                XmlElement node;
                switch (codeElement.Kind)
                {
                    case vsCMElement.vsCMElementNamespace:
                        node = xmlCodeModel.CreateElement("Namespace");
                        break;
                    case vsCMElement.vsCMElementClass:
                        node = xmlCodeModel.CreateElement("Class");
                        break;
                    case vsCMElement.vsCMElementFunction:
                        node = xmlCodeModel.CreateElement("Function");
                        node.SetAttribute("id", editingMonitor.AddFunction(codeElement).ToString());
                        break;
                    default:
                        // Skipping here also skips the element's children, so nothing nested
                        // inside an unlisted kind is reached.
                        continue;
                }
                node.SetAttribute("name", codeElement.Name);
                parent.AppendChild(node);
                AddCodeElements(node, codeElement.Children);
            }
        }
    }
}
