/*
 * Describes a join of two data sources on a key expression and renders it as "left JOIN-KEYWORD
 * right ON key", with each part rendered through the same query formatter. The constructors chain
 * so that every instance starts as an inner join before any explicit method is applied. Clone
 * copies both sources and the key through their own Clone methods.
 */
#region

using System.Runtime.InteropServices;
using System.Text;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

#endregion

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class Join: IJoin
    {
        public Join()
        {
            // Inner is the default for every constructor; the four-argument overload overwrites it
            // afterwards.
            JoinMethod = JoinMethod.Inner;
        }

        public Join(IDataSource left, IDataSource right, IExpression joinKey)
            : this()
        {
            Left = left;
            Right = right;
            JoinKey = joinKey;
        }

        public Join(IDataSource left, IDataSource right, IExpression joinKey, JoinMethod method)
            : this(left, right, joinKey)
        {
            JoinMethod = method;
        }

        public IDataSource Left
        {
            get;
            set;
        }

        public IDataSource Right
        {
            get;
            set;
        }

        public JoinMethod JoinMethod
        {
            get;
            set;
        }

        public IExpression JoinKey
        {
            get;
            set;
        }

        public string ToString(IQueryFormatter formatter)
        {
            var sb = new StringBuilder();

            sb.Append(Left.ToString(formatter));
            // Only the three listed methods add a join keyword between the two sources.
            switch (JoinMethod)
            {
                case JoinMethod.Inner: sb.Append(" INNER JOIN "); break;
                case JoinMethod.LeftOuter: sb.Append(" LEFT OUTER JOIN "); break;
                case JoinMethod.RightOuter: sb.Append(" RIGHT OUTER JOIN "); break;
            }

            sb.Append(Right.ToString(formatter));
            sb.Append(" ON ");
            sb.Append(JoinKey.ToString(formatter));

            return sb.ToString();
        }

        public override string ToString()
        {
            // Renders with no formatter; the null is passed on to both sources and to the key.
            return ToString((IQueryFormatter)null);
        }

        public virtual object Clone()
        {
            return new Join
            {
                Left = (IDataSource)Left.Clone(),
                Right = (IDataSource)Right.Clone(),
                JoinMethod = JoinMethod,
                JoinKey = (IExpression)JoinKey.Clone()
            };
        }
    }
}
