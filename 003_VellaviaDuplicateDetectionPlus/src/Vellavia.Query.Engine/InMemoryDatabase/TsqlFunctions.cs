/*
 * Supplies a T-SQL style UPPER that returns null for null input.
 */
namespace Vellavia.Query.Engine.InMemoryDatabase
{
    internal static class TsqlFunctions
    {
        public static string UPPER(string s)
        {
            return s == null ? null : s.ToUpper();
        }
    }
}
