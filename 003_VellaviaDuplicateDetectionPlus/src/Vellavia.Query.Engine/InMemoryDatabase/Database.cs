/*
 * Holds tables keyed by name, ignoring case, and runs select queries over them by building one
 * expression environment per row. GetDataSet turns a table, or a tree of joins, into a column list
 * plus a lazily built row sequence. ExecuteReader filters, sorts and projects those rows, while
 * GetQuerySchema type-checks the selected fields against the columns and merges string lengths
 * across unions. Every environment gets the public static TsqlFunctions methods through
 * AddTsqlFunctions.
 */
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Vellavia.Query.Engine.InMemoryDatabase
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Database : KeyedCollection<string, Table>
	{
		public Database() : base(System.StringComparer.OrdinalIgnoreCase) { }

		protected override string GetKeyForItem(Table item)
		{
			return item.Name;
		}

		public Table Add(ICreateTable createTable)
		{
			var table = new Table(createTable.TableName, createTable
				.Columns
				.Select((Model.IColumnDefinition col) => new Column(col))
				.ToArray());

			// Only the first column's Identity flag decides whether the whole table uses an
			// identity column.
			if (createTable.Columns[0].Identity)
			{
				table.UsesIdentityColumn = true;
			}

			Add(table);

			return table;
		}

		private class DataSet
		{
			public Column[] Columns { get; set; }

			public IEnumerable<IExpressionEnvironment> Rows { get; set; }
		}

		/// <summary>
		/// Execution is deferred, so nothing is read until the result is enumerated. Each row
		/// yields one value per entry in query.Fields, in that order.
		/// </summary>
		public IEnumerable<object[]> ExecuteReader(ISelectQuery query)
		{
			return GetDataSet(query.DataSource).Rows
				.Where(query.Filter, (IExpressionEnvironment row) => row)
				.OrderBy(query.Sorts, (IExpressionEnvironment row) => row)
				.Select((IExpressionEnvironment row) => query.Fields
					.Select((Expressions.Model.IExpression field) => field.Evaluate(row))
					.ToArray()
				);
		}

		private DataSet GetDataSet(IDataSource dataSource)
		{
			if (dataSource is ITable table)
			{
				// The KeyedCollection indexer throws KeyNotFoundException when no table has this
				// name.
				var rawTable = this[table.Name];

				// Columns are listed twice, bare and prefixed: a table Person with alias p and
				// column Id gives both "Id" and "p.Id".
				var prefix = string.IsNullOrEmpty(table.Alias) ? table.Name : table.Alias;

				return new DataSet
				{
					Columns = rawTable
						.Columns
						.Concat(rawTable
							.Columns
							.Select((Column col) => new Column(col.Definition, prefix + '.' + col.Name, col.Type)))
						.ToArray(),

					Rows = rawTable
						.Rows
						.Select((IExpressionEnvironment row) =>
						{
							var result = new ExpressionEnvironment(false);
							AddTsqlFunctions(result);

							var dict = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
							// The prefix becomes a case-insensitive dictionary field, so a dotted
							// name such as "p.Id" resolves through it alongside the plain
							// per-column fields.
							result.Fields.Add(new Field(prefix, typeof(IDictionary<string, object>), dict));

							foreach (var col in rawTable.Columns)
							{
								var value = row.Fields[col.Name].Value;

								result.Fields.Add(new Field(col.Name, col.Type, value));

								dict[col.Name] = value;
							}

							return result;
						})
				};
			}
			else
			{
				var join = (IJoin)dataSource;

				// For a right outer join the sides are swapped, so the preserved side is always
				// walked as lhs and the rest of the code only has to handle left-style joins.
				var lhs = GetDataSet(join.JoinMethod == JoinMethod.RightOuter ? join.Right : join.Left);
				var rhs = GetDataSet(join.JoinMethod == JoinMethod.RightOuter ? join.Left : join.Right);

				// The right side is materialised once because it is scanned again for every left
				// row.
				var rhsRows = rhs.Rows = rhs.Rows.ToList();

				var result = new DataSet();

				// A name present on both sides, such as a bare "Id", is left out of the result
				// columns, so only the prefixed forms stay visible.
				var sharedColumnNames = new HashSet<string>(lhs.Columns.Select(col => col.Name), System.StringComparer.OrdinalIgnoreCase);
				var rhsCols = new HashSet<string>(rhs.Columns.Select(col => col.Name), System.StringComparer.OrdinalIgnoreCase);
				sharedColumnNames.IntersectWith(rhsCols);

				result.Columns = lhs.Columns.Concat(rhs.Columns)
					.Where(col => !sharedColumnNames.Contains(col.Name))
					.ToArray();

				result.Rows = lhs.Rows.SelectMany(lRow =>
				{
					var matches = new List<IExpressionEnvironment>();

					foreach (var rRow in rhsRows)
					{
						var row = new ExpressionEnvironment(false);
						AddTsqlFunctions(row);

						foreach (var field in lRow.Fields)
						{
							row.Fields.Add(field);
						}

						foreach (var field in rRow.Fields)
						{
							// A right field whose name is already present removes the left copy
							// and is not added itself, so ambiguous names vanish from the combined
							// row.
							if (row.Fields.TryGetValue(field.Name, out IEnvironmentField existingField))
							{
								row.Fields.Remove(existingField);
							}
							else
							{
								row.Fields.Add(field);
							}
						}

						// The unboxing cast throws if the join key yields anything but a bool,
						// including null.
						if ((bool)join.JoinKey.Evaluate(row))
						{
							matches.Add(row);
						}
					}

					// For any join other than Inner, a left row with no match still produces one
					// row whose right-side columns are null.
					if (matches.Count == 0 && join.JoinMethod != JoinMethod.Inner)
					{
						var row = new ExpressionEnvironment(false);
						AddTsqlFunctions(row);

						foreach (var field in lRow
							.Fields
							.Where((IEnvironmentField f) => !sharedColumnNames.Contains(f.Name)))
						{
							row.Fields.Add(field);
						}

						foreach (var col in rhs
							.Columns
							.Where((Column col) => !sharedColumnNames.Contains(col.Name)))
						{
							// A dotted right column such as "o.Total" is set to null inside an
							// ExpandoObject field named "o", created on first use. A bare name
							// becomes a null field.
							var path = col.Name.Split('.');

							if (path.Length == 1)
							{
								// Just add a field with a null value
								row.Fields.Add(new Field(col.Name, col.Type, null));
								continue;
							}

							if (!row.Fields.TryGetValue(path[0], out IEnvironmentField dotField))
							{
								dotField = new Field(path[0], typeof(ExpandoObject), new ExpandoObject());
								row.Fields.Add(dotField);
							}

							((IDictionary<string, object>)dotField.Value)[path[1]] = null;
						}

						matches.Add(row);
					}

					return matches;
				});

				return result;
			}
		}

		public IColumnDefinition[] GetQuerySchema(ISelectQuery qry)
		{
			// Builds a row-less environment for type checking. Bare columns become typed fields,
			// and dotted ones are grouped into ExpandoObject fields holding sample values: zero
			// for value types, an empty string for string, null otherwise.
			var set = GetDataSet(qry.DataSource);

			var env = new ExpressionEnvironment(false);
			AddTsqlFunctions(env);

			foreach (var col in set.Columns)
			{
				var path = col
					.Name
					.Split('.');

				if (path.Length == 1)
				{
					env.Fields.Add(new Field(col.Name, col.Type));
				}
				else
				{
					if (!env.Fields.TryGetValue(path[0], out var field))
					{
						field = new Field(path[0], typeof(ExpandoObject), new ExpandoObject());
						env.Fields.Add(field);
					}

					var dict = (IDictionary<string, object>)field.Value;

					dict[path[1]] = col.Type.IsValueType
						? System.Activator.CreateInstance(col.Type)
						: (col.Type == typeof(string) ? (object)string.Empty : null);
				}
			}

			var result = qry
				.Fields
				.Select((expr, idx) =>
				{
					var type = expr.CheckTypes(env);

					var alias = expr as Expressions.Model.IAliasExpression;

					var child = alias?.Child ?? expr;

					var field = child as Expressions.Model.IFieldExpression;
					var fullFieldName = field?.ToString();

					// The loop walks to the innermost single-child field to find its FieldName,
					// while fullFieldName keeps the full dotted text used to look up the source
					// column.
					while (field != null && field.Children.Count == 1)
					{
						field = field.Children[0] as Expressions.Model.IFieldExpression;
					}

					// An alias wins, then the field name, otherwise a positional name such as
					// "Field1".
					var fieldName = alias?.Alias ?? field?.FieldName ?? $"Field{idx + 1}";

					var dbType = type == null ? "" : Column.GetDbType(type);
					var nullable = true;

					if (field != null)
					{
						// SingleOrDefault throws if more than one column matches. A declared
						// definition replaces the computed type and is nullable only if it is
						// neither primary key nor identity.
						var col = set.Columns.SingleOrDefault(c => c.Name.Equals(fullFieldName, System.StringComparison.OrdinalIgnoreCase));
						if (col?.Definition != null)
						{
							dbType = col.Definition.DataType;
							nullable = col.Definition.Nullable && !col.Definition.PrimaryKey && !col.Definition.Identity;
						}
                    }

					// A string type with no length gets one: a literal 'abc' gives "nvarchar(3)",
					// and anything else gives "(max)".
					if (type == typeof(string) && !dbType.Contains("(")) {
						// No length specified for a string field
						if (child is Expressions.Model.ILiteralExpression literal)
						{
							dbType += $"({((string)literal.Value).Length})";
						} else
						{
							dbType += "(max)";
						}
					}

					return (IColumnDefinition)new ColumnDefinition(fieldName, dbType) { Nullable = nullable };
				})
				.ToArray();

			// The union side's schema is computed recursively, so chained unions are merged from
			// the last query backwards.
			if (qry.Union != null)
			{
				var regex = new Regex(@"^(?<n>n)?varchar\(((?<length>[0-9]+)|(?<max>max))\)$", RegexOptions.IgnoreCase);

				var unionFields = GetQuerySchema(qry.Union);

				if (unionFields.Length != result.Length)
				{
					throw new System.ApplicationException("Cannot union queries with different column counts");
				}

				for (var i = 0; i < result.Length; i++)
				{
					// An empty own type takes the union side's type. Two (n)varchar types merge to
					// nvarchar if either is nvarchar, to max if either is max, and otherwise to
					// the larger length, so varchar(10) with nvarchar(25) gives nvarchar(25). Any
					// other pair of differing types throws.
					if (result[i].DataType != unionFields[i].DataType && !string.IsNullOrEmpty(unionFields[i].DataType))
					{
						if (string.IsNullOrEmpty(result[i].DataType))
						{
							result[i].DataType = unionFields[i].DataType;
						}
						else
						{
							var myMatch = regex.Match(result[i].DataType);
							var theirMatch = regex.Match(unionFields[i].DataType);
							if (myMatch.Success && theirMatch.Success)
							{
								var isNVarchar = myMatch.Groups["n"].Success || theirMatch.Groups["n"].Success;
								var isMax = myMatch.Groups["max"].Success || theirMatch.Groups["max"].Success;
								var length = 0;

								if (!isMax)
								{
									length = System.Math.Max(
										int.Parse(myMatch.Groups["length"].Value),
										int.Parse(theirMatch.Groups["length"].Value));
								}

								result[i].DataType = isNVarchar ? "nvarchar" : "varchar";
								if (isMax)
								{
									result[i].DataType += "(max)";
								}
								else
								{
									result[i].DataType += $"({length})";
								}
							}
							else
							{
								throw new System.ApplicationException($"Cannot union field {result[i]} with {unionFields[i]}");
							}
						}
					}
				}
			}

			return result;
		}

		private void AddTsqlFunctions(IExpressionEnvironment env)
		{
			// The target is null because the methods are static; the reflection lookup repeats for
			// every environment created.
			foreach (var method in typeof(TsqlFunctions).GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				env.Functions.Add(new ObjectFunction(null, method));
			}
		}
	}
}
