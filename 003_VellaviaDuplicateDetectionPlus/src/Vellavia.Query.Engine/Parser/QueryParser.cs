using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;
using Vellavia.Query.Engine.Model;
using Vellavia.Expressions.Model;
using Vellavia.Expressions.Parser;

namespace Vellavia.Query.Engine.Parser
{
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
[System.Runtime.InteropServices.ComVisible(true)]
public class QueryParser : Antlr4.Runtime.Parser {
	public const int
		CREATE=1, TABLE=2, INSERT=3, INTO=4, VALUES=5, SELECT=6, FROM=7, AS=8, 
		INNER=9, OUTER=10, LEFT=11, RIGHT=12, JOIN=13, ON=14, WHERE=15, ORDER=16, 
		BY=17, ASC=18, DESC=19, PRIMARY=20, GROUP=21, KEY=22, UPDATE=23, SET=24, 
		DELETE=25, LIMIT=26, TOP=27, UNION=28, ALL=29, DISTINCT=30, AUTOINCREMENT=31, 
		IDENTITY=32, NOT=33, NULL=34, COMMA=35, EQUAL=36, LPAREN=37, RPAREN=38, 
		TRUE=39, FALSE=40, QUESTION=41, AT=42, SEMICOLON=43, TOKEN_START=44, 
		STRING_START=45, NAME=46, SNAME=47, INT=48, WS=49, EXPR=50;
	public const int
		RULE_delete = 0, RULE_update = 1, RULE_column_values = 2, RULE_column_value = 3, 
		RULE_insert = 4, RULE_create_table = 5, RULE_column_name_list = 6, RULE_column_def_list = 7, 
		RULE_column_def = 8, RULE_select = 9, RULE_data_source = 10, RULE_table = 11, 
		RULE_sort_list_complete = 12, RULE_sort_list = 13, RULE_sort = 14, RULE_expression_list = 15, 
		RULE_expression = 16, RULE_alias_expression_list = 17, RULE_alias_expression = 18;
	public static readonly string[] ruleNames = {
		"delete", "update", "column_values", "column_value", "insert", "create_table", 
		"column_name_list", "column_def_list", "column_def", "select", "data_source", 
		"table", "sort_list_complete", "sort_list", "sort", "expression_list", 
		"expression", "alias_expression_list", "alias_expression"
	};

	private static readonly string[] _LiteralNames = {
		null, "'create'", "'table'", "'insert'", "'into'", "'values'", "'select'", 
		"'from'", "'as'", "'inner'", "'outer'", "'left'", "'right'", "'join'", 
		"'on'", "'where'", "'order'", "'by'", "'asc'", "'desc'", "'primary'", 
		"'group'", "'key'", "'update'", "'set'", "'delete'", "'limit'", "'top'", 
		"'union'", "'all'", "'distinct'", "'auto_increment'", "'identity'", "'not'", 
		"'null'", "','", "'='", "'('", "')'", "'true'", "'false'", "'?'", "'@'", 
		"';'", "'<%'", "'''"
	};
	private static readonly string[] _SymbolicNames = {
		null, "CREATE", "TABLE", "INSERT", "INTO", "VALUES", "SELECT", "FROM", 
		"AS", "INNER", "OUTER", "LEFT", "RIGHT", "JOIN", "ON", "WHERE", "ORDER", 
		"BY", "ASC", "DESC", "PRIMARY", "GROUP", "KEY", "UPDATE", "SET", "DELETE", 
		"LIMIT", "TOP", "UNION", "ALL", "DISTINCT", "AUTOINCREMENT", "IDENTITY", 
		"NOT", "NULL", "COMMA", "EQUAL", "LPAREN", "RPAREN", "TRUE", "FALSE", 
		"QUESTION", "AT", "SEMICOLON", "TOKEN_START", "STRING_START", "NAME", 
		"SNAME", "INT", "WS", "EXPR"
	};
	public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

	[Obsolete("Use Vocabulary instead.")]
	public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

	private static string[] GenerateTokenNames(IVocabulary vocabulary, int length) {
		string[] tokenNames = new string[length];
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
	public override string GrammarFileName { get { return "Query.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	#region Query Functions

	private QueryLexer _oLexer;
	private ICharStream _oCharStream;

	public void SetInput(QueryLexer lexer, ICharStream charStream)
	{
		_oLexer = lexer;
		_oCharStream = charStream;
	}

	/// <summary>
	/// Parse an expression from within the query parser
	/// </summary>
	private IExpression ParseExpression()
	{
		int iLine = _oLexer.Line - 1;
		int iColumn = _oLexer.Column - _oLexer.Text.Length;
		int iStart = _oCharStream.Index - _oLexer.Text.Length;
		string sExpression = _oCharStream.GetText(new Interval(iStart, _oCharStream.Size));

		int iConsumedLength = sExpression.Length;

		// Lex the string
		var oStream = new CaseInsensitiveStringStream(sExpression);
		var oLexer = new ExpressionLexer(oStream);
		var oParser = new ExpressionParser(new LinkedListTokenStream(new LinkedListTokenSource(oLexer)));
		oParser.ErrorHandler = new BailErrorStrategy();
		var oExpression = oParser.expr().e;

		int iFoundLength = oLexer.Text.Length;

		if (oLexer.Token.Type == Lexer.Eof)
		{
			iFoundLength = 0;
		}

		string sRemaining = oStream.GetText(new Interval(oStream.Index - iFoundLength, oStream.Size));

		_oCharStream.Seek(Math.Min(_oCharStream.Size, iStart + iConsumedLength - sRemaining.Length));

		var oSource = (LinkedListTokenSource)((LinkedListTokenStream)this.InputStream).TokenSource;
		// Put back to normal
		((LinkedListTokenStream)this.InputStream).TokenSource = oSource;
		((LinkedListTokenStream)this.InputStream).Scrub(1);
		oSource.Delegate = _oLexer;

		return QueriesParser.Offset(oExpression, iLine, iColumn);
	}
	#endregion
	#region Constructors

	public QueryParser(ITokenStream input) : base(input) {
		Interpreter = new ParserATNSimulator(this, _ATN);
	}
	#endregion

	[RuleVersion(0)]
	public DeleteContext delete() {
		DeleteContext _localctx = new DeleteContext(Context, State);
		EnterRule(_localctx, 0, RULE_delete);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 38;
			Match(DELETE);
			State = 40;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==FROM) {
				{
				State = 39;
				Match(FROM);
				}
			}

			State = 42;
			_localctx.n = Match(SNAME);
			_localctx.d =  new Delete(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null));
			State = 48;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==WHERE) {
				{
				State = 44;
				Match(WHERE);
				State = 45;
				_localctx.w = expression();
				_localctx.d.Filter =  _localctx.w.e;
				}
			}

			State = 51;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==SEMICOLON) {
				{
				State = 50;
				Match(SEMICOLON);
				}
			}

			State = 53;
			Match(Eof);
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

	[RuleVersion(0)]
	public UpdateContext update() {
		UpdateContext _localctx = new UpdateContext(Context, State);
		EnterRule(_localctx, 2, RULE_update);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 55;
			Match(UPDATE);
			State = 56;
			_localctx.n = Match(SNAME);
			State = 57;
			Match(SET);
			State = 58;
			_localctx.v = column_values();

			            _localctx.u = new Update(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null));
			            foreach (IColumnValue val in _localctx.v.vals)
			                _localctx.u.Values.Add(val);
			        
			State = 64;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==WHERE) {
				{
				State = 60;
				Match(WHERE);
				State = 61;
				_localctx.w = expression();
				_localctx.u.Filter =  _localctx.w.e;
				}
			}

