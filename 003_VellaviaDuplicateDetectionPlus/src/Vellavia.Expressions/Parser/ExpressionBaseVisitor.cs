using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using IToken = Antlr4.Runtime.IToken;

namespace Vellavia.Expressions.Parser {
	/// <summary>
	/// This class provides an empty implementation of <see cref="IExpressionVisitor{Result}"/>,
	/// which can be extended to create a visitor which only needs to handle a subset
	/// of the available methods.
	/// </summary>
	/// <typeparam name="Result">The return type of the visit operation. Use <see cref="Void"/> for
	/// operations with no return type.</typeparam>
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
	[System.Runtime.InteropServices.ComVisible(true)]
	[CLSCompliant(false)]
	public class ExpressionBaseVisitor<Result> : Antlr4.Runtime.Tree.AbstractParseTreeVisitor<Result>, IExpressionVisitor<Result> {
		/// <summary>
		/// Visit a parse tree produced by the <c>expr_list</c>
		/// labeled alternative in <see cref="ExpressionParser.evaluate"/>.
		/// <para>
		/// The default implementation returns the result of calling <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/>
		/// on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpr_list([NotNull] ExpressionParser.Expr_listContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by the <c>single_expr</c>
		/// labeled alternative in <see cref="ExpressionParser.evaluate"/>.
		/// <para>
		/// The default implementation returns the result of calling <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/>
		/// on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSingle_expr([NotNull] ExpressionParser.Single_exprContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by <see cref="ExpressionParser.expr_list"/>.
		/// <para>
		/// The default implementation returns the result of calling <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/>
		/// on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpr([NotNull] ExpressionParser.ExprContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by <see cref="ExpressionParser.param_list"/>.
		/// <para>
		/// The default implementation returns the result of calling <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/>
		/// on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitParam_list([NotNull] ExpressionParser.Param_listContext context) {
			return VisitChildren(context);
		}
		/// <summary>
		/// Visit a parse tree produced by <see cref="ExpressionParser.case_list"/>.
		/// <para>
		/// The default implementation returns the result of calling <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/>
		/// on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitCase_list([NotNull] ExpressionParser.Case_listContext context) {
			return VisitChildren(context);
		}
	}
}
