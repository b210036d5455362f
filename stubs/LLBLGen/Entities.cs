// stubs/LLBLGen: entities and their fields, as the LLBLGen Pro runtime keeps them (stand-in; see
// LLBLGen.csproj).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IEntity2
    {
        string TableName { get; }
        EntityFields2 Fields { get; }
        bool IsNew { get; set; }
    }

    /// <summary>A field of an entity: its column, its value as read from the database and now.</summary>
    public class EntityField2
    {
        public EntityField2(string name, Type dataType, bool isPrimaryKey = false, bool isIdentity = false)
        {
            Name = name;
            DataType = dataType;
            IsPrimaryKey = isPrimaryKey;
            IsIdentity = isIdentity;
        }

        public string Name { get; private set; }
        public Type DataType { get; private set; }
        public bool IsPrimaryKey { get; private set; }
        public bool IsIdentity { get; private set; }
        public object CurrentValue { get; set; }
        public object DbValue { get; set; }
        public bool IsChanged { get; set; }

        public EntityField2 Clone()
        {
            return new EntityField2(Name, DataType, IsPrimaryKey, IsIdentity);
        }

        public static FieldCompareValuePredicate operator ==(EntityField2 field, object value)
        {
            return new FieldCompareValuePredicate(field, ComparisonOperator.Equal, value);
        }

        public static FieldCompareValuePredicate operator !=(EntityField2 field, object value)
        {
            return new FieldCompareValuePredicate(field, ComparisonOperator.NotEqual, value);
        }

        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return Name.GetHashCode(); }
    }

    public enum EntityState { New, Fetched, OutOfSync, Deleted }

    public class EntityFields2
    {
        readonly EntityField2[] _fields;

        /// <summary>Where the entity stands against its row; the stand-in keeps it, it does not act on it.</summary>
        public EntityState State { get; set; }

        public EntityFields2(IEnumerable<EntityField2> fields)
        {
            _fields = fields.Select(f => f.Clone()).ToArray();
        }

        public EntityField2 this[int index] { get { return _fields[index]; } }
        public EntityField2 this[string name] { get { return _fields.First(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
        public IEnumerable<EntityField2> All { get { return _fields; } }
    }

    /// <summary>
    /// The base of the generated entity classes: the fields of one row of TableName.
    /// </summary>
    public abstract class EntityBase2 : IEntity2
    {
        protected EntityBase2(string tableName, IEnumerable<EntityField2> fields)
        {
            TableName = tableName;
            Fields = new EntityFields2(fields);
            IsNew = true;
        }

        public string TableName { get; private set; }
        public EntityFields2 Fields { get; private set; }
        public bool IsNew { get; set; }

        protected T GetValue<T>(int index)
        {
            object v = Fields[index].CurrentValue;
            return v == null ? default(T) : (T)v;
        }

        protected void SetValue(int index, object value)
        {
            var f = Fields[index];
            if (Equals(f.CurrentValue, value) && !IsNew) return;
            f.CurrentValue = value;
            f.IsChanged = true;
        }

        /// <summary>True when the field's value as read from the database was NULL (or nothing was read).</summary>
        public bool TestOriginalFieldValueForNull(Enum fieldIndex)
        {
            return Fields[Convert.ToInt32(fieldIndex)].DbValue == null;
        }

        /// <summary>True when the field's value now is NULL.</summary>
        public bool TestCurrentFieldValueForNull(Enum fieldIndex)
        {
            return Fields[Convert.ToInt32(fieldIndex)].CurrentValue == null;
        }

        public bool SetNewFieldValue(int fieldIndex, object value)
        {
            SetValue(fieldIndex, value);
            return true;
        }
    }
}
