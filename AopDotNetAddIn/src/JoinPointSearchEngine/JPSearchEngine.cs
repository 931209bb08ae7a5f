/*
 * Reads the aspect descriptor and turns each Advice's pointcut into a regular expression. It tests
 * that expression against every Class/Function pair of the code model tree, which must already be
 * built. Each match becomes a MarkedEditPoint carrying the function id, the aspect class, the
 * advice method and whether the advice runs before or after. The points collect in
 * markedEditPoints for the Weaver.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using AopDotNet.CodeModelXMLTreeBuilder;
using AopDotNet.Editor;

namespace AopDotNet.JoinPointSearchEngine
{
    /// <summary>
    /// One advice to weave into one function.
    /// </summary>
    public class MarkedEditPoint
    {
        /// <summary>
        /// Index into the EditingMonitor's function list, as read from the tree's id attribute.
        /// </summary>
        public int functionId;
        public string aspectClass;
        public string adviceMethod;
        public bool before;
    }

    /// <summary>
    /// Finds the functions of the code model that the pointcuts of aspectDescriptor.xml name.
    /// </summary>
    public class JPSearchEngine
    {
        private CodeModelBuilder codeModel;
        private ICodeGenerator codeGenerator;
        private EditingMonitor editingMonitor;
        public ArrayList markedEditPoints;

        public JPSearchEngine(CodeModelBuilder codeModel, ICodeGenerator codeGenerator, EditingMonitor editingMonitor)
        {
            this.codeModel = codeModel;
            this.codeGenerator = codeGenerator;
            this.editingMonitor = editingMonitor;
            markedEditPoints = new ArrayList();
        }

        /// <summary>
        /// A pointcut matches "Class.Method", * for any characters. An aspect class's own functions
        /// are never marked, so an advice does not call itself.
        /// </summary>
        public void StartSearch(string descriptorFile)
        {
            XmlDocument descriptor = new XmlDocument();
            descriptor.Load(descriptorFile);

            ArrayList aspectClasses = new ArrayList();
            foreach (XmlElement aspect in descriptor.SelectNodes("/Aspects/Aspect"))
                aspectClasses.Add(aspect.GetAttribute("class"));

            // Several advices can match one function. Each match is a separate point, ordered by
            // advice and then by tree order, and a second search appends to the same list.
            foreach (XmlElement advice in descriptor.SelectNodes("/Aspects/Aspect/Advice"))
            {
                // Escaping and then turning \* back into .* makes "Shop.Get*" into ^Shop\.Get.*$.
                // This matches Shop.GetPrice but not Shop.Buy, and the anchors require the whole
                // name to match.
                Regex pointcut = new Regex("^" + Regex.Escape(advice.GetAttribute("pointcut")).Replace("\\*", ".*") + "$");
                // Only functions directly inside a class are found. The class is matched by its
                // own name, without the namespace, and a nested class by its name alone.
                foreach (XmlElement function in codeModel.xmlCodeModel.SelectNodes("//Class/Function"))
                {
                    string className = ((XmlElement)function.ParentNode).GetAttribute("name");
                    if (aspectClasses.Contains(className) || !pointcut.IsMatch(className + "." + function.GetAttribute("name")))
                        continue;

                    MarkedEditPoint point = new MarkedEditPoint();
                    point.functionId = int.Parse(function.GetAttribute("id"));
                    point.aspectClass = ((XmlElement)advice.ParentNode).GetAttribute("class");
                    point.adviceMethod = advice.GetAttribute("method");
                    // Only type "before" inserts at the start; any other or missing type inserts
                    // at the end.
                    point.before = advice.GetAttribute("type") == "before";
                    markedEditPoints.Add(point);
                }
            }
        }
    }
}
