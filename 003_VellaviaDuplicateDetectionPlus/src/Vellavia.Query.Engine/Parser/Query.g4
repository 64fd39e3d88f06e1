// The query and sort language (Vellavia.Query.Engine), rebuilt from the rules and actions of QueryParser.cs.
// Keywords are lower case: CaseInsensitiveStringStream folds the input's case for the lexer.
// An expression is only started here: the rule expression matches its first token, then QueryParser.ParseExpression
// hands the rest of the text to the expression parser and moves this lexer on to the end of the expression.
// Generated with ANTLR 4.6.6 (the Antlr4.CodeGenerator package's tool jar; the build does not run it):
//   java -jar antlr4-csharp-4.6.6-complete.jar -Dlanguage=CSharp_v4_5 -package Vellavia.Query.Engine.Parser -listener -visitor Query.g4
// QueryLexer.cs, QueryListener.cs and QueryVisitor.cs are the tool's output; QueryParser.cs is the project's own copy of
// the parser, which carries the tool's serialized ATN.
grammar Query;

// EXPR (50) is in the parser's vocabulary; no lexer rule makes it.
tokens { EXPR }

delete returns [Vellavia.Query.Engine.Model.IDelete d]
	:	DELETE FROM? n=SNAME
		{$d = new Delete(QueriesParser.Unescape($n.text));}
		(WHERE w=expression {$d.Filter = $w.e;})?
		SEMICOLON? EOF
	;

update returns [Vellavia.Query.Engine.Model.IUpdate u]
	:	UPDATE n=SNAME SET v=column_values
		{
			$u = new Update(QueriesParser.Unescape($n.text));
			foreach (IColumnValue val in $v.vals)
				$u.Values.Add(val);
		}
		(WHERE w=expression {$u.Filter = $w.e;})?
		SEMICOLON? EOF
	;

column_values returns [Vellavia.Query.Engine.Model.IColumnValues vals]
	:	v1=column_value {$vals = new ColumnValues(); $vals.Add($v1.value);}
		(COMMA v2=column_value {$vals.Add($v2.value);})*
	;

column_value returns [Vellavia.Query.Engine.Model.IColumnValue value]
	:	n=SNAME EQUAL e=expression
		{
			var col_val = new ColumnValue(QueriesParser.Unescape($n.text), $e.e);
			$value = col_val;
		}
	;

insert returns [Vellavia.Query.Engine.Model.IInsert i]
	:	INSERT INTO? n=SNAME
		{
			$i = new Insert(QueriesParser.Unescape($n.text));
		}
		(LPAREN cols=column_name_list RPAREN {$i.Columns = $cols.cols.ToArray();})?
		VALUES LPAREN vals=expression_list RPAREN
		{
			foreach (IExpression expr in $vals.e)
				$i.Values.Add(expr);
		}
		SEMICOLON? EOF
	;

create_table returns [Vellavia.Query.Engine.Model.ICreateTable c]
	:	CREATE TABLE n=SNAME LPAREN cols=column_def_list RPAREN
		{
			$c = new CreateTable(QueriesParser.Unescape($n.text));
			foreach (IColumnDefinition col in $cols.cols)
			{
				col.CreateTable = $c;
				$c.Columns.Add(col);
			}
		}
		SEMICOLON? EOF
	;

column_name_list returns [List<string> cols]
	:	{
			$cols = new List<string>();
		}
		col1=SNAME
		{
			$cols.Add(QueriesParser.Unescape($col1.text));
		}
		(COMMA col2=SNAME
		{
			$cols.Add(QueriesParser.Unescape($col2.text));
		}
		)*
	;

column_def_list returns [Vellavia.Query.Engine.Model.IColumnDefinitions cols]
	:	col1=column_def {$cols = new ColumnDefinitions(); $cols.Add($col1.col);}
		(COMMA col2=column_def {$cols.Add($col2.col);})*
	;

column_def returns [Vellavia.Query.Engine.Model.IColumnDefinition col]
	:	n=SNAME
		{
			string type = "";
		}
		(	t=SNAME
			{
				type = $t.text;
			}
			(	LPAREN
				(	l=INT
					{
						type += "(" + $l.text;
					}
				|	id=SNAME
					{
						type += "(" + $id.text;
					}
				)
				(	COMMA l2=INT
					{
						type += ", " + $l2.text;
					}
				|	id2=SNAME
					{
						type += ", " + $id2.text;
					}
				)*
				RPAREN {type += ")";}
			)?
		)?
		{
			$col = new ColumnDefinition(QueriesParser.Unescape($n.text), QueriesParser.Unescape(type));
		}
		(	pri=PRIMARY KEY
			{
				$col.PrimaryKey = true;
			}
		|	(AUTOINCREMENT | IDENTITY LPAREN INT COMMA INT RPAREN)
			{
				$col.Identity = true;
			}
		|	not=NOT? NULL
			{
				$col.Nullable = ($not == null);
			}
		)*
	;

