using Antlr4.Runtime.Misc;

using Tree = Antlr4.Runtime.Tree;

namespace Vellavia.Query.Engine.Parser
{
	/// <summary>
	/// This class provides an empty implementation of <see cref="IQueryListener"/>,
	/// which can be extended to create a listener which only needs to handle a subset
	/// of the available methods.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
	[System.CLSCompliantAttribute(false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class QueryBaseListener : IQueryListener {
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.delete"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterDelete([NotNull] QueryParser.DeleteContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.delete"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitDelete([NotNull] QueryParser.DeleteContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.update"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterUpdate([NotNull] QueryParser.UpdateContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.update"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitUpdate([NotNull] QueryParser.UpdateContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.column_values"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterColumn_values([NotNull] QueryParser.Column_valuesContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.column_values"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitColumn_values([NotNull] QueryParser.Column_valuesContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.column_value"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterColumn_value([NotNull] QueryParser.Column_valueContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.column_value"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitColumn_value([NotNull] QueryParser.Column_valueContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.insert"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterInsert([NotNull] QueryParser.InsertContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.insert"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitInsert([NotNull] QueryParser.InsertContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.create_table"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterCreate_table([NotNull] QueryParser.Create_tableContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.create_table"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitCreate_table([NotNull] QueryParser.Create_tableContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.column_name_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterColumn_name_list([NotNull] QueryParser.Column_name_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.column_name_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitColumn_name_list([NotNull] QueryParser.Column_name_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.column_def_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterColumn_def_list([NotNull] QueryParser.Column_def_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.column_def_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitColumn_def_list([NotNull] QueryParser.Column_def_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.column_def"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterColumn_def([NotNull] QueryParser.Column_defContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.column_def"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitColumn_def([NotNull] QueryParser.Column_defContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.select"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterSelect([NotNull] QueryParser.SelectContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.select"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitSelect([NotNull] QueryParser.SelectContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.data_source"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterData_source([NotNull] QueryParser.Data_sourceContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.data_source"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitData_source([NotNull] QueryParser.Data_sourceContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.table"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterTable([NotNull] QueryParser.TableContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.table"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitTable([NotNull] QueryParser.TableContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.sort_list_complete"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterSort_list_complete([NotNull] QueryParser.Sort_list_completeContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.sort_list_complete"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitSort_list_complete([NotNull] QueryParser.Sort_list_completeContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.sort_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterSort_list([NotNull] QueryParser.Sort_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.sort_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitSort_list([NotNull] QueryParser.Sort_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.sort"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterSort([NotNull] QueryParser.SortContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.sort"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitSort([NotNull] QueryParser.SortContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.expression_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterExpression_list([NotNull] QueryParser.Expression_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.expression_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitExpression_list([NotNull] QueryParser.Expression_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.expression"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterExpression([NotNull] QueryParser.ExpressionContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.expression"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitExpression([NotNull] QueryParser.ExpressionContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.alias_expression_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterAlias_expression_list([NotNull] QueryParser.Alias_expression_listContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.alias_expression_list"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitAlias_expression_list([NotNull] QueryParser.Alias_expression_listContext context) { }
		/// <summary>
		/// Enter a parse tree produced by <see cref="QueryParser.alias_expression"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void EnterAlias_expression([NotNull] QueryParser.Alias_expressionContext context) { }
		/// <summary>
		/// Exit a parse tree produced by <see cref="QueryParser.alias_expression"/>.
		/// <para>The default implementation does nothing.</para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		public virtual void ExitAlias_expression([NotNull] QueryParser.Alias_expressionContext context) { }

		/// <inheritdoc/>
		/// <remarks>The default implementation does nothing.</remarks>
		public virtual void EnterEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context) { }
		/// <inheritdoc/>
		/// <remarks>The default implementation does nothing.</remarks>
		public virtual void ExitEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context) { }
		/// <inheritdoc/>
		/// <remarks>The default implementation does nothing.</remarks>
		public virtual void VisitTerminal([NotNull] Tree.ITerminalNode node) { }
		/// <inheritdoc/>
		/// <remarks>The default implementation does nothing.</remarks>
		public virtual void VisitErrorNode([NotNull] Tree.IErrorNode node) { }
	}
}
