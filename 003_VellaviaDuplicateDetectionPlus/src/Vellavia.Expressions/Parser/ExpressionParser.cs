namespace Vellavia.Expressions.Parser
{
    using Antlr4.Runtime;
    using Antlr4.Runtime.Atn;
    using Antlr4.Runtime.Misc;
    using Antlr4.Runtime.Tree;
    using DFA = Antlr4.Runtime.Dfa.DFA;
    using System;
    using IToken = Antlr4.Runtime.IToken;

    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    [System.Runtime.InteropServices.ComVisible(true)]
	public class ExpressionParser : Parser {
		public const int
			NULL=1, LIKE=2, IN=3, IS=4, NOT=5, AND=6, OR=7, WHEN=8, THEN=9, 
			ELSE=10, CASE=11, END=12, TRUE=13, FALSE=14, QUESTION=15, AT=16, COLON=17, 
			MINUS=18, PLUS=19, CONCAT=20, EXCLAMATION=21, STAR=22, SLASH=23, POW=24, 
			LESS=25, LESSEQUAL=26, GREATER=27, GREATEREQUAL=28, EQUAL=29, NOTEQUAL=30, 
			LPAREN=31, RPAREN=32, COMMA=33, SEMICOLON=34, STRING=35, FLOAT=36, INTEGER=37, 
			NAME=38, WS=39, UNARYMINUS=40, VALUECASE=41, TREEWHEN=42, NOTLIKE=43, ISNOT=44;
		public const int RULE_expr_list = 0, RULE_single_expr = 1, RULE_expr = 2, 
		RULE_param_list = 3, RULE_case_list = 4;
		public static readonly string[] ruleNames = {
			"expr_list", "single_expr", "expr", "param_list", "case_list"
		};

		private static readonly string[] _LiteralNames = {
			null, "'null'", "'like'", "'in'", "'is'", "'not'", "'and'", "'or'", "'when'", 
			"'then'", "'else'", "'case'", "'end'", "'true'", "'false'", "'?'", "'@'", 
			"':'", "'-'", "'+'", "'||'", "'!'", "'*'", "'/'", "'^'", "'<'", "'<='", 
			"'>'", "'>='", "'='", "'<>'", "'('", "')'", "','", "';'"
		};
		private static readonly string[] _SymbolicNames = {
			null, "NULL", "LIKE", "IN", "IS", "NOT", "AND", "OR", "WHEN", "THEN", 
			"ELSE", "CASE", "END", "TRUE", "FALSE", "QUESTION", "AT", "COLON", "MINUS", 
			"PLUS", "CONCAT", "EXCLAMATION", "STAR", "SLASH", "POW", "LESS", "LESSEQUAL", 
			"GREATER", "GREATEREQUAL", "EQUAL", "NOTEQUAL", "LPAREN", "RPAREN", "COMMA", 
			"SEMICOLON", "STRING", "FLOAT", "INTEGER", "NAME", "WS", "UNARYMINUS", 
			"VALUECASE", "TREEWHEN", "NOTLIKE", "ISNOT"
		};
		public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

		private static string[] GenerateTokenNames(IVocabulary vocabulary, int length) {
			var tokenNames = new string[length];
			for (int i = 0; i < tokenNames.Length; i++) {
				tokenNames[i] = vocabulary.GetLiteralName(i);
				if (tokenNames[i] == null) {
					tokenNames[i] = vocabulary.GetSymbolicName(i);
				}

				if (tokenNames[i] == null) {
					tokenNames[i] = "<INVALID>";
				}
			}

			return tokenNames;
		}

		[Obsolete("Use Vocabulary instead.")]
		public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

		[Obsolete("Use IRecognizer.Vocabulary instead.")]
		public override string[] TokenNames
		{
			get
			{
				return tokenNames;
			}
		}

		[NotNull]
		public override IVocabulary Vocabulary
		{
			get
			{
				return DefaultVocabulary;
			}
		}

		public override string GrammarFileName { get { return "Expression.g4"; } }

		public override string[] RuleNames { get { return ruleNames; } }

		public override string SerializedAtn { get { return _serializedATN; } }

		public ExpressionParser(ITokenStream input) : base(input) {
			Interpreter = new ParserATNSimulator(this,_ATN);
		}
		public class Expr_listContext : ParserRuleContext {
			public System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression> p;
			public ExprContext e1;
			public ExprContext e2;
			public ExprContext[] expr() {
				return GetRuleContexts<ExprContext>();
			}
			public ExprContext expr(int i) {
				return GetRuleContext<ExprContext>(i);
			}
			public ITerminalNode[] SEMICOLON() { return GetTokens(ExpressionParser.SEMICOLON); }
			public ITerminalNode SEMICOLON(int i) {
				return GetToken(ExpressionParser.SEMICOLON, i);
			}
			public Expr_listContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_expr_list; } }
			public override void EnterRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.EnterExpr_list(this);
			}
			public override void ExitRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.ExitExpr_list(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
				var typedVisitor = visitor as IExpressionVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitExpr_list(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public Expr_listContext expr_list() {
			Expr_listContext _localctx = new Expr_listContext(_ctx, State);
			EnterRule(_localctx, 0, RULE_expr_list);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				_localctx.p = new System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression>();
				State = 22;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << NULL) | (1L << CASE) | (1L << TRUE) | (1L << FALSE) | (1L << QUESTION) | (1L << AT) | (1L << MINUS) | (1L << EXCLAMATION) | (1L << LPAREN) | (1L << STRING) | (1L << FLOAT) | (1L << INTEGER) | (1L << NAME))) != 0)) {
					{
					State = 11;
					_localctx.e1 = expr(0);
					_localctx.p.Add(_localctx.e1.e);
					State = 19;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					while (_la==SEMICOLON) {
						{
						State = 13;
						Match(SEMICOLON);
						State = 14;
						_localctx.e2 = expr(0);
						_localctx.p.Add(_localctx.e2.e);
						}
						State = 21;
						ErrorHandler.Sync(this);
						_la = _input.La(1);
					}
					}
				}

				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}
		public class Single_exprContext : ParserRuleContext {
			public Vellavia.Expressions.Model.IExpression e;
			public ExprContext e1;
			public ITerminalNode Eof() { return GetToken(ExpressionParser.Eof, 0); }
			public ExprContext expr() {
				return GetRuleContext<ExprContext>(0);
			}
			public Single_exprContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_single_expr; } }
			public override void EnterRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.EnterSingle_expr(this);
			}
			public override void ExitRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.ExitSingle_expr(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
				var typedVisitor = visitor as IExpressionVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitSingle_expr(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public Single_exprContext single_expr() {
			Single_exprContext _localctx = new Single_exprContext(_ctx, State);
			EnterRule(_localctx, 2, RULE_single_expr);
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 24;
				_localctx.e1 = expr(0);
				State = 25;
				Match(Eof);
				_localctx.e = _localctx.e1.e;
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}
		public class ExprContext : ParserRuleContext {
			public Vellavia.Expressions.Model.IExpression e;
			public ExprContext e1;
			public IToken i;
			public IToken f;
			public IToken s;
			public IToken t;
			public IToken f1;
			public IToken n;
			public IToken q;
			public IToken p;
			public IToken l;
			public IToken r;
			public IToken func;
			public Param_listContext vals;
			public IToken end;
			public IToken minus;
			public IToken excl;
			public IToken @case;
			public ExprContext value;
			public Case_listContext cases;
			public ExprContext e2;
			public IToken star;
			public IToken slash;
			public IToken plus;
			public IToken concat;
			public IToken @not;
			public IToken like;
			public IToken @is;
			public IToken lt;
			public IToken le;
			public IToken gt;
			public IToken ge;
			public IToken eq;
			public IToken ne;
			public ExprContext e3;
			public ITerminalNode INTEGER() { return GetToken(ExpressionParser.INTEGER, 0); }
			public ITerminalNode FLOAT() { return GetToken(ExpressionParser.FLOAT, 0); }
			public ITerminalNode STRING() { return GetToken(ExpressionParser.STRING, 0); }
			public ITerminalNode TRUE() { return GetToken(ExpressionParser.TRUE, 0); }
			public ITerminalNode FALSE() { return GetToken(ExpressionParser.FALSE, 0); }
			public ITerminalNode NULL() { return GetToken(ExpressionParser.NULL, 0); }
			public ITerminalNode QUESTION() { return GetToken(ExpressionParser.QUESTION, 0); }
			public ITerminalNode AT() { return GetToken(ExpressionParser.AT, 0); }
			public ITerminalNode NAME() { return GetToken(ExpressionParser.NAME, 0); }
			public ITerminalNode LPAREN() { return GetToken(ExpressionParser.LPAREN, 0); }
			public ExprContext[] expr() {
				return GetRuleContexts<ExprContext>();
			}
			public ExprContext expr(int i) {
				return GetRuleContext<ExprContext>(i);
			}
			public ITerminalNode RPAREN() { return GetToken(ExpressionParser.RPAREN, 0); }
			public Param_listContext param_list() {
				return GetRuleContext<Param_listContext>(0);
			}
			public ITerminalNode MINUS() { return GetToken(ExpressionParser.MINUS, 0); }
			public ITerminalNode EXCLAMATION() { return GetToken(ExpressionParser.EXCLAMATION, 0); }
			public ITerminalNode IN() { return GetToken(ExpressionParser.IN, 0); }
			public ITerminalNode NOT() { return GetToken(ExpressionParser.NOT, 0); }
			public ITerminalNode CASE() { return GetToken(ExpressionParser.CASE, 0); }
			public Case_listContext case_list() {
				return GetRuleContext<Case_listContext>(0);
			}
			public ITerminalNode END() { return GetToken(ExpressionParser.END, 0); }
			public ITerminalNode POW() { return GetToken(ExpressionParser.POW, 0); }
			public ITerminalNode STAR() { return GetToken(ExpressionParser.STAR, 0); }
			public ITerminalNode SLASH() { return GetToken(ExpressionParser.SLASH, 0); }
			public ITerminalNode PLUS() { return GetToken(ExpressionParser.PLUS, 0); }
			public ITerminalNode CONCAT() { return GetToken(ExpressionParser.CONCAT, 0); }
			public ITerminalNode LESS() { return GetToken(ExpressionParser.LESS, 0); }
			public ITerminalNode LESSEQUAL() { return GetToken(ExpressionParser.LESSEQUAL, 0); }
			public ITerminalNode GREATER() { return GetToken(ExpressionParser.GREATER, 0); }
			public ITerminalNode GREATEREQUAL() { return GetToken(ExpressionParser.GREATEREQUAL, 0); }
			public ITerminalNode LIKE() { return GetToken(ExpressionParser.LIKE, 0); }
			public ITerminalNode IS() { return GetToken(ExpressionParser.IS, 0); }
			public ITerminalNode EQUAL() { return GetToken(ExpressionParser.EQUAL, 0); }
			public ITerminalNode NOTEQUAL() { return GetToken(ExpressionParser.NOTEQUAL, 0); }
			public ITerminalNode AND() { return GetToken(ExpressionParser.AND, 0); }
			public ITerminalNode OR() { return GetToken(ExpressionParser.OR, 0); }
			public ITerminalNode COLON() { return GetToken(ExpressionParser.COLON, 0); }
			public ExprContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_expr; } }
			public override void EnterRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.EnterExpr(this);
			}
			public override void ExitRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.ExitExpr(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
				var typedVisitor = visitor as IExpressionVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitExpr(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public ExprContext expr() {
			return expr(0);
		}

		private ExprContext expr(int _p) {
			ParserRuleContext _parentctx = _ctx;
			int _parentState = State;
			ExprContext _localctx = new ExprContext(_ctx, _parentState);
			ExprContext _prevctx = _localctx;
			int _startState = 4;
			EnterRecursionRule(_localctx, 4, RULE_expr, _p);
			int _la;
			try {
				int _alt;
				EnterOuterAlt(_localctx, 1);
				{
				State = 74;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case INTEGER:
					{
					State = 29;
					_localctx.i = Match(INTEGER);

								_localctx.e = ExpressionsParser.Configure(new IntegerLiteralExpression(int.Parse(_localctx.i != null ? _localctx.i.Text : null, System.Globalization.CultureInfo.InvariantCulture)), _localctx.i, _localctx.i);
								
					}
					break;
				case FLOAT:
					{
					State = 31;
					_localctx.f = Match(FLOAT);

								_localctx.e = ExpressionsParser.Configure(new DoubleLiteralExpression(double.Parse(_localctx.f != null ? _localctx.f.Text : null, System.Globalization.CultureInfo.InvariantCulture)), _localctx.f, _localctx.f);
								
					}
					break;
				case STRING:
					{
					State = 33;
					_localctx.s = Match(STRING);

								bool sqlStyleEscape;
								var literal = StringLiteralExpression.Unescape(_localctx.s != null ? _localctx.s.Text : null, out sqlStyleEscape);
								_localctx.e = ExpressionsParser.Configure(new StringLiteralExpression(literal) { SqlStyleEscape = sqlStyleEscape }, _localctx.s, _localctx.s);
								
					}
					break;
				case TRUE:
					{
					State = 35;
					_localctx.t = Match(TRUE);

								_localctx.e = ExpressionsParser.Configure(new BoolLiteralExpression(true), _localctx.t, _localctx.t);
								
					}
					break;
				case FALSE:
					{
					State = 37;
					_localctx.f1 = Match(FALSE);

								_localctx.e = ExpressionsParser.Configure(new BoolLiteralExpression(false), _localctx.f1, _localctx.f1);
								
					}
					break;
				case NULL:
					{
					State = 39;
					_localctx.n = Match(NULL);

								_localctx.e = ExpressionsParser.Configure(new NullLiteralExpression(), _localctx.n, _localctx.n);
								
					}
					break;
				case QUESTION:
					{
					State = 41;
					_localctx.q = Match(QUESTION);

								_localctx.e = ExpressionsParser.Configure(new ParameterExpression(_localctx.q != null ? _localctx.q.Text : null), _localctx.q, _localctx.q);
								
					}
					break;
				case AT:
					{
					State = 43;
					Match(AT);
					State = 44;
					_localctx.p = Match(NAME);

								_localctx.e = ExpressionsParser.Configure(new ParameterExpression("@" + (_localctx.p != null ? _localctx.p.Text : null)), _localctx.p, _localctx.p);
								
					}
					break;
				case LPAREN:
					{
					State = 46;
					_localctx.l = Match(LPAREN);
					State = 47;
					_localctx.e1 = expr(0);
					State = 48;
					_localctx.r = Match(RPAREN);

								_localctx.e = ExpressionsParser.Configure(new ParenthesesExpression(_localctx.e1.e), _localctx.l, _localctx.r);
								
					}
					break;
				case NAME:
					{
					State = 51;
					_localctx.func = Match(NAME);
					State = 56;
					ErrorHandler.Sync(this);
					switch ( Interpreter.AdaptivePredict(_input,2,Context) ) {
					case 1:
						{
						State = 52;
						Match(LPAREN);
						State = 53;
						_localctx.vals = param_list();
						State = 54;
						_localctx.end = Match(RPAREN);
						}
						break;
					}

								var funcs = FieldExpression.Split(_localctx.func != null ? _localctx.func.Text : null);
								var name = funcs[funcs.Length - 1];
								if (_localctx.end != null)
								{
									_localctx.e = ExpressionsParser.Configure(new FunctionExpression(name, _localctx.vals.p.ToArray()), _localctx.func, _localctx.end);
								}
								else
								{
									_localctx.e = ExpressionsParser.Configure(new FieldExpression(name), _localctx.func, _localctx.func);
								}
								for (var ff = funcs.Length - 2; ff >= 0; ff--)
								{
									_localctx.e = ExpressionsParser.Configure(new FieldExpression(funcs[ff], (Vellavia.Expressions.Model.IMemberAccessExpression)_localctx.e), _localctx.func, _localctx.func);
								}
								
					}
					break;
				case MINUS:
				case EXCLAMATION:
					{
					State = 61;
					ErrorHandler.Sync(this);
					switch (_input.La(1)) {
					case MINUS:
						{
						State = 59;
						_localctx.minus = Match(MINUS);
						}
						break;
					case EXCLAMATION:
						{
						State = 60;
						_localctx.excl = Match(EXCLAMATION);
						}
						break;
					default:
						throw new NoViableAltException(this);
					}
					State = 63;
					_localctx.e1 = expr(11);

								if (_localctx.minus != null)
								{
									_localctx.e = ExpressionsParser.Configure(new UnaryMinusExpression(_localctx.e1.e), _localctx.minus, _localctx.e1.e);
								}
								else
								{
									_localctx.e = ExpressionsParser.Configure(new NotExpression(_localctx.e1.e), _localctx.excl, _localctx.e1.e);
								}
								
					}
					break;
				case CASE:
					{
					State = 66;
					_localctx.@case = Match(CASE);
					State = 68;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					if ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << NULL) | (1L << CASE) | (1L << TRUE) | (1L << FALSE) | (1L << QUESTION) | (1L << AT) | (1L << MINUS) | (1L << EXCLAMATION) | (1L << LPAREN) | (1L << STRING) | (1L << FLOAT) | (1L << INTEGER) | (1L << NAME))) != 0)) {
						{
						State = 67;
						_localctx.value = expr(0);
						}
					}

					State = 70;
					_localctx.cases = case_list();
					State = 71;
					_localctx.end = Match(END);

								_localctx.e = ExpressionsParser.Configure(new CaseExpression(_localctx.value == null ? null : _localctx.value.e, _localctx.cases.c.ToArray()), _localctx.@case, _localctx.end);
								
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
				_ctx.stop = _input.Lt(-1);
				State = 153;
				ErrorHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input,14,Context);
				while ( _alt!=2 && _alt!=global::Antlr4.Runtime.Atn.ATN.InvalidAltNumber ) {
					if ( _alt==1 ) {
						if ( _parseListeners!=null )
							TriggerExitRuleEvent();
						_prevctx = _localctx;
						{
						State = 151;
						ErrorHandler.Sync(this);
						switch ( Interpreter.AdaptivePredict(_input,13,Context) ) {
						case 1:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 76;
							if (!(Precpred(_ctx, 8))) throw new FailedPredicateException(this, "Precpred(_ctx, 8)");
							State = 77;
							Match(POW);
							State = 78;
							_localctx.e2 = expr(9);

												_localctx.e = ExpressionsParser.Configure(new PowerExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												
							}
							break;
						case 2:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 81;
							if (!(Precpred(_ctx, 7))) throw new FailedPredicateException(this, "Precpred(_ctx, 7)");
							State = 84;
							ErrorHandler.Sync(this);
							switch (_input.La(1)) {
							case STAR:
								{
								State = 82;
								_localctx.star = Match(STAR);
								}
								break;
							case SLASH:
								{
								State = 83;
								_localctx.slash = Match(SLASH);
								}
								break;
							default:
								throw new NoViableAltException(this);
							}
							State = 86;
							_localctx.e2 = expr(8);

												if (_localctx.star != null)
												{
													_localctx.e = ExpressionsParser.Configure(new MultiplyExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else
												{
													_localctx.e = ExpressionsParser.Configure(new DivideExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												
							}
							break;
						case 3:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 89;
							if (!(Precpred(_ctx, 6))) throw new FailedPredicateException(this, "Precpred(_ctx, 6)");
							State = 93;
							ErrorHandler.Sync(this);
							switch (_input.La(1)) {
							case PLUS:
								{
								State = 90;
								_localctx.plus = Match(PLUS);
								}
								break;
							case CONCAT:
								{
								State = 91;
								_localctx.concat = Match(CONCAT);
								}
								break;
							case MINUS:
								{
								State = 92;
								_localctx.minus = Match(MINUS);
								}
								break;
							default:
								throw new NoViableAltException(this);
							}
							State = 95;
							_localctx.e2 = expr(7);

												if (_localctx.plus != null)
												{
													_localctx.e = ExpressionsParser.Configure(new AddExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if (_localctx.concat != null)
												{
													_localctx.e = ExpressionsParser.Configure(new ConcatExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else
												{
													_localctx.e = ExpressionsParser.Configure(new SubtractExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												
							}
							break;
						case 4:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 98;
							if (!(Precpred(_ctx, 5))) throw new FailedPredicateException(this, "Precpred(_ctx, 5)");
							State = 111;
							ErrorHandler.Sync(this);
							switch (_input.La(1)) {
							case NOT:
							case LIKE:
								{
								State = 100;
								ErrorHandler.Sync(this);
								_la = _input.La(1);
								if (_la==NOT) {
									{
									State = 99;
									_localctx.@not = Match(NOT);
									}
								}

								State = 102;
								_localctx.like = Match(LIKE);
								}
								break;
							case IS:
								{
								State = 103;
								_localctx.@is = Match(IS);
								State = 105;
								ErrorHandler.Sync(this);
								_la = _input.La(1);
								if (_la==NOT) {
									{
									State = 104;
									_localctx.@not = Match(NOT);
									}
								}

								}
								break;
							case LESS:
								{
								State = 107;
								_localctx.lt = Match(LESS);
								}
								break;
							case LESSEQUAL:
								{
								State = 108;
								_localctx.le = Match(LESSEQUAL);
								}
								break;
							case GREATER:
								{
								State = 109;
								_localctx.gt = Match(GREATER);
								}
								break;
							case GREATEREQUAL:
								{
								State = 110;
								_localctx.ge = Match(GREATEREQUAL);
								}
								break;
							default:
								throw new NoViableAltException(this);
							}
							State = 113;
							_localctx.e2 = expr(6);

												if (_localctx.@not == null && _localctx.like != null)
												{
													_localctx.e = ExpressionsParser.Configure(new LikeExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if (_localctx.@not != null && _localctx.like != null)
												{
													_localctx.e = ExpressionsParser.Configure(new NotLikeExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if (_localctx.@not == null && _localctx.@is != null)
												{
													_localctx.e = ExpressionsParser.Configure(new IsExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if (_localctx.@not != null && _localctx.@is != null)
												{
													_localctx.e = ExpressionsParser.Configure(new IsNotExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if(_localctx.lt != null)
												{
													_localctx.e = ExpressionsParser.Configure(new LessThanExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if(_localctx.le != null)
												{
													_localctx.e = ExpressionsParser.Configure(new LessThanOrEqualExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else if (_localctx.gt != null)
												{
													_localctx.e = ExpressionsParser.Configure(new GreaterThanExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else
												{
													_localctx.e = ExpressionsParser.Configure(new GreaterThanOrEqualExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												
							}
							break;
						case 5:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 116;
							if (!(Precpred(_ctx, 4))) throw new FailedPredicateException(this, "Precpred(_ctx, 4)");
							State = 119;
							ErrorHandler.Sync(this);
							switch (_input.La(1)) {
							case EQUAL:
								{
								State = 117;
								_localctx.eq = Match(EQUAL);
								}
								break;
							case NOTEQUAL:
								{
								State = 118;
								_localctx.ne = Match(NOTEQUAL);
								}
								break;
							default:
								throw new NoViableAltException(this);
							}
							State = 121;
							_localctx.e2 = expr(5);

												if (_localctx.eq != null)
												{
													_localctx.e = ExpressionsParser.Configure(new EqualityExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												else
												{
													_localctx.e = ExpressionsParser.Configure(new InequalityExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												}
												
							}
							break;
						case 6:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 124;
							if (!(Precpred(_ctx, 3))) throw new FailedPredicateException(this, "Precpred(_ctx, 3)");
							State = 125;
							Match(AND);
							State = 126;
							_localctx.e2 = expr(4);

												_localctx.e = ExpressionsParser.Configure(new AndExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												
							}
							break;
						case 7:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 129;
							if (!(Precpred(_ctx, 2))) throw new FailedPredicateException(this, "Precpred(_ctx, 2)");
							State = 130;
							Match(OR);
							State = 131;
							_localctx.e2 = expr(3);

												_localctx.e = ExpressionsParser.Configure(new OrExpression(_localctx.e1.e, _localctx.e2.e), _localctx.e1.e, _localctx.e2.e);
												
							}
							break;
						case 8:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 134;
							if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
							State = 135;
							Match(QUESTION);
							State = 136;
							_localctx.e2 = expr(0);
							State = 137;
							Match(COLON);
							State = 138;
							_localctx.e3 = expr(1);

												_localctx.e = ExpressionsParser.Configure(new TrinaryExpression(_localctx.e1.e, _localctx.e2.e, _localctx.e3.e), _localctx.e1.e, _localctx.e3.e);
												
							}
							break;
						case 9:
							{
							_localctx = new ExprContext(_parentctx, _parentState);
							_localctx.e1 = _prevctx;
							PushNewRecursionContext(_localctx, _startState, RULE_expr);
							State = 141;
							if (!(Precpred(_ctx, 10))) throw new FailedPredicateException(this, "Precpred(_ctx, 10)");
							State = 143;
							ErrorHandler.Sync(this);
							_la = _input.La(1);
							if (_la==NOT) {
								{
								State = 142;
								_localctx.@not = Match(NOT);
								}
							}

							State = 145;
							Match(IN);
							State = 146;
							Match(LPAREN);
							State = 147;
							_localctx.vals = param_list();
							State = 148;
							_localctx.end = Match(RPAREN);

												if (_localctx.@not == null)
												{
													_localctx.e = ExpressionsParser.Configure(new InExpression(_localctx.e1.e, _localctx.vals.p.ToArray()), _localctx.e1.e, _localctx.end);
												}
												else
												{
													_localctx.e = ExpressionsParser.Configure(new NotInExpression(_localctx.e1.e, _localctx.vals.p.ToArray()), _localctx.e1.e, _localctx.end);
												}
												
							}
							break;
						}
						} 
					}
					State = 155;
					ErrorHandler.Sync(this);
					_alt = Interpreter.AdaptivePredict(_input,14,Context);
				}
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				UnrollRecursionContexts(_parentctx);
			}
			return _localctx;
		}
		public class Param_listContext : ParserRuleContext {
			public System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression> p;
			public ExprContext e1;
			public ExprContext e2;
			public ExprContext[] expr() {
				return GetRuleContexts<ExprContext>();
			}
			public ExprContext expr(int i) {
				return GetRuleContext<ExprContext>(i);
			}
			public ITerminalNode[] COMMA() { return GetTokens(ExpressionParser.COMMA); }
			public ITerminalNode COMMA(int i) {
				return GetToken(ExpressionParser.COMMA, i);
			}
			public Param_listContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_param_list; } }
			public override void EnterRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.EnterParam_list(this);
			}
			public override void ExitRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.ExitParam_list(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
				var typedVisitor = visitor as IExpressionVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitParam_list(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public Param_listContext param_list() {
			Param_listContext _localctx = new Param_listContext(_ctx, State);
			EnterRule(_localctx, 6, RULE_param_list);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				_localctx.p = new System.Collections.Generic.List<Vellavia.Expressions.Model.IExpression>();
				State = 168;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << NULL) | (1L << CASE) | (1L << TRUE) | (1L << FALSE) | (1L << QUESTION) | (1L << AT) | (1L << MINUS) | (1L << EXCLAMATION) | (1L << LPAREN) | (1L << STRING) | (1L << FLOAT) | (1L << INTEGER) | (1L << NAME))) != 0)) {
					{
					State = 157;
					_localctx.e1 = expr(0);
					_localctx.p.Add(_localctx.e1.e);
					State = 165;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					while (_la==COMMA) {
						{
						State = 159;
						Match(COMMA);
						State = 160;
						_localctx.e2 = expr(0);
						_localctx.p.Add(_localctx.e2.e);
						}
						State = 167;
						ErrorHandler.Sync(this);
						_la = _input.La(1);
					}
					}
				}

				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}
		public class Case_listContext : ParserRuleContext {
			public System.Collections.Generic.List<Vellavia.Expressions.Model.IWhenExpression> c;
			public IToken start1;
			public ExprContext when;
			public ExprContext value;
			public IToken start2;
			public ExprContext el;
			public ITerminalNode[] THEN() { return GetTokens(ExpressionParser.THEN); }
			public ITerminalNode THEN(int i) {
				return GetToken(ExpressionParser.THEN, i);
			}
			public ITerminalNode[] WHEN() { return GetTokens(ExpressionParser.WHEN); }
			public ITerminalNode WHEN(int i) {
				return GetToken(ExpressionParser.WHEN, i);
			}
			public ExprContext[] expr() {
				return GetRuleContexts<ExprContext>();
			}
			public ExprContext expr(int i) {
				return GetRuleContext<ExprContext>(i);
			}
			public ITerminalNode ELSE() { return GetToken(ExpressionParser.ELSE, 0); }
			public Case_listContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_case_list; } }
			public override void EnterRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.EnterCase_list(this);
			}
			public override void ExitRule(IParseTreeListener listener) {
				var typedListener = listener as IExpressionListener;
				if (typedListener != null) typedListener.ExitCase_list(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
				var typedVisitor = visitor as IExpressionVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitCase_list(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public Case_listContext case_list() {
			Case_listContext _localctx = new Case_listContext(_ctx, State);
			EnterRule(_localctx, 8, RULE_case_list);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 176;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				do {
					{
					State = 170;
					_localctx.start1 = Match(WHEN);
					State = 171;
					_localctx.when = expr(0);
					State = 172;
					Match(THEN);
					State = 173;
					_localctx.value = expr(0);

								if (_localctx.c == null)
								{
									_localctx.c = new System.Collections.Generic.List<Vellavia.Expressions.Model.IWhenExpression>();
								}
								_localctx.c.Add(ExpressionsParser.Configure(new WhenExpression(_localctx.when.e, _localctx.value.e), _localctx.start1, _localctx.value.e));
							
					}
					State = 178;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				} while ( _la==WHEN );
				State = 184;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if (_la==ELSE) {
					{
					State = 180;
					_localctx.start2 = Match(ELSE);
					State = 181;
					_localctx.el = expr(0);

								_localctx.c.Add(ExpressionsParser.Configure(new WhenExpression(null, _localctx.el.e), _localctx.start2, _localctx.el.e));
							
					}
				}

				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex) {
			switch (ruleIndex) {
			case 2: return expr_sempred((ExprContext)_localctx, predIndex);
			}
			return true;
		}
		private bool expr_sempred(ExprContext _localctx, int predIndex) {
			switch (predIndex) {
			case 0: return Precpred(_ctx, 8);
			case 1: return Precpred(_ctx, 7);
			case 2: return Precpred(_ctx, 6);
			case 3: return Precpred(_ctx, 5);
			case 4: return Precpred(_ctx, 4);
			case 5: return Precpred(_ctx, 3);
			case 6: return Precpred(_ctx, 2);
			case 7: return Precpred(_ctx, 1);
			case 8: return Precpred(_ctx, 10);
			}
			return true;
		}

		public static readonly string _serializedATN =
			"\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3.\xBD\x4\x2\t\x2"+
			"\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x3\x2\x3\x2\x3\x2\x3\x2\x3"+
			"\x2\x3\x2\x3\x2\a\x2\x14\n\x2\f\x2\xE\x2\x17\v\x2\x5\x2\x19\n\x2\x3\x3"+
			"\x3\x3\x3\x3\x3\x3\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3"+
			"\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4"+
			"\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4;\n\x4\x3\x4\x3"+
			"\x4\x3\x4\x5\x4@\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4G\n\x4\x3\x4"+
			"\x3\x4\x3\x4\x3\x4\x5\x4M\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3"+
			"\x4\x3\x4\x5\x4W\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4"+
			"`\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4g\n\x4\x3\x4\x3\x4\x3\x4\x5"+
			"\x4l\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4r\n\x4\x3\x4\x3\x4\x3\x4\x3\x4"+
			"\x3\x4\x3\x4\x5\x4z\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3"+
			"\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4"+
			"\x3\x4\x3\x4\x3\x4\x5\x4\x92\n\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4"+
			"\a\x4\x9A\n\x4\f\x4\xE\x4\x9D\v\x4\x3\x5\x3\x5\x3\x5\x3\x5\x3\x5\x3\x5"+
			"\x3\x5\a\x5\xA6\n\x5\f\x5\xE\x5\xA9\v\x5\x5\x5\xAB\n\x5\x3\x6\x3\x6\x3"+
			"\x6\x3\x6\x3\x6\x3\x6\x6\x6\xB3\n\x6\r\x6\xE\x6\xB4\x3\x6\x3\x6\x3\x6"+
			"\x3\x6\x5\x6\xBB\n\x6\x3\x6\x2\x2\x3\x6\a\x2\x2\x4\x2\x6\x2\b\x2\n\x2"+
			"\x2\x2\xE0\x2\f\x3\x2\x2\x2\x4\x1A\x3\x2\x2\x2\x6L\x3\x2\x2\x2\b\x9E\x3"+
			"\x2\x2\x2\n\xB2\x3\x2\x2\x2\f\x18\b\x2\x1\x2\r\xE\x5\x6\x4\x2\xE\x15\b"+
			"\x2\x1\x2\xF\x10\a$\x2\x2\x10\x11\x5\x6\x4\x2\x11\x12\b\x2\x1\x2\x12\x14"+
			"\x3\x2\x2\x2\x13\xF\x3\x2\x2\x2\x14\x17\x3\x2\x2\x2\x15\x13\x3\x2\x2\x2"+
			"\x15\x16\x3\x2\x2\x2\x16\x19\x3\x2\x2\x2\x17\x15\x3\x2\x2\x2\x18\r\x3"+
			"\x2\x2\x2\x18\x19\x3\x2\x2\x2\x19\x3\x3\x2\x2\x2\x1A\x1B\x5\x6\x4\x2\x1B"+
			"\x1C\a\x2\x2\x3\x1C\x1D\b\x3\x1\x2\x1D\x5\x3\x2\x2\x2\x1E\x1F\b\x4\x1"+
			"\x2\x1F \a\'\x2\x2 M\b\x4\x1\x2!\"\a&\x2\x2\"M\b\x4\x1\x2#$\a%\x2\x2$"+
			"M\b\x4\x1\x2%&\a\xF\x2\x2&M\b\x4\x1\x2\'(\a\x10\x2\x2(M\b\x4\x1\x2)*\a"+
			"\x3\x2\x2*M\b\x4\x1\x2+,\a\x11\x2\x2,M\b\x4\x1\x2-.\a\x12\x2\x2./\a(\x2"+
			"\x2/M\b\x4\x1\x2\x30\x31\a!\x2\x2\x31\x32\x5\x6\x4\x2\x32\x33\a\"\x2\x2"+
			"\x33\x34\b\x4\x1\x2\x34M\x3\x2\x2\x2\x35:\a(\x2\x2\x36\x37\a!\x2\x2\x37"+
			"\x38\x5\b\x5\x2\x38\x39\a\"\x2\x2\x39;\x3\x2\x2\x2:\x36\x3\x2\x2\x2:;"+
			"\x3\x2\x2\x2;<\x3\x2\x2\x2<M\b\x4\x1\x2=@\a\x14\x2\x2>@\a\x17\x2\x2?="+
			"\x3\x2\x2\x2?>\x3\x2\x2\x2@\x41\x3\x2\x2\x2\x41\x42\x5\x6\x4\r\x42\x43"+
			"\b\x4\x1\x2\x43M\x3\x2\x2\x2\x44\x46\a\r\x2\x2\x45G\x5\x6\x4\x2\x46\x45"+
			"\x3\x2\x2\x2\x46G\x3\x2\x2\x2GH\x3\x2\x2\x2HI\x5\n\x6\x2IJ\a\xE\x2\x2"+
			"JK\b\x4\x1\x2KM\x3\x2\x2\x2L\x1E\x3\x2\x2\x2L!\x3\x2\x2\x2L#\x3\x2\x2"+
			"\x2L%\x3\x2\x2\x2L\'\x3\x2\x2\x2L)\x3\x2\x2\x2L+\x3\x2\x2\x2L-\x3\x2\x2"+
			"\x2L\x30\x3\x2\x2\x2L\x35\x3\x2\x2\x2L?\x3\x2\x2\x2L\x44\x3\x2\x2\x2M"+
			"\x9B\x3\x2\x2\x2NO\f\n\x2\x2OP\a\x1A\x2\x2PQ\x5\x6\x4\vQR\b\x4\x1\x2R"+
			"\x9A\x3\x2\x2\x2SV\f\t\x2\x2TW\a\x18\x2\x2UW\a\x19\x2\x2VT\x3\x2\x2\x2"+
			"VU\x3\x2\x2\x2WX\x3\x2\x2\x2XY\x5\x6\x4\nYZ\b\x4\x1\x2Z\x9A\x3\x2\x2\x2"+
			"[_\f\b\x2\x2\\`\a\x15\x2\x2]`\a\x16\x2\x2^`\a\x14\x2\x2_\\\x3\x2\x2\x2"+
			"_]\x3\x2\x2\x2_^\x3\x2\x2\x2`\x61\x3\x2\x2\x2\x61\x62\x5\x6\x4\t\x62\x63"+
			"\b\x4\x1\x2\x63\x9A\x3\x2\x2\x2\x64q\f\a\x2\x2\x65g\a\a\x2\x2\x66\x65"+
			"\x3\x2\x2\x2\x66g\x3\x2\x2\x2gh\x3\x2\x2\x2hr\a\x4\x2\x2ik\a\x6\x2\x2"+
			"jl\a\a\x2\x2kj\x3\x2\x2\x2kl\x3\x2\x2\x2lr\x3\x2\x2\x2mr\a\x1B\x2\x2n"+
			"r\a\x1C\x2\x2or\a\x1D\x2\x2pr\a\x1E\x2\x2q\x66\x3\x2\x2\x2qi\x3\x2\x2"+
			"\x2qm\x3\x2\x2\x2qn\x3\x2\x2\x2qo\x3\x2\x2\x2qp\x3\x2\x2\x2rs\x3\x2\x2"+
			"\x2st\x5\x6\x4\btu\b\x4\x1\x2u\x9A\x3\x2\x2\x2vy\f\x6\x2\x2wz\a\x1F\x2"+
			"\x2xz\a \x2\x2yw\x3\x2\x2\x2yx\x3\x2\x2\x2z{\x3\x2\x2\x2{|\x5\x6\x4\a"+
			"|}\b\x4\x1\x2}\x9A\x3\x2\x2\x2~\x7F\f\x5\x2\x2\x7F\x80\a\b\x2\x2\x80\x81"+
			"\x5\x6\x4\x6\x81\x82\b\x4\x1\x2\x82\x9A\x3\x2\x2\x2\x83\x84\f\x4\x2\x2"+
			"\x84\x85\a\t\x2\x2\x85\x86\x5\x6\x4\x5\x86\x87\b\x4\x1\x2\x87\x9A\x3\x2"+
			"\x2\x2\x88\x89\f\x3\x2\x2\x89\x8A\a\x11\x2\x2\x8A\x8B\x5\x6\x4\x2\x8B"+
			"\x8C\a\x13\x2\x2\x8C\x8D\x5\x6\x4\x3\x8D\x8E\b\x4\x1\x2\x8E\x9A\x3\x2"+
			"\x2\x2\x8F\x91\f\f\x2\x2\x90\x92\a\a\x2\x2\x91\x90\x3\x2\x2\x2\x91\x92"+
			"\x3\x2\x2\x2\x92\x93\x3\x2\x2\x2\x93\x94\a\x5\x2\x2\x94\x95\a!\x2\x2\x95"+
			"\x96\x5\b\x5\x2\x96\x97\a\"\x2\x2\x97\x98\b\x4\x1\x2\x98\x9A\x3\x2\x2"+
			"\x2\x99N\x3\x2\x2\x2\x99S\x3\x2\x2\x2\x99[\x3\x2\x2\x2\x99\x64\x3\x2\x2"+
			"\x2\x99v\x3\x2\x2\x2\x99~\x3\x2\x2\x2\x99\x83\x3\x2\x2\x2\x99\x88\x3\x2"+
			"\x2\x2\x99\x8F\x3\x2\x2\x2\x9A\x9D\x3\x2\x2\x2\x9B\x99\x3\x2\x2\x2\x9B"+
			"\x9C\x3\x2\x2\x2\x9C\a\x3\x2\x2\x2\x9D\x9B\x3\x2\x2\x2\x9E\xAA\b\x5\x1"+
			"\x2\x9F\xA0\x5\x6\x4\x2\xA0\xA7\b\x5\x1\x2\xA1\xA2\a#\x2\x2\xA2\xA3\x5"+
			"\x6\x4\x2\xA3\xA4\b\x5\x1\x2\xA4\xA6\x3\x2\x2\x2\xA5\xA1\x3\x2\x2\x2\xA6"+
			"\xA9\x3\x2\x2\x2\xA7\xA5\x3\x2\x2\x2\xA7\xA8\x3\x2\x2\x2\xA8\xAB\x3\x2"+
			"\x2\x2\xA9\xA7\x3\x2\x2\x2\xAA\x9F\x3\x2\x2\x2\xAA\xAB\x3\x2\x2\x2\xAB"+
			"\t\x3\x2\x2\x2\xAC\xAD\a\n\x2\x2\xAD\xAE\x5\x6\x4\x2\xAE\xAF\a\v\x2\x2"+
			"\xAF\xB0\x5\x6\x4\x2\xB0\xB1\b\x6\x1\x2\xB1\xB3\x3\x2\x2\x2\xB2\xAC\x3"+
			"\x2\x2\x2\xB3\xB4\x3\x2\x2\x2\xB4\xB2\x3\x2\x2\x2\xB4\xB5\x3\x2\x2\x2"+
			"\xB5\xBA\x3\x2\x2\x2\xB6\xB7\a\f\x2\x2\xB7\xB8\x5\x6\x4\x2\xB8\xB9\b\x6"+
			"\x1\x2\xB9\xBB\x3\x2\x2\x2\xBA\xB6\x3\x2\x2\x2\xBA\xBB\x3\x2\x2\x2\xBB"+
			"\v\x3\x2\x2\x2\x15\x15\x18:?\x46LV_\x66kqy\x91\x99\x9B\xA7\xAA\xB4\xBA";
		public static readonly ATN _ATN =
			new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
	}
} // namespace Vellavia.Expressions.Parser
