// stubs/LLBLGen: filters on entity fields (stand-in for the LLBLGen Pro runtime; see LLBLGen.csproj).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>
    /// Only equality and inequality exist here; LLBLGen's ComparisonOperator also has ordering
    /// comparisons such as GreaterThan.
    /// </summary>
    public enum ComparisonOperator { Equal, NotEqual }

    public interface IPredicate
    {
        /// <summary>The SQL condition, its values added to the command's parameters.</summary>
        string ToSql(SqlCommand cmd);
        bool Matches(IEntity2 entity);
    }

    public interface IPredicateExpression : IPredicate
    {
        IPredicateExpression Add(IPredicate predicate);
    }

    public class FieldCompareValuePredicate : IPredicate
    {
        readonly EntityField2 _field;
        readonly ComparisonOperator _op;
        readonly object _value;

        public FieldCompareValuePredicate(EntityField2 field, ComparisonOperator op, object value)
        {
            _field = field;
            _op = op;
            _value = value;
        }

        public string ToSql(SqlCommand cmd)
        {
            string name = "@f" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, _value ?? DBNull.Value);
            return _value == null ? _field.Name + (_op == ComparisonOperator.Equal ? " is null" : " is not null")
                : _field.Name + (_op == ComparisonOperator.Equal ? "=" : "<>") + name;
        }

        public bool Matches(IEntity2 entity)
        {
            object v = entity.Fields[_field.Name].CurrentValue;
            bool equal = v == null || _value == null ? v == _value : Convert.ChangeType(_value, v.GetType()).Equals(v);
            return _op == ComparisonOperator.Equal ? equal : !equal;
        }
    }

    /// <summary>Predicates that must all hold.</summary>
    public class PredicateExpression : IPredicateExpression
    {
        readonly List<IPredicate> _predicates = new List<IPredicate>();

        public PredicateExpression()
        {
        }

        public PredicateExpression(IPredicate predicate)
        {
            _predicates.Add(predicate);
        }

        /// <summary>
        /// Every predicate is joined with and; LLBLGen's PredicateExpression also offers AddWithOr,
        /// which this stub lacks.
        /// </summary>
        public IPredicateExpression Add(IPredicate predicate)
        {
            _predicates.Add(predicate);
            return this;
        }

        public string ToSql(SqlCommand cmd)
        {
            return _predicates.Count == 0 ? "1=1" : string.Join(" and ", _predicates.Select(p => "(" + p.ToSql(cmd) + ")"));
        }

        public bool Matches(IEntity2 entity)
        {
            return _predicates.All(p => p.Matches(entity));
        }
    }
}
