// The expression language (Vellavia.Expressions), rebuilt from the rules and actions of ExpressionParser.cs.
// Keywords are lower case: CaseInsensitiveStringStream folds the input's case for the lexer.
// Generated with ANTLR 4.6.6 (the Antlr4.CodeGenerator package's tool jar; the build does not run it):
//   java -jar antlr4-csharp-4.6.6-complete.jar -Dlanguage=CSharp_v4_5 -package Vellavia.Expressions.Parser -listener -visitor Expression.g4
// ExpressionLexer.cs, ExpressionListener.cs and ExpressionVisitor.cs are the tool's output; ExpressionParser.cs (src/) is the
// project's own copy of the parser, which carries the tool's serialized ATN.
grammar Expression;

tokens { UNARYMINUS, VALUECASE, TREEWHEN, NOTLIKE, ISNOT }

expr_list returns [System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression> p]
	:	{ $p = new System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression>(); }
		(e1=expr { $p.Add($e1.e); } (SEMICOLON e2=expr { $p.Add($e2.e); })*)?
	;

single_expr returns [Vellavia.Expressions.Model.IExpression e]
	:	e1=expr EOF { $e = $e1.e; }
	;

expr returns [Vellavia.Expressions.Model.IExpression e]
	:	i=INTEGER
		{
			$e = ExpressionsParser.Configure(new IntegerLiteralExpression(int.Parse($i.text, System.Globalization.CultureInfo.InvariantCulture)), $i, $i);
			}
	|	f=FLOAT
		{
			$e = ExpressionsParser.Configure(new DoubleLiteralExpression(double.Parse($f.text, System.Globalization.CultureInfo.InvariantCulture)), $f, $f);
			}
	|	s=STRING
		{
			bool sqlStyleEscape;
			var literal = StringLiteralExpression.Unescape($s.text, out sqlStyleEscape);
			$e = ExpressionsParser.Configure(new StringLiteralExpression(literal) { SqlStyleEscape = sqlStyleEscape }, $s, $s);
			}
	|	t=TRUE
		{
			$e = ExpressionsParser.Configure(new BoolLiteralExpression(true), $t, $t);
			}
	|	f1=FALSE
		{
			$e = ExpressionsParser.Configure(new BoolLiteralExpression(false), $f1, $f1);
			}
	|	n=NULL
		{
			$e = ExpressionsParser.Configure(new NullLiteralExpression(), $n, $n);
			}
	|	q=QUESTION
		{
			$e = ExpressionsParser.Configure(new ParameterExpression($q.text), $q, $q);
			}
	|	AT p=NAME
		{
			$e = ExpressionsParser.Configure(new ParameterExpression("@" + $p.text), $p, $p);
			}
	|	l=LPAREN e1=expr r=RPAREN
		{
			$e = ExpressionsParser.Configure(new ParenthesesExpression($e1.e), $l, $r);
			}
	|	func=NAME (LPAREN vals=param_list end=RPAREN)?
		{
			var funcs = FieldExpression.Split($func.text);
			var name = funcs[funcs.Length - 1];
			if ($end != null)
			{
				$e = ExpressionsParser.Configure(new FunctionExpression(name, $vals.p.ToArray()), $func, $end);
			}
			else
			{
				$e = ExpressionsParser.Configure(new FieldExpression(name), $func, $func);
			}
			for (var ff = funcs.Length - 2; ff >= 0; ff--)
			{
				$e = ExpressionsParser.Configure(new FieldExpression(funcs[ff], (Vellavia.Expressions.Model.IMemberAccessExpression)$e), $func, $func);
			}
			}
	|	(minus=MINUS | excl=EXCLAMATION) e1=expr
		{
			if ($minus != null)
			{
				$e = ExpressionsParser.Configure(new UnaryMinusExpression($e1.e), $minus, $e1.e);
			}
			else
			{
				$e = ExpressionsParser.Configure(new NotExpression($e1.e), $excl, $e1.e);
			}
			}
	|	e1=expr not=NOT? IN LPAREN vals=param_list end=RPAREN
				{
				if ($not == null)
				{
					$e = ExpressionsParser.Configure(new InExpression($e1.e, $vals.p.ToArray()), $e1.e, $end);
				}
				else
				{
					$e = ExpressionsParser.Configure(new NotInExpression($e1.e, $vals.p.ToArray()), $e1.e, $end);
				}
				}
	|	case=CASE value=expr? cases=case_list end=END
		{
			$e = ExpressionsParser.Configure(new CaseExpression($value.ctx == null ? null : $value.e, $cases.c.ToArray()), $case, $end);
			}
	|	e1=expr POW e2=expr
				{
				$e = ExpressionsParser.Configure(new PowerExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
	|	e1=expr (star=STAR | slash=SLASH) e2=expr
				{
				if ($star != null)
				{
					$e = ExpressionsParser.Configure(new MultiplyExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else
				{
					$e = ExpressionsParser.Configure(new DivideExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				}
	|	e1=expr (plus=PLUS | concat=CONCAT | minus=MINUS) e2=expr
				{
				if ($plus != null)
				{
					$e = ExpressionsParser.Configure(new AddExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if ($concat != null)
				{
					$e = ExpressionsParser.Configure(new ConcatExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else
				{
					$e = ExpressionsParser.Configure(new SubtractExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				}
	|	e1=expr (not=NOT? like=LIKE | is=IS not=NOT? | lt=LESS | le=LESSEQUAL | gt=GREATER | ge=GREATEREQUAL) e2=expr
				{
				if ($not == null && $like != null)
				{
					$e = ExpressionsParser.Configure(new LikeExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if ($not != null && $like != null)
				{
					$e = ExpressionsParser.Configure(new NotLikeExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if ($not == null && $is != null)
				{
					$e = ExpressionsParser.Configure(new IsExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if ($not != null && $is != null)
				{
					$e = ExpressionsParser.Configure(new IsNotExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if($lt != null)
				{
					$e = ExpressionsParser.Configure(new LessThanExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if($le != null)
				{
					$e = ExpressionsParser.Configure(new LessThanOrEqualExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else if ($gt != null)
				{
					$e = ExpressionsParser.Configure(new GreaterThanExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else
				{
					$e = ExpressionsParser.Configure(new GreaterThanOrEqualExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				}
	|	e1=expr (eq=EQUAL | ne=NOTEQUAL) e2=expr
				{
				if ($eq != null)
				{
					$e = ExpressionsParser.Configure(new EqualityExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				else
				{
					$e = ExpressionsParser.Configure(new InequalityExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
				}
	|	e1=expr AND e2=expr
				{
				$e = ExpressionsParser.Configure(new AndExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
	|	e1=expr OR e2=expr
				{
				$e = ExpressionsParser.Configure(new OrExpression($e1.e, $e2.e), $e1.e, $e2.e);
				}
	|	<assoc=right> e1=expr QUESTION e2=expr COLON e3=expr
				{
				$e = ExpressionsParser.Configure(new TrinaryExpression($e1.e, $e2.e, $e3.e), $e1.e, $e3.e);
				}
	;

param_list returns [System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression> p]
	:	{ $p = new System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression>(); }
		(e1=expr { $p.Add($e1.e); } (COMMA e2=expr { $p.Add($e2.e); })*)?
	;

case_list returns [System.Collections.Generic.List<Vellavia.Expressions.Model.IWhenExpression> c]
	:	(start1=WHEN when=expr THEN value=expr
		{
			if ($c == null)
			{
				$c = new System.Collections.Generic.List<Vellavia.Expressions.Model.IWhenExpression>();
			}
			$c.Add(ExpressionsParser.Configure(new WhenExpression($when.e, $value.e), $start1, $value.e));
		}
		)+
		(start2=ELSE el=expr
		{
			$c.Add(ExpressionsParser.Configure(new WhenExpression(null, $el.e), $start2, $el.e));
		}
		)?
	;

NULL : 'null';
LIKE : 'like';
IN : 'in';
IS : 'is';
NOT : 'not';
AND : 'and';
OR : 'or';
WHEN : 'when';
THEN : 'then';
ELSE : 'else';
CASE : 'case';
END : 'end';
TRUE : 'true';
FALSE : 'false';
QUESTION : '?';
AT : '@';
COLON : ':';
MINUS : '-';
PLUS : '+';
CONCAT : '||';
EXCLAMATION : '!';
STAR : '*';
SLASH : '/';
POW : '^';
LESS : '<';
LESSEQUAL : '<=';
GREATER : '>';
GREATEREQUAL : '>=';
EQUAL : '=';
NOTEQUAL : '<>';
LPAREN : '(';
RPAREN : ')';
COMMA : ',';
SEMICOLON : ';';

STRING : '\'' ( '\\' . | '\'\'' | ~['\\] )* '\'';
FLOAT : [0-9]* '.' [0-9]+;
INTEGER : [0-9]+;
NAME : NAME_PART ('.' NAME_PART)*;
fragment NAME_PART : [a-z_] [a-z_0-9]* | '[' (~']' | ']]')* ']';
WS : [ \t\r\n]+ -> skip;
