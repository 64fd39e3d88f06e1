/*
 * Exposes the results of a list of expressions as data-reader columns, evaluated row by row over
 * another reader. The constructor type-checks each expression once against an environment that
 * wraps the base reader, and those types answer GetFieldType and GetDataTypeName. Read advances
 * through that environment and evaluates every expression into a value buffer, which the typed
 * getters then unbox. Calls such as NextResult, Depth and GetSchemaTable go to the base reader.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary>
	/// A wrapper class implementing the <see cref="System.Data.IDataReader"/> interface. It applies a collection of expressions to
	/// the values in the base <see cref="System.Data.IDataReader"/>.
	/// </summary>
	[ComVisible(true)]
	public class ExpressionReader: IDataReader
	{
		private readonly IDataReader _baseReader;
		private readonly object[] _values;
		private readonly IExpression[] _expressions;
		private readonly DataReaderExpressionEnvironment _env;
		private readonly Type[] _types;
		private bool _disposedValue = false;

		/// <summary>
        /// The wrapped data reader the expressions will be applied against.
        /// </summary>
        public ExpressionReader(IDataReader reader, IExpression[] expressions)
		{
			_baseReader = reader;
			// Holds one slot per expression for the current row, and each Read overwrites it.
			_values = new object[expressions.Length];
			_expressions = expressions;
			_env = new DataReaderExpressionEnvironment(reader);
			// Type errors surface here at construction, through CheckTypes, rather than on the
			// first Read.
			_types = expressions
				.Select(expr => expr.CheckTypes(_env))
				.ToArray();
		}

		#region IDataReader Members
		/// <summary />
		public object this[string name]
		{
			// Gets the ordinal from the base reader's columns and uses it directly as an index
			// into the expression values.
			get { return _values[GetOrdinal(name)]; }
		}

		/// <summary />
		public object this[int i]
		{
			get { return _values[i]; }
		}

		/// <summary />
		public int Depth
		{
			get { return _baseReader.Depth; }
		}

		/// <summary />
		public int FieldCount
		{
			get { return _expressions.Length; }
		}

		/// <summary />
		public bool IsClosed
		{
			get { return _baseReader.IsClosed; }
		}

		/// <summary />
		public int RecordsAffected
		{
			get { return _baseReader.RecordsAffected; }
		}

		/// <summary />
		public void Close()
		{
			_baseReader.Close();
		}

		/// <summary />
		public bool GetBoolean(int i)
		{
			// Typed getters unbox the stored value as it is, so its runtime type must match
			// exactly; for example, GetInt32 on a long value throws InvalidCastException.
			return (bool) _values[i];
		}

		/// <summary />
		public byte GetByte(int i)
		{
			return (byte)_values[i];
		}

		/// <summary />
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			var value = (byte[]) _values[i];
			// Copies what remains after the offset, capped at length and never negative. For
			// example, with a 10-byte value, offset 4 and length 8, six bytes are copied.
			var count = (int)Math.Max(0, Math.Min(length, value.Length - fieldOffset));
			Array.Copy(value, fieldOffset, buffer, bufferoffset, count);
			return count;
		}

		/// <summary />
		public char GetChar(int i)
		{
			return (char) _values[i];
		}

		/// <summary />
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			var value = (char[]) _values[i];
			var count = (int)Math.Max(0, Math.Min(length, value.Length - fieldoffset));
			Array.Copy(value, fieldoffset, buffer, bufferoffset, count);
			return count;
		}

		/// <summary />
		public IDataReader GetData(int i)
		{
			return _baseReader.GetData(i);
		}

		/// <summary />
		public string GetDataTypeName(int i)
		{
			return _types[i].Name;
		}

		/// <summary />
		public DateTime GetDateTime(int i)
		{
			return (DateTime)_values[i];
		}

		/// <summary />
		public decimal GetDecimal(int i)
		{
			return (decimal)_values[i];
		}

		/// <summary />
		public double GetDouble(int i)
		{
			return (double)_values[i];
		}

		/// <summary />
		public Type GetFieldType(int i)
		{
			return _types[i];
		}

		/// <summary />
		public float GetFloat(int i)
		{
			return (float)_values[i];
		}

		/// <summary />
		public Guid GetGuid(int i)
		{
			return (Guid)_values[i];
		}

		/// <summary />
		public short GetInt16(int i)
		{
			return (short)_values[i];
		}

		/// <summary />
		public int GetInt32(int i)
		{
			return (int)_values[i];
		}

		/// <summary />
		public long GetInt64(int i)
		{
			return (long)_values[i];
		}

		/// <summary />
		public string GetName(int i)
		{
			return _baseReader.GetName(i);
		}
	
		/// <summary />
		public int GetOrdinal(string name)
		{
			return _baseReader.GetOrdinal(name);
		}

		/// <summary />
		public DataTable GetSchemaTable()
		{
			return _baseReader.GetSchemaTable();
		}

		/// <summary />
		public string GetString(int i)
		{
			return (string) _values[i];
		}

		/// <summary />
		public object GetValue(int i)
		{
			// Reports a null result as DBNull here and in IsDBNull, while GetValues copies nulls
			// unchanged.
			return _values[i] ?? DBNull.Value;
		}

		/// <summary />
		public int GetValues(object[] values)
		{
			Array.Copy(_values, values, _values.Length);
			return _values.Length;
		}

		/// <summary />
		public bool IsDBNull(int i)
		{
			return _values[i] == null;
		}

		/// <summary />
		public bool NextResult()
		{
			return _baseReader.NextResult();
		}

		/// <summary />
		public bool Read()
		{
			// Advances through the environment rather than calling the base reader directly, then
			// evaluates each expression for the new row in column order.
			if (!_env.Read())
				return false;

			for (var i = 0; i < FieldCount; i++)
				_values[i] = _expressions[i].Evaluate(_env);

			return true;
		}
		#endregion

		#region IDisposable Members
		/// <summary />
		protected virtual void Dispose(bool disposing)
		{
			// Calls after the first do nothing, and the base reader is disposed only when
			// disposing is true.
			if (!this._disposedValue)
			{
				if (disposing)
				{
					_baseReader.Dispose();
				}
				this._disposedValue = true;
			}
		}

		/// <summary />
		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

	}
}
