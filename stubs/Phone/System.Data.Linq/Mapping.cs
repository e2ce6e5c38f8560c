// Stand-in for LINQ to SQL's mapping attributes (System.Data.Linq.Mapping): a [Table] class is stored
// by the stand-in DataContext through its [Column] properties.
using System;

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute()
        {
            CanBeNull = true;
        }

        public bool IsPrimaryKey { get; set; }

        public bool IsDbGenerated { get; set; }

        public bool CanBeNull { get; set; }
    }
}