select returns [Vellavia.Query.Engine.Model.ISelectQuery s]
	:	SELECT distinct=DISTINCT? (TOP top=INT)?
		fields=alias_expression_list
		(FROM from=data_source)?
		(WHERE where=expression)?
		(GROUP BY groups=expression_list)?
		(ORDER BY sorts=sort_list)?
		(LIMIT limit=INT)?
		(UNION all=ALL? union=select)?
		{
			$s = new SelectQuery();
			if ($distinct != null) $s.Distinct = true;
			foreach (IExpression exp in $fields.e) {
				$s.Fields.Add(exp);
			}
			if ($from.ctx != null) {
				$s.DataSource = $from.join;
			}
			if ($where.ctx != null) {
				$s.Filter = $where.e;
			}
			if ($groups.ctx != null){
				foreach (IExpression g in $groups.e){
					$s.Groups.Add(g);
				}
			}
			if ($sorts.ctx != null){
				foreach (ISort sort in $sorts.sorts){
					$s.Sorts.Add(sort);
				}
			}
			if ($limit?.Text != null && $top?.Text != null)
			{
				throw new FormatException("Cannot specify both TOP and LIMIT");
			}
			if ($limit?.Text != null) $s.Limit = int.Parse($limit?.Text);
			if ($top?.Text != null) $s.Limit = int.Parse($top?.Text);
			if ($union.ctx != null){
				$s.Union = $union.s;
				if ($all?.Text != null) $s.UnionMethod = UnionMethod.All;
			}
		}
		SEMICOLON? EOF
	;

data_source returns [Vellavia.Query.Engine.Model.IDataSource join]
	:	t1=table {$join = $t1.tbl;}
		(	{IJoin newJoin = null;}
			(	INNER
				{
					newJoin = new Join();
					newJoin.JoinMethod = JoinMethod.Inner;
				}
			|	LEFT OUTER
				{
					newJoin = new Join();
					newJoin.JoinMethod = JoinMethod.LeftOuter;
				}
			|	RIGHT OUTER
				{
					newJoin = new Join();
					newJoin.JoinMethod = JoinMethod.RightOuter;
				}
			)
			JOIN t2=table ON key=expression
			{
				newJoin.Left = $join;
				newJoin.Right = $t2.tbl;
				newJoin.JoinKey = $key.e;
				$join = newJoin;
			}
		)*
	;

table returns [Vellavia.Query.Engine.Model.ITable tbl]
	:	n=SNAME
		{
			$tbl = new Table(QueriesParser.Unescape($n.text));
		}
		(AS? as=SNAME {$tbl.Alias = QueriesParser.Unescape($as.text);})?
	;

sort_list_complete returns [Vellavia.Query.Engine.Model.ISorts sorts]
	:	sl=sort_list {$sorts = $sl.sorts;} EOF
	;

sort_list returns [Vellavia.Query.Engine.Model.ISorts sorts]
	:	s1=sort {$sorts = new Sorts(); $sorts.Add($s1.srt);}
		(COMMA s2=sort {$sorts.Add($s2.srt);})*
	;

sort returns [Vellavia.Query.Engine.Model.ISort srt]
	:	e=expression {$srt = new Sort($e.e, ListSortDirection.Ascending);}
		(ASC | DESC {$srt.Direction = ListSortDirection.Descending;})?
	;

expression_list returns [List<Vellavia.Expressions.Model.IExpression> e]
	:	e1=expression {$e = new List<IExpression>(); $e.Add($e1.e);}
		(COMMA e2=expression {$e.Add($e2.e);})*
	;

expression returns [Vellavia.Expressions.Model.IExpression e]
	:	(SNAME | NAME | INT | LPAREN | TOKEN_START | STRING_START | TRUE | FALSE | QUESTION | AT | LEFT | RIGHT | NULL)
		{
			$e = ParseExpression();
		}
	;

alias_expression_list returns [List<Vellavia.Expressions.Model.IExpression> e]
	:	e1=alias_expression {$e = new List<IExpression>(); $e.Add($e1.e);}
		(COMMA e2=alias_expression {$e.Add($e2.e);})*
	;

alias_expression returns [Vellavia.Expressions.Model.IExpression e]
	:	e1=expression {$e = $e1.e;}
		(AS? alias=SNAME
			{
				$e = new Vellavia.Expressions.AliasExpression($e1.e, QueriesParser.Unescape($alias.text));
			}
		)?
	;

CREATE : 'create';
TABLE : 'table';
INSERT : 'insert';
INTO : 'into';
VALUES : 'values';
SELECT : 'select';
FROM : 'from';
AS : 'as';
INNER : 'inner';
OUTER : 'outer';
LEFT : 'left';
RIGHT : 'right';
JOIN : 'join';
ON : 'on';
WHERE : 'where';
ORDER : 'order';
BY : 'by';
ASC : 'asc';
DESC : 'desc';
PRIMARY : 'primary';
GROUP : 'group';
KEY : 'key';
UPDATE : 'update';
SET : 'set';
DELETE : 'delete';
LIMIT : 'limit';
TOP : 'top';
UNION : 'union';
ALL : 'all';
DISTINCT : 'distinct';
AUTOINCREMENT : 'auto_increment';
IDENTITY : 'identity';
NOT : 'not';
NULL : 'null';
COMMA : ',';
EQUAL : '=';
LPAREN : '(';
RPAREN : ')';
TRUE : 'true';
FALSE : 'false';
QUESTION : '?';
AT : '@';
SEMICOLON : ';';
TOKEN_START : '<%';
STRING_START : '\'';

// A dotted name starts an expression (a field of a joined table); a plain one names a table, a column, a type or an alias.
NAME : NAME_PART ('.' NAME_PART)+;
SNAME : NAME_PART;
fragment NAME_PART : [a-z_] [a-z_0-9]* | '[' (~']' | ']]')* ']';
INT : [0-9]+;
WS : [ \t\r\n]+ -> skip;