			State = 67;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==SEMICOLON) {
				{
				State = 66;
				Match(SEMICOLON);
				}
			}

			State = 69;
			Match(Eof);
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

	[RuleVersion(0)]
	public Column_valuesContext column_values() {
		Column_valuesContext _localctx = new Column_valuesContext(Context, State);
		EnterRule(_localctx, 4, RULE_column_values);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 71;
			_localctx.v1 = column_value();
			_localctx.vals =  new ColumnValues();
			               _localctx.vals.Add(_localctx.v1.value);
			            State = 79;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==COMMA) {
				{
				{
				State = 73;
				Match(COMMA);
				State = 74;
				_localctx.v2 = column_value();
				_localctx.vals.Add(_localctx.v2.value);
				}
				}
				State = 81;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public Column_valueContext column_value() {
		Column_valueContext _localctx = new Column_valueContext(Context, State);
		EnterRule(_localctx, 6, RULE_column_value);
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 82;
			_localctx.n = Match(SNAME);
			State = 83;
			Match(EQUAL);
			State = 84;
			_localctx.e = expression();

			            var col_val = new ColumnValue(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null), _localctx.e.e);
			            _localctx.value = col_val;
			        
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

	[RuleVersion(0)]
	public InsertContext insert() {
		InsertContext _localctx = new InsertContext(Context, State);
		EnterRule(_localctx, 8, RULE_insert);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 87;
			Match(INSERT);
			State = 89;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==INTO) {
				{
				State = 88;
				Match(INTO);
				}
			}

			State = 91;
			_localctx.n = Match(SNAME);

			            _localctx.i = new Insert(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null));
			        
			State = 98;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==LPAREN) {
				{
				State = 93;
				Match(LPAREN);
				State = 94;
				_localctx.cols = column_name_list();
				State = 95;
				Match(RPAREN);
				_localctx.i.Columns =  _localctx.cols.cols.ToArray();
				}
			}

			State = 100;
			Match(VALUES);
			State = 101;
			Match(LPAREN);
			State = 102;
			_localctx.vals = expression_list();
			State = 103;
			Match(RPAREN);

			            foreach (IExpression expr in _localctx.vals.e)
			                _localctx.i.Values.Add(expr);
			        
			State = 106;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==SEMICOLON) {
				{
				State = 105;
				Match(SEMICOLON);
				}
			}

			State = 108;
			Match(Eof);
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

	[RuleVersion(0)]
	public Create_tableContext create_table() {
		Create_tableContext _localctx = new Create_tableContext(Context, State);
		EnterRule(_localctx, 10, RULE_create_table);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 110;
			Match(CREATE);
			State = 111;
			Match(TABLE);
			State = 112;
			_localctx.n = Match(SNAME);
			State = 113;
			Match(LPAREN);
			State = 114;
			_localctx.cols = column_def_list();
			State = 115;
			Match(RPAREN);

			            _localctx.c = new CreateTable(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null));
			            foreach (IColumnDefinition col in _localctx.cols.cols)
			            {
			                col.CreateTable = _localctx.c;
			                _localctx.c.Columns.Add(col);
			            }
			        
			State = 118;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==SEMICOLON) {
				{
				State = 117;
				Match(SEMICOLON);
				}
			}

			State = 120;
			Match(Eof);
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

	[RuleVersion(0)]
	public Column_name_listContext column_name_list() {
		Column_name_listContext _localctx = new Column_name_listContext(Context, State);
		EnterRule(_localctx, 12, RULE_column_name_list);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{

			        _localctx.cols = new List<string>();
			        
			State = 123;
			_localctx.col1 = Match(SNAME);

			            _localctx.cols.Add(QueriesParser.Unescape(_localctx.col1 != null ? _localctx.col1.Text : null));
			        
			State = 130;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==COMMA) {
				{
				{
				State = 125;
				Match(COMMA);
				State = 126;
				_localctx.col2 = Match(SNAME);

				            _localctx.cols.Add(QueriesParser.Unescape(_localctx.col2 != null ? _localctx.col2.Text : null));
				        
				}
				}
				State = 132;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public Column_def_listContext column_def_list() {
		Column_def_listContext _localctx = new Column_def_listContext(Context, State);
		EnterRule(_localctx, 14, RULE_column_def_list);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 133;
			_localctx.col1 = column_def();
			_localctx.cols =  new ColumnDefinitions();
			               _localctx.cols.Add(_localctx.col1.col);
			            State = 141;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==COMMA) {
				{
				{
				State = 135;
				Match(COMMA);
				State = 136;
				_localctx.col2 = column_def();
				_localctx.cols.Add(_localctx.col2.col);
				}
				}
				State = 143;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public Column_defContext column_def() {
		Column_defContext _localctx = new Column_defContext(Context, State);
		EnterRule(_localctx, 16, RULE_column_def);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 144;
			_localctx.n = Match(SNAME);

			            string type = "";
			        
			State = 169;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==SNAME) {
				{
				State = 146;
				_localctx.t = Match(SNAME);

				            type = _localctx.t != null ? _localctx.t.Text : null;
				        
				State = 167;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if (_la==LPAREN) {
					{
					State = 148;
					Match(LPAREN);
					State = 153;
					ErrorHandler.Sync(this);
					switch (_input.La(1)) {
					case INT:
						{
						State = 149;
						_localctx.l = Match(INT);

						                type += "(" + (_localctx.l != null ? _localctx.l.Text : null);
						            
						}
						break;
					case SNAME:
						{
						State = 151;
						_localctx.id = Match(SNAME);

						                type += "(" + (_localctx.id != null ? _localctx.id.Text : null);
						            
						}
						break;
					default:
						throw new NoViableAltException(this);
					}
					State = 162;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					while (_la==COMMA || _la==SNAME) {
						{
						State = 160;
						ErrorHandler.Sync(this);
						switch (_input.La(1)) {
						case COMMA:
							{
							State = 155;
							Match(COMMA);
							State = 156;
							_localctx.l2 = Match(INT);

							                type += ", " + (_localctx.l2 != null ? _localctx.l2.Text : null);
							            
							}
							break;
						case SNAME:
							{
							State = 158;
							_localctx.id2 = Match(SNAME);

							                type += ", " + (_localctx.id2 != null ? _localctx.id2.Text : null);
							            
							}
							break;
						default:
							throw new NoViableAltException(this);
						}
						}
						State = 164;
						ErrorHandler.Sync(this);
						_la = _input.La(1);
					}
					State = 165;
					Match(RPAREN);
					type += ")";
					}
				}

				}
			}


			            _localctx.col =  new ColumnDefinition(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null), QueriesParser.Unescape(type));
			        
			State = 192;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << PRIMARY) | (1L << AUTOINCREMENT) | (1L << IDENTITY) | (1L << NOT) | (1L << NULL))) != 0)) {
				{
				State = 190;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case PRIMARY:
					{
					{
					State = 172;
					_localctx.pri = Match(PRIMARY);
					State = 173;
					Match(KEY);
					}

					                _localctx.col.PrimaryKey = true;
					            
					}
					break;
				case AUTOINCREMENT:
				case IDENTITY:
					{
					{
					State = 182;
					ErrorHandler.Sync(this);
					switch (_input.La(1)) {
					case AUTOINCREMENT:
						{
						State = 175;
						Match(AUTOINCREMENT);
						}
						break;
					case IDENTITY:
						{
						State = 176;
						Match(IDENTITY);
						State = 177;
						Match(LPAREN);
						State = 178;
						Match(INT);
						State = 179;
						Match(COMMA);
						State = 180;
						Match(INT);
						State = 181;
						Match(RPAREN);
						}
						break;
					default:
						throw new NoViableAltException(this);
					}
					}

					            _localctx.col.Identity = true;
					            
					}
					break;
				case NOT:
				case NULL:
					{
					{
					State = 186;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					if (_la==NOT) {
						{
						State = 185;
						_localctx.not = Match(NOT);
						}
					}

					State = 188;
					Match(NULL);
					}

					            _localctx.col.Nullable = (_localctx.not == null);
					            
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
				}
				State = 194;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public SelectContext select() {
		SelectContext _localctx = new SelectContext(Context, State);
		EnterRule(_localctx, 18, RULE_select);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 195;
			Match(SELECT);
			State = 197;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==DISTINCT) {
				{
				State = 196;
				_localctx.distinct = Match(DISTINCT);
				}
			}

			State = 201;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==TOP) {
				{
				State = 199;
				Match(TOP);
				State = 200;
				_localctx.top = Match(INT);
				}
			}

			State = 203;
			_localctx.fields = alias_expression_list();
			State = 206;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==FROM) {
				{
				State = 204;
				Match(FROM);
				State = 205;
				_localctx.from = data_source();
				}
			}

			State = 210;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==WHERE) {
				{
				State = 208;
				Match(WHERE);
				State = 209;
				_localctx.where = expression();
				}
			}

			State = 215;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==GROUP) {
				{
				State = 212;
				Match(GROUP);
				State = 213;
				Match(BY);
				State = 214;
				_localctx.groups = expression_list();
				}
			}

			State = 220;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==ORDER) {
				{
				State = 217;
				Match(ORDER);
				State = 218;
				Match(BY);
				State = 219;
				_localctx.sorts = sort_list();
				}
			}

			State = 224;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==LIMIT) {
				{
				State = 222;
				Match(LIMIT);
				State = 223;
				_localctx.limit = Match(INT);
				}
			}

			State = 231;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==UNION) {
				{
				State = 226;
				Match(UNION);
				State = 228;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if (_la==ALL) {
					{
					State = 227;
					_localctx.all = Match(ALL);
					}
				}

				State = 230;
				_localctx.union = select();
				}
			}


			        _localctx.s =  new SelectQuery();
			        if (_localctx.distinct != null) _localctx.s.Distinct = true;
			        foreach (IExpression exp in _localctx.fields.e) {
			            _localctx.s.Fields.Add(exp);
			        }
			        if (_localctx.from != null) {
			            _localctx.s.DataSource = _localctx.from.join;
			        }
			        if (_localctx.where != null) {
			            _localctx.s.Filter = _localctx.where.e;
			        }
			        if (_localctx.groups != null){
			            foreach (IExpression g in _localctx.groups.e){
			                _localctx.s.Groups.Add(g);
			            }
			        }
			        if (_localctx.sorts != null){
			            foreach (ISort sort in _localctx.sorts.sorts){
			                _localctx.s.Sorts.Add(sort);
			            }
			        }
			        if (_localctx.limit?.Text != null && _localctx.top?.Text != null)
			        {
			            throw new FormatException("Cannot specify both TOP and LIMIT");
			        }
			        if (_localctx.limit?.Text != null) _localctx.s.Limit = int.Parse(_localctx.limit?.Text);
			        if (_localctx.top?.Text != null) _localctx.s.Limit = int.Parse(_localctx.top?.Text);
			        if (_localctx.union != null){
			            _localctx.s.Union = _localctx.union.s;
			            if (_localctx.all?.Text != null) _localctx.s.UnionMethod = UnionMethod.All;
			        }
			    
			State = 235;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==SEMICOLON) {
				{
				State = 234;
				Match(SEMICOLON);
				}
			}

			State = 237;
			Match(Eof);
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

	[RuleVersion(0)]
	public Data_sourceContext data_source() {
		Data_sourceContext _localctx = new Data_sourceContext(Context, State);
		EnterRule(_localctx, 20, RULE_data_source);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 239;
			_localctx.t1 = table();
			_localctx.join =  _localctx.t1.tbl;
			State = 260;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << INNER) | (1L << LEFT) | (1L << RIGHT))) != 0)) {
				{
				IJoin newJoin = null;
				State = 250;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case INNER:
					{
					State = 242;
					Match(INNER);

					                newJoin = new Join();
					                newJoin.JoinMethod = JoinMethod.Inner;
					            
					}
					break;
				case LEFT:
					{
					State = 244;
					Match(LEFT);
					State = 245;
					Match(OUTER);

					                newJoin = new Join();
					                newJoin.JoinMethod = JoinMethod.LeftOuter;
					            
					}
					break;
				case RIGHT:
					{
					State = 247;
					Match(RIGHT);
					State = 248;
					Match(OUTER);

					                newJoin = new Join();
					                newJoin.JoinMethod = JoinMethod.RightOuter;
					            
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
				State = 252;
				Match(JOIN);
				State = 253;
				_localctx.t2 = table();
				State = 254;
				Match(ON);
				State = 255;
				_localctx.key = expression();

				            newJoin.Left = _localctx.join;
				            newJoin.Right = _localctx.t2.tbl;
				            newJoin.JoinKey = _localctx.key.e;
				            _localctx.join = newJoin;
				        
				}
				State = 262;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public TableContext table() {
		TableContext _localctx = new TableContext(Context, State);
		EnterRule(_localctx, 22, RULE_table);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 263;
			_localctx.n = Match(SNAME);

			            _localctx.tbl =  new Table(QueriesParser.Unescape(_localctx.n != null ? _localctx.n.Text : null));
			        
			State = 270;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==AS || _la==SNAME) {
				{
				State = 266;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if (_la==AS) {
					{
					State = 265;
					Match(AS);
					}
				}

				State = 268;
				_localctx.@as = Match(SNAME);
				_localctx.tbl.Alias =  QueriesParser.Unescape(_localctx.@as != null ? _localctx.@as.Text : null);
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

	[RuleVersion(0)]
	public Sort_list_completeContext sort_list_complete() {
		Sort_list_completeContext _localctx = new Sort_list_completeContext(Context, State);
		EnterRule(_localctx, 24, RULE_sort_list_complete);
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 272;
			_localctx.sl = sort_list();
			_localctx.sorts =  _localctx.sl.sorts;
			State = 274;
			Match(Eof);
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

	[RuleVersion(0)]
	public Sort_listContext sort_list() {
		Sort_listContext _localctx = new Sort_listContext(Context, State);
		EnterRule(_localctx, 26, RULE_sort_list);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 276;
			_localctx.s1 = sort();
			_localctx.sorts =  new Sorts();
			               _localctx.sorts.Add(_localctx.s1.srt);
			            State = 284;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==COMMA) {
				{
				{
				State = 278;
				Match(COMMA);
				State = 279;
				_localctx.s2 = sort();
				_localctx.sorts.Add(_localctx.s2.srt);
				}
				}
				State = 286;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public SortContext sort() {
		SortContext _localctx = new SortContext(Context, State);
		EnterRule(_localctx, 28, RULE_sort);
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 287;
			_localctx.e = expression();
			_localctx.srt =  new Sort(_localctx.e.e, ListSortDirection.Ascending);
			State = 292;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case ASC:
				{
				State = 289;
				Match(ASC);
				}
				break;
			case DESC:
				{
				State = 290;
				Match(DESC);
				_localctx.srt.Direction = ListSortDirection.Descending;
				}
				break;
			default:
				break;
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

	[RuleVersion(0)]
	public Expression_listContext expression_list() {
		Expression_listContext _localctx = new Expression_listContext(Context, State);
		EnterRule(_localctx, 30, RULE_expression_list);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 294;
			_localctx.e1 = expression();
			_localctx.e =  new List<IExpression>();
			               _localctx.e.Add(_localctx.e1.e);
			            State = 302;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==COMMA) {
				{
				{
				State = 296;
				Match(COMMA);
				State = 297;
				_localctx.e2 = expression();
				_localctx.e.Add(_localctx.e2.e);
				}
				}
				State = 304;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public ExpressionContext expression() {
		ExpressionContext _localctx = new ExpressionContext(Context, State);
		EnterRule(_localctx, 32, RULE_expression);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 305;
			_la = _input.La(1);
			if ( !((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << NULL) | (1L << LPAREN) | (1L << TRUE) | (1L << FALSE) | (1L << QUESTION) | (1L << AT) | (1L << TOKEN_START) | (1L << STRING_START) | (1L << NAME) | (1L << SNAME) | (1L << LEFT) | (1L << RIGHT) | (1L << INT))) != 0)) ) {
			ErrorHandler.RecoverInline(this);
			}
			else {
				if ( _input.La(1)==Eof ) matchedEOF = true;
				ErrorHandler.ReportMatch(this);
				Consume();
			}

			        _localctx.e = ParseExpression();
			    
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

	[RuleVersion(0)]
	public Alias_expression_listContext alias_expression_list() {
		Alias_expression_listContext _localctx = new Alias_expression_listContext(Context, State);
		EnterRule(_localctx, 34, RULE_alias_expression_list);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 308;
			_localctx.e1 = alias_expression();
			_localctx.e =  new List<IExpression>();
			               _localctx.e.Add(_localctx.e1.e);
			            State = 316;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==COMMA) {
				{
				{
				State = 310;
				Match(COMMA);
				State = 311;
				_localctx.e2 = alias_expression();
				_localctx.e.Add(_localctx.e2.e);
				}
				}
				State = 318;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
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

	[RuleVersion(0)]
	public Alias_expressionContext alias_expression() {
		Alias_expressionContext _localctx = new Alias_expressionContext(Context, State);
		EnterRule(_localctx, 36, RULE_alias_expression);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 319;
			_localctx.e1 = expression();
			_localctx.e =  _localctx.e1.e;
			State = 326;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			if (_la==AS || _la==SNAME) {
				{
				State = 322;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				if (_la==AS) {
					{
					State = 321;
					Match(AS);
					}
				}

				State = 324;
				_localctx.@alias = Match(SNAME);

				                _localctx.e = new Vellavia.Expressions.AliasExpression(_localctx.e1.e, QueriesParser.Unescape(_localctx.alias != null ? _localctx.alias.Text : null));
				            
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

	public static readonly string _serializedATN =
		"\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\x34\x14B\x4\x2"+
		"\t\x2\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x4\a\t\a\x4\b\t\b\x4"+
		"\t\t\t\x4\n\t\n\x4\v\t\v\x4\f\t\f\x4\r\t\r\x4\xE\t\xE\x4\xF\t\xF\x4\x10"+
		"\t\x10\x4\x11\t\x11\x4\x12\t\x12\x4\x13\t\x13\x4\x14\t\x14\x3\x2\x3\x2"+
		"\x5\x2+\n\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x5\x2\x33\n\x2\x3\x2"+
		"\x5\x2\x36\n\x2\x3\x2\x3\x2\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x5\x3\x43\n\x3\x3\x3\x5\x3\x46\n\x3\x3\x3\x3\x3\x3\x4\x3"+
		"\x4\x3\x4\x3\x4\x3\x4\x3\x4\a\x4P\n\x4\f\x4\xE\x4S\v\x4\x3\x5\x3\x5\x3"+
		"\x5\x3\x5\x3\x5\x3\x6\x3\x6\x5\x6\\\n\x6\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6"+
		"\x3\x6\x3\x6\x5\x6\x65\n\x6\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6\x5\x6"+
		"m\n\x6\x3\x6\x3\x6\x3\a\x3\a\x3\a\x3\a\x3\a\x3\a\x3\a\x3\a\x5\ay\n\a\x3"+
		"\a\x3\a\x3\b\x3\b\x3\b\x3\b\x3\b\x3\b\a\b\x83\n\b\f\b\xE\b\x86\v\b\x3"+
		"\t\x3\t\x3\t\x3\t\x3\t\x3\t\a\t\x8E\n\t\f\t\xE\t\x91\v\t\x3\n\x3\n\x3"+
		"\n\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\x5\n\x9C\n\n\x3\n\x3\n\x3\n\x3\n\x3\n"+
		"\a\n\xA3\n\n\f\n\xE\n\xA6\v\n\x3\n\x3\n\x5\n\xAA\n\n\x5\n\xAC\n\n\x3\n"+
		"\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\x5\n\xB9\n\n\x3\n\x3"+
		"\n\x5\n\xBD\n\n\x3\n\x3\n\a\n\xC1\n\n\f\n\xE\n\xC4\v\n\x3\v\x3\v\x5\v"+
		"\xC8\n\v\x3\v\x3\v\x5\v\xCC\n\v\x3\v\x3\v\x3\v\x5\v\xD1\n\v\x3\v\x3\v"+
		"\x5\v\xD5\n\v\x3\v\x3\v\x3\v\x5\v\xDA\n\v\x3\v\x3\v\x3\v\x5\v\xDF\n\v"+
		"\x3\v\x3\v\x5\v\xE3\n\v\x3\v\x3\v\x5\v\xE7\n\v\x3\v\x5\v\xEA\n\v\x3\v"+
		"\x3\v\x5\v\xEE\n\v\x3\v\x3\v\x3\f\x3\f\x3\f\x3\f\x3\f\x3\f\x3\f\x3\f\x3"+
		"\f\x3\f\x3\f\x5\f\xFD\n\f\x3\f\x3\f\x3\f\x3\f\x3\f\x3\f\a\f\x105\n\f\f"+
		"\f\xE\f\x108\v\f\x3\r\x3\r\x3\r\x5\r\x10D\n\r\x3\r\x3\r\x5\r\x111\n\r"+
		"\x3\xE\x3\xE\x3\xE\x3\xE\x3\xF\x3\xF\x3\xF\x3\xF\x3\xF\x3\xF\a\xF\x11D"+
		"\n\xF\f\xF\xE\xF\x120\v\xF\x3\x10\x3\x10\x3\x10\x3\x10\x3\x10\x5\x10\x127"+
		"\n\x10\x3\x11\x3\x11\x3\x11\x3\x11\x3\x11\x3\x11\a\x11\x12F\n\x11\f\x11"+
		"\xE\x11\x132\v\x11\x3\x12\x3\x12\x3\x12\x3\x13\x3\x13\x3\x13\x3\x13\x3"+
		"\x13\x3\x13\a\x13\x13D\n\x13\f\x13\xE\x13\x140\v\x13\x3\x14\x3\x14\x3"+
		"\x14\x5\x14\x145\n\x14\x3\x14\x3\x14\x5\x14\x149\n\x14\x3\x14\x2\x2\x2"+
		"\x15\x2\x2\x4\x2\x6\x2\b\x2\n\x2\f\x2\xE\x2\x10\x2\x12\x2\x14\x2\x16\x2"+
		"\x18\x2\x1A\x2\x1C\x2\x1E\x2 \x2\"\x2$\x2&\x2\x2\x3\a\x2\r\xE$$\'\'),"+
		".\x32\x163\x2(\x3\x2\x2\x2\x4\x39\x3\x2\x2\x2\x6I\x3\x2\x2\x2\bT\x3\x2"+
		"\x2\x2\nY\x3\x2\x2\x2\fp\x3\x2\x2\x2\xE|\x3\x2\x2\x2\x10\x87\x3\x2\x2"+
		"\x2\x12\x92\x3\x2\x2\x2\x14\xC5\x3\x2\x2\x2\x16\xF1\x3\x2\x2\x2\x18\x109"+
		"\x3\x2\x2\x2\x1A\x112\x3\x2\x2\x2\x1C\x116\x3\x2\x2\x2\x1E\x121\x3\x2"+
		"\x2\x2 \x128\x3\x2\x2\x2\"\x133\x3\x2\x2\x2$\x136\x3\x2\x2\x2&\x141\x3"+
		"\x2\x2\x2(*\a\x1B\x2\x2)+\a\t\x2\x2*)\x3\x2\x2\x2*+\x3\x2\x2\x2+,\x3\x2"+
		"\x2\x2,-\a\x31\x2\x2-\x32\b\x2\x1\x2./\a\x11\x2\x2/\x30\x5\"\x12\x2\x30"+
		"\x31\b\x2\x1\x2\x31\x33\x3\x2\x2\x2\x32.\x3\x2\x2\x2\x32\x33\x3\x2\x2"+
		"\x2\x33\x35\x3\x2\x2\x2\x34\x36\a-\x2\x2\x35\x34\x3\x2\x2\x2\x35\x36\x3"+
		"\x2\x2\x2\x36\x37\x3\x2\x2\x2\x37\x38\a\x2\x2\x3\x38\x3\x3\x2\x2\x2\x39"+
		":\a\x19\x2\x2:;\a\x31\x2\x2;<\a\x1A\x2\x2<=\x5\x6\x4\x2=\x42\b\x3\x1\x2"+
		">?\a\x11\x2\x2?@\x5\"\x12\x2@\x41\b\x3\x1\x2\x41\x43\x3\x2\x2\x2\x42>"+
		"\x3\x2\x2\x2\x42\x43\x3\x2\x2\x2\x43\x45\x3\x2\x2\x2\x44\x46\a-\x2\x2"+
		"\x45\x44\x3\x2\x2\x2\x45\x46\x3\x2\x2\x2\x46G\x3\x2\x2\x2GH\a\x2\x2\x3"+
		"H\x5\x3\x2\x2\x2IJ\x5\b\x5\x2JQ\b\x4\x1\x2KL\a%\x2\x2LM\x5\b\x5\x2MN\b"+
		"\x4\x1\x2NP\x3\x2\x2\x2OK\x3\x2\x2\x2PS\x3\x2\x2\x2QO\x3\x2\x2\x2QR\x3"+
		"\x2\x2\x2R\a\x3\x2\x2\x2SQ\x3\x2\x2\x2TU\a\x31\x2\x2UV\a&\x2\x2VW\x5\""+
		"\x12\x2WX\b\x5\x1\x2X\t\x3\x2\x2\x2Y[\a\x5\x2\x2Z\\\a\x6\x2\x2[Z\x3\x2"+
		"\x2\x2[\\\x3\x2\x2\x2\\]\x3\x2\x2\x2]^\a\x31\x2\x2^\x64\b\x6\x1\x2_`\a"+
		"\'\x2\x2`\x61\x5\xE\b\x2\x61\x62\a(\x2\x2\x62\x63\b\x6\x1\x2\x63\x65\x3"+
		"\x2\x2\x2\x64_\x3\x2\x2\x2\x64\x65\x3\x2\x2\x2\x65\x66\x3\x2\x2\x2\x66"+
		"g\a\a\x2\x2gh\a\'\x2\x2hi\x5 \x11\x2ij\a(\x2\x2jl\b\x6\x1\x2km\a-\x2\x2"+
		"lk\x3\x2\x2\x2lm\x3\x2\x2\x2mn\x3\x2\x2\x2no\a\x2\x2\x3o\v\x3\x2\x2\x2"+
		"pq\a\x3\x2\x2qr\a\x4\x2\x2rs\a\x31\x2\x2st\a\'\x2\x2tu\x5\x10\t\x2uv\a"+
		"(\x2\x2vx\b\a\x1\x2wy\a-\x2\x2xw\x3\x2\x2\x2xy\x3\x2\x2\x2yz\x3\x2\x2"+
		"\x2z{\a\x2\x2\x3{\r\x3\x2\x2\x2|}\b\b\x1\x2}~\a\x31\x2\x2~\x84\b\b\x1"+
		"\x2\x7F\x80\a%\x2\x2\x80\x81\a\x31\x2\x2\x81\x83\b\b\x1\x2\x82\x7F\x3"+
		"\x2\x2\x2\x83\x86\x3\x2\x2\x2\x84\x82\x3\x2\x2\x2\x84\x85\x3\x2\x2\x2"+
		"\x85\xF\x3\x2\x2\x2\x86\x84\x3\x2\x2\x2\x87\x88\x5\x12\n\x2\x88\x8F\b"+
		"\t\x1\x2\x89\x8A\a%\x2\x2\x8A\x8B\x5\x12\n\x2\x8B\x8C\b\t\x1\x2\x8C\x8E"+
		"\x3\x2\x2\x2\x8D\x89\x3\x2\x2\x2\x8E\x91\x3\x2\x2\x2\x8F\x8D\x3\x2\x2"+
		"\x2\x8F\x90\x3\x2\x2\x2\x90\x11\x3\x2\x2\x2\x91\x8F\x3\x2\x2\x2\x92\x93"+
		"\a\x31\x2\x2\x93\xAB\b\n\x1\x2\x94\x95\a\x31\x2\x2\x95\xA9\b\n\x1\x2\x96"+
		"\x9B\a\'\x2\x2\x97\x98\a\x32\x2\x2\x98\x9C\b\n\x1\x2\x99\x9A\a\x31\x2"+
		"\x2\x9A\x9C\b\n\x1\x2\x9B\x97\x3\x2\x2\x2\x9B\x99\x3\x2\x2\x2\x9C\xA4"+
		"\x3\x2\x2\x2\x9D\x9E\a%\x2\x2\x9E\x9F\a\x32\x2\x2\x9F\xA3\b\n\x1\x2\xA0"+
		"\xA1\a\x31\x2\x2\xA1\xA3\b\n\x1\x2\xA2\x9D\x3\x2\x2\x2\xA2\xA0\x3\x2\x2"+
		"\x2\xA3\xA6\x3\x2\x2\x2\xA4\xA2\x3\x2\x2\x2\xA4\xA5\x3\x2\x2\x2\xA5\xA7"+
		"\x3\x2\x2\x2\xA6\xA4\x3\x2\x2\x2\xA7\xA8\a(\x2\x2\xA8\xAA\b\n\x1\x2\xA9"+
		"\x96\x3\x2\x2\x2\xA9\xAA\x3\x2\x2\x2\xAA\xAC\x3\x2\x2\x2\xAB\x94\x3\x2"+
		"\x2\x2\xAB\xAC\x3\x2\x2\x2\xAC\xAD\x3\x2\x2\x2\xAD\xC2\b\n\x1\x2\xAE\xAF"+
		"\a\x16\x2\x2\xAF\xB0\a\x18\x2\x2\xB0\xC1\b\n\x1\x2\xB1\xB9\a!\x2\x2\xB2"+
		"\xB3\a\"\x2\x2\xB3\xB4\a\'\x2\x2\xB4\xB5\a\x32\x2\x2\xB5\xB6\a%\x2\x2"+
		"\xB6\xB7\a\x32\x2\x2\xB7\xB9\a(\x2\x2\xB8\xB1\x3\x2\x2\x2\xB8\xB2\x3\x2"+
		"\x2\x2\xB9\xBA\x3\x2\x2\x2\xBA\xC1\b\n\x1\x2\xBB\xBD\a#\x2\x2\xBC\xBB"+
		"\x3\x2\x2\x2\xBC\xBD\x3\x2\x2\x2\xBD\xBE\x3\x2\x2\x2\xBE\xBF\a$\x2\x2"+
		"\xBF\xC1\b\n\x1\x2\xC0\xAE\x3\x2\x2\x2\xC0\xB8\x3\x2\x2\x2\xC0\xBC\x3"+
		"\x2\x2\x2\xC1\xC4\x3\x2\x2\x2\xC2\xC0\x3\x2\x2\x2\xC2\xC3\x3\x2\x2\x2"+
		"\xC3\x13\x3\x2\x2\x2\xC4\xC2\x3\x2\x2\x2\xC5\xC7\a\b\x2\x2\xC6\xC8\a "+
		"\x2\x2\xC7\xC6\x3\x2\x2\x2\xC7\xC8\x3\x2\x2\x2\xC8\xCB\x3\x2\x2\x2\xC9"+
		"\xCA\a\x1D\x2\x2\xCA\xCC\a\x32\x2\x2\xCB\xC9\x3\x2\x2\x2\xCB\xCC\x3\x2"+
		"\x2\x2\xCC\xCD\x3\x2\x2\x2\xCD\xD0\x5$\x13\x2\xCE\xCF\a\t\x2\x2\xCF\xD1"+
		"\x5\x16\f\x2\xD0\xCE\x3\x2\x2\x2\xD0\xD1\x3\x2\x2\x2\xD1\xD4\x3\x2\x2"+
		"\x2\xD2\xD3\a\x11\x2\x2\xD3\xD5\x5\"\x12\x2\xD4\xD2\x3\x2\x2\x2\xD4\xD5"+
		"\x3\x2\x2\x2\xD5\xD9\x3\x2\x2\x2\xD6\xD7\a\x17\x2\x2\xD7\xD8\a\x13\x2"+
		"\x2\xD8\xDA\x5 \x11\x2\xD9\xD6\x3\x2\x2\x2\xD9\xDA\x3\x2\x2\x2\xDA\xDE"+
		"\x3\x2\x2\x2\xDB\xDC\a\x12\x2\x2\xDC\xDD\a\x13\x2\x2\xDD\xDF\x5\x1C\xF"+
		"\x2\xDE\xDB\x3\x2\x2\x2\xDE\xDF\x3\x2\x2\x2\xDF\xE2\x3\x2\x2\x2\xE0\xE1"+
		"\a\x1C\x2\x2\xE1\xE3\a\x32\x2\x2\xE2\xE0\x3\x2\x2\x2\xE2\xE3\x3\x2\x2"+
		"\x2\xE3\xE9\x3\x2\x2\x2\xE4\xE6\a\x1E\x2\x2\xE5\xE7\a\x1F\x2\x2\xE6\xE5"+
		"\x3\x2\x2\x2\xE6\xE7\x3\x2\x2\x2\xE7\xE8\x3\x2\x2\x2\xE8\xEA\x5\x14\v"+
		"\x2\xE9\xE4\x3\x2\x2\x2\xE9\xEA\x3\x2\x2\x2\xEA\xEB\x3\x2\x2\x2\xEB\xED"+
		"\b\v\x1\x2\xEC\xEE\a-\x2\x2\xED\xEC\x3\x2\x2\x2\xED\xEE\x3\x2\x2\x2\xEE"+
		"\xEF\x3\x2\x2\x2\xEF\xF0\a\x2\x2\x3\xF0\x15\x3\x2\x2\x2\xF1\xF2\x5\x18"+
		"\r\x2\xF2\x106\b\f\x1\x2\xF3\xFC\b\f\x1\x2\xF4\xF5\a\v\x2\x2\xF5\xFD\b"+
		"\f\x1\x2\xF6\xF7\a\r\x2\x2\xF7\xF8\a\f\x2\x2\xF8\xFD\b\f\x1\x2\xF9\xFA"+
		"\a\xE\x2\x2\xFA\xFB\a\f\x2\x2\xFB\xFD\b\f\x1\x2\xFC\xF4\x3\x2\x2\x2\xFC"+
		"\xF6\x3\x2\x2\x2\xFC\xF9\x3\x2\x2\x2\xFD\xFE\x3\x2\x2\x2\xFE\xFF\a\xF"+
		"\x2\x2\xFF\x100\x5\x18\r\x2\x100\x101\a\x10\x2\x2\x101\x102\x5\"\x12\x2"+
		"\x102\x103\b\f\x1\x2\x103\x105\x3\x2\x2\x2\x104\xF3\x3\x2\x2\x2\x105\x108"+
		"\x3\x2\x2\x2\x106\x104\x3\x2\x2\x2\x106\x107\x3\x2\x2\x2\x107\x17\x3\x2"+
		"\x2\x2\x108\x106\x3\x2\x2\x2\x109\x10A\a\x31\x2\x2\x10A\x110\b\r\x1\x2"+
		"\x10B\x10D\a\n\x2\x2\x10C\x10B\x3\x2\x2\x2\x10C\x10D\x3\x2\x2\x2\x10D"+
		"\x10E\x3\x2\x2\x2\x10E\x10F\a\x31\x2\x2\x10F\x111\b\r\x1\x2\x110\x10C"+
		"\x3\x2\x2\x2\x110\x111\x3\x2\x2\x2\x111\x19\x3\x2\x2\x2\x112\x113\x5\x1C"+
		"\xF\x2\x113\x114\b\xE\x1\x2\x114\x115\a\x2\x2\x3\x115\x1B\x3\x2\x2\x2"+
		"\x116\x117\x5\x1E\x10\x2\x117\x11E\b\xF\x1\x2\x118\x119\a%\x2\x2\x119"+
		"\x11A\x5\x1E\x10\x2\x11A\x11B\b\xF\x1\x2\x11B\x11D\x3\x2\x2\x2\x11C\x118"+
		"\x3\x2\x2\x2\x11D\x120\x3\x2\x2\x2\x11E\x11C\x3\x2\x2\x2\x11E\x11F\x3"+
		"\x2\x2\x2\x11F\x1D\x3\x2\x2\x2\x120\x11E\x3\x2\x2\x2\x121\x122\x5\"\x12"+
		"\x2\x122\x126\b\x10\x1\x2\x123\x127\a\x14\x2\x2\x124\x125\a\x15\x2\x2"+
		"\x125\x127\b\x10\x1\x2\x126\x123\x3\x2\x2\x2\x126\x124\x3\x2\x2\x2\x126"+
		"\x127\x3\x2\x2\x2\x127\x1F\x3\x2\x2\x2\x128\x129\x5\"\x12\x2\x129\x130"+
		"\b\x11\x1\x2\x12A\x12B\a%\x2\x2\x12B\x12C\x5\"\x12\x2\x12C\x12D\b\x11"+
		"\x1\x2\x12D\x12F\x3\x2\x2\x2\x12E\x12A\x3\x2\x2\x2\x12F\x132\x3\x2\x2"+
		"\x2\x130\x12E\x3\x2\x2\x2\x130\x131\x3\x2\x2\x2\x131!\x3\x2\x2\x2\x132"+
		"\x130\x3\x2\x2\x2\x133\x134\t\x2\x2\x2\x134\x135\b\x12\x1\x2\x135#\x3"+
		"\x2\x2\x2\x136\x137\x5&\x14\x2\x137\x13E\b\x13\x1\x2\x138\x139\a%\x2\x2"+
		"\x139\x13A\x5&\x14\x2\x13A\x13B\b\x13\x1\x2\x13B\x13D\x3\x2\x2\x2\x13C"+
		"\x138\x3\x2\x2\x2\x13D\x140\x3\x2\x2\x2\x13E\x13C\x3\x2\x2\x2\x13E\x13F"+
		"\x3\x2\x2\x2\x13F%\x3\x2\x2\x2\x140\x13E\x3\x2\x2\x2\x141\x142\x5\"\x12"+
		"\x2\x142\x148\b\x14\x1\x2\x143\x145\a\n\x2\x2\x144\x143\x3\x2\x2\x2\x144"+
		"\x145\x3\x2\x2\x2\x145\x146\x3\x2\x2\x2\x146\x147\a\x31\x2\x2\x147\x149"+
		"\b\x14\x1\x2\x148\x144\x3\x2\x2\x2\x148\x149\x3\x2\x2\x2\x149\'\x3\x2"+
		"\x2\x2+*\x32\x35\x42\x45Q[\x64lx\x84\x8F\x9B\xA2\xA4\xA9\xAB\xB8\xBC\xC0"+
		"\xC2\xC7\xCB\xD0\xD4\xD9\xDE\xE2\xE6\xE9\xED\xFC\x106\x10C\x110\x11E\x126"+
		"\x130\x13E\x144\x148";
	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
	public class DeleteContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IDelete d;
		public IToken n;
		public QueryParser.ExpressionContext w;
		public ITerminalNode DELETE() { return GetToken(QueryParser.DELETE, 0); }
		public ITerminalNode Eof() { return GetToken(QueryParser.Eof, 0); }
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public ITerminalNode FROM() { return GetToken(QueryParser.FROM, 0); }
		public ITerminalNode WHERE() { return GetToken(QueryParser.WHERE, 0); }
		public ITerminalNode SEMICOLON() { return GetToken(QueryParser.SEMICOLON, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public DeleteContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_delete; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterDelete(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitDelete(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitDelete(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class UpdateContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IUpdate u;
		public IToken n;
		public QueryParser.Column_valuesContext v;
		public QueryParser.ExpressionContext w;
		public ITerminalNode UPDATE() { return GetToken(QueryParser.UPDATE, 0); }
		public ITerminalNode SET() { return GetToken(QueryParser.SET, 0); }
		public ITerminalNode Eof() { return GetToken(QueryParser.Eof, 0); }
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public Column_valuesContext column_values() {
			return GetRuleContext<Column_valuesContext>(0);
		}
		public ITerminalNode WHERE() { return GetToken(QueryParser.WHERE, 0); }
		public ITerminalNode SEMICOLON() { return GetToken(QueryParser.SEMICOLON, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public UpdateContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_update; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterUpdate(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitUpdate(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitUpdate(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Column_valuesContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IColumnValues vals;
		public QueryParser.Column_valueContext v1;
		public QueryParser.Column_valueContext v2;
		public Column_valueContext[] column_value() {
			return GetRuleContexts<Column_valueContext>();
		}
		public Column_valueContext column_value(int i) {
			return GetRuleContext<Column_valueContext>(i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public Column_valuesContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_column_values; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterColumn_values(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitColumn_values(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitColumn_values(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Column_valueContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IColumnValue value;
		public IToken n;
		public QueryParser.ExpressionContext e;
		public ITerminalNode EQUAL() { return GetToken(QueryParser.EQUAL, 0); }
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public Column_valueContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_column_value; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterColumn_value(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitColumn_value(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitColumn_value(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class InsertContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IInsert i;
		public IToken n;
		public QueryParser.Column_name_listContext cols;
		public QueryParser.Expression_listContext vals;
		public ITerminalNode INSERT() { return GetToken(QueryParser.INSERT, 0); }
		public ITerminalNode VALUES() { return GetToken(QueryParser.VALUES, 0); }
		public ITerminalNode[] LPAREN() { return GetTokens(QueryParser.LPAREN); }
		public ITerminalNode LPAREN(int i) {
			return GetToken(QueryParser.LPAREN, i);
		}
		public ITerminalNode[] RPAREN() { return GetTokens(QueryParser.RPAREN); }
		public ITerminalNode RPAREN(int i) {
			return GetToken(QueryParser.RPAREN, i);
		}
		public ITerminalNode Eof() { return GetToken(QueryParser.Eof, 0); }
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public Expression_listContext expression_list() {
			return GetRuleContext<Expression_listContext>(0);
		}
		public ITerminalNode INTO() { return GetToken(QueryParser.INTO, 0); }
		public ITerminalNode SEMICOLON() { return GetToken(QueryParser.SEMICOLON, 0); }
		public Column_name_listContext column_name_list() {
			return GetRuleContext<Column_name_listContext>(0);
		}
		public InsertContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_insert; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterInsert(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitInsert(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitInsert(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Create_tableContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.ICreateTable c;
		public IToken n;
		public QueryParser.Column_def_listContext cols;
		public ITerminalNode CREATE() { return GetToken(QueryParser.CREATE, 0); }
		public ITerminalNode TABLE() { return GetToken(QueryParser.TABLE, 0); }
		public ITerminalNode LPAREN() { return GetToken(QueryParser.LPAREN, 0); }
		public ITerminalNode RPAREN() { return GetToken(QueryParser.RPAREN, 0); }
		public ITerminalNode Eof() { return GetToken(QueryParser.Eof, 0); }
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public Column_def_listContext column_def_list() {
			return GetRuleContext<Column_def_listContext>(0);
		}
		public ITerminalNode SEMICOLON() { return GetToken(QueryParser.SEMICOLON, 0); }
		public Create_tableContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_create_table; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterCreate_table(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitCreate_table(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCreate_table(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Column_name_listContext : ParserRuleContext {
		public List<string> cols;
		public IToken col1;
		public IToken col2;
		public ITerminalNode[] SNAME() { return GetTokens(QueryParser.SNAME); }
		public ITerminalNode SNAME(int i) {
			return GetToken(QueryParser.SNAME, i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public Column_name_listContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_column_name_list; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterColumn_name_list(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitColumn_name_list(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitColumn_name_list(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Column_def_listContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IColumnDefinitions cols;
		public QueryParser.Column_defContext col1;
		public QueryParser.Column_defContext col2;
		public Column_defContext[] column_def() {
			return GetRuleContexts<Column_defContext>();
		}
		public Column_defContext column_def(int i) {
			return GetRuleContext<Column_defContext>(i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public Column_def_listContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_column_def_list; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterColumn_def_list(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitColumn_def_list(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitColumn_def_list(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Column_defContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IColumnDefinition col;
		public IToken n;
		public IToken t;
		public IToken l;
		public IToken id;
		public IToken l2;
		public IToken id2;
		public IToken pri;
		public IToken not;
		public ITerminalNode[] SNAME() { return GetTokens(QueryParser.SNAME); }
		public ITerminalNode SNAME(int i) {
			return GetToken(QueryParser.SNAME, i);
		}
		public ITerminalNode[] KEY() { return GetTokens(QueryParser.KEY); }
		public ITerminalNode KEY(int i) {
			return GetToken(QueryParser.KEY, i);
		}
		public ITerminalNode[] NULL() { return GetTokens(QueryParser.NULL); }
		public ITerminalNode NULL(int i) {
			return GetToken(QueryParser.NULL, i);
		}
		public ITerminalNode[] LPAREN() { return GetTokens(QueryParser.LPAREN); }
		public ITerminalNode LPAREN(int i) {
			return GetToken(QueryParser.LPAREN, i);
		}
		public ITerminalNode[] RPAREN() { return GetTokens(QueryParser.RPAREN); }
		public ITerminalNode RPAREN(int i) {
			return GetToken(QueryParser.RPAREN, i);
		}
		public ITerminalNode[] PRIMARY() { return GetTokens(QueryParser.PRIMARY); }
		public ITerminalNode PRIMARY(int i) {
			return GetToken(QueryParser.PRIMARY, i);
		}
		public ITerminalNode[] AUTOINCREMENT() { return GetTokens(QueryParser.AUTOINCREMENT); }
		public ITerminalNode AUTOINCREMENT(int i) {
			return GetToken(QueryParser.AUTOINCREMENT, i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public ITerminalNode[] IDENTITY() { return GetTokens(QueryParser.IDENTITY); }
		public ITerminalNode IDENTITY(int i) {
			return GetToken(QueryParser.IDENTITY, i);
		}
		public ITerminalNode[] INT() { return GetTokens(QueryParser.INT); }
		public ITerminalNode INT(int i) {
			return GetToken(QueryParser.INT, i);
		}
		public ITerminalNode[] NOT() { return GetTokens(QueryParser.NOT); }
		public ITerminalNode NOT(int i) {
			return GetToken(QueryParser.NOT, i);
		}
		public Column_defContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_column_def; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterColumn_def(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitColumn_def(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitColumn_def(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class SelectContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.ISelectQuery s;
		public IToken distinct;
		public IToken top;
		public QueryParser.Alias_expression_listContext fields;
		public QueryParser.Data_sourceContext from;
		public QueryParser.ExpressionContext where;
		public QueryParser.Expression_listContext groups;
		public QueryParser.Sort_listContext sorts;
		public IToken limit;
		public IToken all;
		public QueryParser.SelectContext union;
		public ITerminalNode SELECT() { return GetToken(QueryParser.SELECT, 0); }
		public ITerminalNode Eof() { return GetToken(QueryParser.Eof, 0); }
		public Alias_expression_listContext alias_expression_list() {
			return GetRuleContext<Alias_expression_listContext>(0);
		}
		public ITerminalNode TOP() { return GetToken(QueryParser.TOP, 0); }
		public ITerminalNode FROM() { return GetToken(QueryParser.FROM, 0); }
		public ITerminalNode WHERE() { return GetToken(QueryParser.WHERE, 0); }
		public ITerminalNode GROUP() { return GetToken(QueryParser.GROUP, 0); }
		public ITerminalNode[] BY() { return GetTokens(QueryParser.BY); }
		public ITerminalNode BY(int i) {
			return GetToken(QueryParser.BY, i);
		}
		public ITerminalNode ORDER() { return GetToken(QueryParser.ORDER, 0); }
		public ITerminalNode LIMIT() { return GetToken(QueryParser.LIMIT, 0); }
		public ITerminalNode UNION() { return GetToken(QueryParser.UNION, 0); }
		public ITerminalNode SEMICOLON() { return GetToken(QueryParser.SEMICOLON, 0); }
		public ITerminalNode DISTINCT() { return GetToken(QueryParser.DISTINCT, 0); }
		public ITerminalNode[] INT() { return GetTokens(QueryParser.INT); }
		public ITerminalNode INT(int i) {
			return GetToken(QueryParser.INT, i);
		}
		public Data_sourceContext data_source() {
			return GetRuleContext<Data_sourceContext>(0);
		}
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public Expression_listContext expression_list() {
			return GetRuleContext<Expression_listContext>(0);
		}
		public Sort_listContext sort_list() {
			return GetRuleContext<Sort_listContext>(0);
		}
		public SelectContext select() {
			return GetRuleContext<SelectContext>(0);
		}
		public ITerminalNode ALL() { return GetToken(QueryParser.ALL, 0); }
		public SelectContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_select; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterSelect(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitSelect(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSelect(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Data_sourceContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.IDataSource join;
		public QueryParser.TableContext t1;
		public QueryParser.TableContext t2;
		public QueryParser.ExpressionContext key;
		public TableContext[] table() {
			return GetRuleContexts<TableContext>();
		}
		public TableContext table(int i) {
			return GetRuleContext<TableContext>(i);
		}
		public ITerminalNode[] JOIN() { return GetTokens(QueryParser.JOIN); }
		public ITerminalNode JOIN(int i) {
			return GetToken(QueryParser.JOIN, i);
		}
		public ITerminalNode[] ON() { return GetTokens(QueryParser.ON); }
		public ITerminalNode ON(int i) {
			return GetToken(QueryParser.ON, i);
		}
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode[] INNER() { return GetTokens(QueryParser.INNER); }
		public ITerminalNode INNER(int i) {
			return GetToken(QueryParser.INNER, i);
		}
		public ITerminalNode[] LEFT() { return GetTokens(QueryParser.LEFT); }
		public ITerminalNode LEFT(int i) {
			return GetToken(QueryParser.LEFT, i);
		}
		public ITerminalNode[] OUTER() { return GetTokens(QueryParser.OUTER); }
		public ITerminalNode OUTER(int i) {
			return GetToken(QueryParser.OUTER, i);
		}
		public ITerminalNode[] RIGHT() { return GetTokens(QueryParser.RIGHT); }
		public ITerminalNode RIGHT(int i) {
			return GetToken(QueryParser.RIGHT, i);
		}
		public Data_sourceContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_data_source; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterData_source(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitData_source(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitData_source(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class TableContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.ITable tbl;
		public IToken n;
		public IToken @as;
		public ITerminalNode[] SNAME() { return GetTokens(QueryParser.SNAME); }
		public ITerminalNode SNAME(int i) {
			return GetToken(QueryParser.SNAME, i);
		}
		public ITerminalNode AS() { return GetToken(QueryParser.AS, 0); }
		public TableContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_table; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterTable(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitTable(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTable(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Sort_list_completeContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.ISorts sorts;
		public QueryParser.Sort_listContext sl;
		public ITerminalNode Eof() { return GetToken(QueryParser.Eof, 0); }
		public Sort_listContext sort_list() {
			return GetRuleContext<Sort_listContext>(0);
		}
		public Sort_list_completeContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_sort_list_complete; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterSort_list_complete(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitSort_list_complete(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSort_list_complete(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Sort_listContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.ISorts sorts;
		public QueryParser.SortContext s1;
		public QueryParser.SortContext s2;
		public SortContext[] sort() {
			return GetRuleContexts<SortContext>();
		}
		public SortContext sort(int i) {
			return GetRuleContext<SortContext>(i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public Sort_listContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_sort_list; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterSort_list(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitSort_list(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSort_list(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class SortContext : ParserRuleContext {
		public Vellavia.Query.Engine.Model.ISort srt;
		public QueryParser.ExpressionContext e;
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ITerminalNode ASC() { return GetToken(QueryParser.ASC, 0); }
		public ITerminalNode DESC() { return GetToken(QueryParser.DESC, 0); }
		public SortContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_sort; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterSort(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitSort(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSort(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Expression_listContext : ParserRuleContext {
		public List<Vellavia.Expressions.Model.IExpression> e;
		public QueryParser.ExpressionContext e1;
		public QueryParser.ExpressionContext e2;
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public Expression_listContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_expression_list; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterExpression_list(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitExpression_list(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExpression_list(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class ExpressionContext : ParserRuleContext {
		public Vellavia.Expressions.Model.IExpression e;
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public ITerminalNode NAME() { return GetToken(QueryParser.NAME, 0); }
		public ITerminalNode INT() { return GetToken(QueryParser.INT, 0); }
		public ITerminalNode LPAREN() { return GetToken(QueryParser.LPAREN, 0); }
		public ITerminalNode TOKEN_START() { return GetToken(QueryParser.TOKEN_START, 0); }
		public ITerminalNode STRING_START() { return GetToken(QueryParser.STRING_START, 0); }
		public ITerminalNode TRUE() { return GetToken(QueryParser.TRUE, 0); }
		public ITerminalNode FALSE() { return GetToken(QueryParser.FALSE, 0); }
		public ITerminalNode QUESTION() { return GetToken(QueryParser.QUESTION, 0); }
		public ITerminalNode AT() { return GetToken(QueryParser.AT, 0); }
		public ITerminalNode LEFT() { return GetToken(QueryParser.LEFT, 0); }
		public ITerminalNode RIGHT() { return GetToken(QueryParser.RIGHT, 0); }
		public ITerminalNode NULL() { return GetToken(QueryParser.NULL, 0); }
		public ExpressionContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_expression; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterExpression(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitExpression(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Alias_expression_listContext : ParserRuleContext {
		public List<Vellavia.Expressions.Model.IExpression> e;
		public QueryParser.Alias_expressionContext e1;
		public QueryParser.Alias_expressionContext e2;
		public Alias_expressionContext[] alias_expression() {
			return GetRuleContexts<Alias_expressionContext>();
		}
		public Alias_expressionContext alias_expression(int i) {
			return GetRuleContext<Alias_expressionContext>(i);
		}
		public ITerminalNode[] COMMA() { return GetTokens(QueryParser.COMMA); }
		public ITerminalNode COMMA(int i) {
			return GetToken(QueryParser.COMMA, i);
		}
		public Alias_expression_listContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_alias_expression_list; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterAlias_expression_list(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitAlias_expression_list(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAlias_expression_list(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class Alias_expressionContext : ParserRuleContext {
		public Vellavia.Expressions.Model.IExpression e;
		public QueryParser.ExpressionContext e1;
		public IToken @alias;
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ITerminalNode SNAME() { return GetToken(QueryParser.SNAME, 0); }
		public ITerminalNode AS() { return GetToken(QueryParser.AS, 0); }
		public Alias_expressionContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_alias_expression; } }
		public override void EnterRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.EnterAlias_expression(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IQueryListener typedListener = listener as IQueryListener;
			if (typedListener != null) typedListener.ExitAlias_expression(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IQueryVisitor<TResult> typedVisitor = visitor as IQueryVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAlias_expression(this);
			else return visitor.VisitChildren(this);
		}
	}
}
} // namespace Vellavia.Query.Engine.Parser
