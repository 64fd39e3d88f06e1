using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using IToken = Antlr4.Runtime.IToken;
using IParseTreeListener = Antlr4.Runtime.Tree.IParseTreeListener;
using IErrorNode = Antlr4.Runtime.Tree.IErrorNode;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;

namespace Vellavia.Expressions.Parser {
	/// <summary>
	/// This class provides an empty implementation of <see cref="IExpressionListener"/>,
	/// which can be extended to create a listener which only needs to handle a subset
	/// of the available methods.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
	[System.Runtime.InteropServices.ComVisible(true)]
	[CLSCompliant(false)]
	public class ExpressionBaseListener : IExpressionListener {
		/// <summary>
		/// Enter a parse tree produced by the <c>expr_list</c>
		/// labeled alternative in <see cref="ExpressionParser.evaluate"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterExpr_list([NotNull] ExpressionParser.Expr_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by the <c>expr_list</c>
		/// labeled alternative in <see cref="ExpressionParser.evaluate"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitExpr_list([NotNull] ExpressionParser.Expr_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by the <c>single_expr</c>
		/// labeled alternative in <see cref="ExpressionParser.evaluate"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterSingle_expr([NotNull] ExpressionParser.Single_exprContext context) { }
		/// <summary>
		/// Exit a parse tree produced by the <c>single_expr</c>
		/// labeled alternative in <see cref="ExpressionParser.evaluate"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitSingle_expr([NotNull] ExpressionParser.Single_exprContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="ExpressionParser.expr_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterExpr([NotNull] ExpressionParser.ExprContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="ExpressionParser.expr_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitExpr([NotNull] ExpressionParser.ExprContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="ExpressionParser.param_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterParam_list([NotNull] ExpressionParser.Param_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="ExpressionParser.param_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitParam_list([NotNull] ExpressionParser.Param_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="ExpressionParser.case_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterCase_list([NotNull] ExpressionParser.Case_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="ExpressionParser.case_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitCase_list([NotNull] ExpressionParser.Case_listContext context) { }

		/// <summary>
		/// The default implementation does nothing.
		/// </summary>
		/// <param name="context"></param>
		public virtual void EnterEveryRule([NotNull] ParserRuleContext context) { }
		/// <summary>
		/// The default implementation does nothing.
		/// </summary>
		/// <param name="context"></param>
		public virtual void ExitEveryRule([NotNull] ParserRuleContext context) { }
		/// <summary>
		/// The default implementation does nothing.
		/// </summary>
		/// <param name="node"></param>
		public virtual void VisitTerminal([NotNull] ITerminalNode node) { }
		/// <summary>
		/// The default implementation does nothing.
		/// </summary>
		/// <param name="node"></param>
		public virtual void VisitErrorNode([NotNull] IErrorNode node) { }
	}
}
