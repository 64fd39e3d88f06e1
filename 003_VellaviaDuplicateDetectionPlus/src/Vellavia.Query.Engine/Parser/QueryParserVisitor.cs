using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using IToken = Antlr4.Runtime.IToken;

/// <summary>
/// This class provides an empty implementation of <see cref="IQueryVisitor{Result}"/>,
/// which can be extended to create a visitor which only needs to handle a subset
/// of the available methods.
/// </summary>
/// <typeparam name="Result">The return type of the visit operation.</typeparam>
namespace Vellavia.Query.Engine.Parser
{
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
	[System.CLSCompliantAttribute(false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class QueryBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IQueryVisitor<Result>
	{
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.delete"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitDelete([NotNull] QueryParser.DeleteContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.update"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitUpdate([NotNull] QueryParser.UpdateContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.column_values"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitColumn_values([NotNull] QueryParser.Column_valuesContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.column_value"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitColumn_value([NotNull] QueryParser.Column_valueContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.insert"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitInsert([NotNull] QueryParser.InsertContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.create_table"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitCreate_table([NotNull] QueryParser.Create_tableContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.column_name_list"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitColumn_name_list([NotNull] QueryParser.Column_name_listContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.column_def_list"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitColumn_def_list([NotNull] QueryParser.Column_def_listContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.column_def"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitColumn_def([NotNull] QueryParser.Column_defContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.select"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelect([NotNull] QueryParser.SelectContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.data_source"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitData_source([NotNull] QueryParser.Data_sourceContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.table"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitTable([NotNull] QueryParser.TableContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.sort_list_complete"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSort_list_complete([NotNull] QueryParser.Sort_list_completeContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.sort_list"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSort_list([NotNull] QueryParser.Sort_listContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.sort"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSort([NotNull] QueryParser.SortContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.expression_list"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpression_list([NotNull] QueryParser.Expression_listContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpression([NotNull] QueryParser.ExpressionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.alias_expression_list"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitAlias_expression_list([NotNull] QueryParser.Alias_expression_listContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="QueryParser.alias_expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitAlias_expression([NotNull] QueryParser.Alias_expressionContext context) { return VisitChildren(context); }
	}
}
