using System.Collections;
using EnvDTE;

namespace AopDotNet.Editor
{
    /// <summary>
    /// Keeps the function code elements that the code model tree refers to, by number, and
    /// inserts text into their bodies.
    /// </summary>
    public class EditingMonitor
    {
        private Language language;
        private ArrayList functions;

        public EditingMonitor(Language language)
        {
            this.language = language;
            functions = new ArrayList();
        }

        public int AddFunction(CodeElement function)
        {
            return functions.Add(function);
        }

        public bool IsShared(int functionId)
        {
            return ((CodeFunction)functions[functionId]).IsShared;
        }

        public void InsertAtStart(int functionId, string text)
        {
            ((CodeElement)functions[functionId]).GetStartPoint(vsCMPart.vsCMPartBody).CreateEditPoint().Insert(text);
        }

        public void InsertAtEnd(int functionId, string text)
        {
            ((CodeElement)functions[functionId]).GetEndPoint(vsCMPart.vsCMPartBody).CreateEditPoint().Insert(text);
        }
    }
}
