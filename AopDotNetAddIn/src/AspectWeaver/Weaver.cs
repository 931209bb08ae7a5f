/*
 * Turns each marked edit point into three generated statements: create the aspect object, set its
 * currentJoinPoint to a JoinPoint of the current method and object, and call the advice method.
 * The project's ICodeGenerator renders them as source text, and the EditingMonitor inserts that
 * text at the start or end of the function's body, found by id. Those ids are positions in the
 * monitor's list that CodeModelBuilder filled, so the Weaver must be given that same monitor.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using AopDotNet.CodeModelXMLTreeBuilder;
using AopDotNet.Editor;
using AopDotNet.JoinPointSearchEngine;
using EnvDTE;

namespace AopDotNet.AspectWeaver
{
    /// <summary>
    /// Inserts the calls to the advice methods, written in the project's language, into the
    /// marked functions.
    /// </summary>
    public class Weaver
    {
        private ICodeGenerator codeGenerator;
        private Language language;
        private Project project;
        private EditingMonitor editingMonitor;

        public Weaver(ICodeGenerator codeGenerator, Language language, Project project, EditingMonitor editingMonitor)
        {
            this.codeGenerator = codeGenerator;
            this.language = language;
            this.project = project;
            this.editingMonitor = editingMonitor;
        }

        public void Weave(CodeModelBuilder codeModel, ArrayList markedEditPoints)
        {
            // Each advice gets its own variable, so two advices in one function don't clash.
            int aspectNumber = 0;
            foreach (MarkedEditPoint point in markedEditPoints)
            {
                aspectNumber++;
                // The aspect class name is used exactly as written in the descriptor, so it has to
                // resolve as a type inside the woven file.
                CodeTypeReference aspectType = new CodeTypeReference(point.aspectClass);
                // Numbering runs over the whole list rather than per function, so the third point
                // gets aspect3 even when it is alone in its function.
                CodeVariableReferenceExpression aspect = new CodeVariableReferenceExpression("aspect" + aspectNumber);
                // GetCurrentMethod runs inside the woven function, so it yields that function's
                // own MethodBase at run time.
                CodeExpression currentMethod = new CodeMethodInvokeExpression(
                    new CodeTypeReferenceExpression("System.Reflection.MethodBase"), "GetCurrentMethod");
                // A static function's join point gets no object.
                CodeExpression currentObject = editingMonitor.IsShared(point.functionId)
                    ? (CodeExpression)new CodePrimitiveExpression(null) : new CodeThisReferenceExpression();

                // The order matters: the join point is assigned before the advice is called, so
                // the advice can read it.
                CodeStatement[] statements = new CodeStatement[] {
                    new CodeVariableDeclarationStatement(aspectType, aspect.VariableName, new CodeObjectCreateExpression(aspectType)),
                    new CodeAssignStatement(new CodeFieldReferenceExpression(aspect, "currentJoinPoint"),
                                            new CodeObjectCreateExpression("AspectLib.JoinPoint", currentMethod, currentObject)),
                    new CodeExpressionStatement(new CodeMethodInvokeExpression(aspect, point.adviceMethod)) };

                // All three statements go into one writer and are inserted as one block, in order.
                StringWriter code = new StringWriter();
                foreach (CodeStatement statement in statements)
                    codeGenerator.GenerateCodeFromStatement(statement, code, new CodeGeneratorOptions());

                // Code at the body's start runs before the function's own statements; code at the
                // end runs only if control reaches the end, so an earlier return skips it.
                if (point.before)
                    editingMonitor.InsertAtStart(point.functionId, code.ToString());
                else
                    editingMonitor.InsertAtEnd(point.functionId, code.ToString());
            }
        }
    }
}
