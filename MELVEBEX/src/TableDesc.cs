/*
 * Describes database tables and their fields as sortable values, plus a holder for two connection
 * strings that start empty. TableName orders by Type and then by Name, ignoring case. FieldName
 * orders by its shown text, then DbName, Caption and Ordinal. TableDesc orders by table name, then
 * by field count, then field by field. Each non-generic CompareTo casts with "as", so an argument
 * of another type is compared as null.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Printing;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace MELVEBEX
{
    public class ODBCSourceTypeDesc
    {
        public string Database = string.Empty;
        public string DataSource = string.Empty;
        public ODBCSourceTypeDesc()
        {
        }
    }
    public class TableName : IComparable<TableName>, IComparable
    {
        public TableType Type { get; set; }
        public string Name { get; set; }
        public TableName()
        {
        }
        public TableName(TableType type, string name)
        {
            this.Type = type;
            this.Name = name;
        }

        public TableName(TableName clone)
        {
            this.Type = clone.Type;
            this.Name = clone.Name;
        }

        /// <summary>
        /// Any instance sorts after null. Type decides before Name, so names only matter within one
        /// type, and two names differing only in letter case compare equal.
        /// </summary>
        public int CompareTo(TableName other)
        {
            if (other == null)
            {
                return 1;
            }
            if (Type > other.Type)
            {
                return 1;
            }
            if (Type < other.Type)
            {
                return -1;
            }
            return string.Compare(Name, other.Name, true);
        }

        /// <summary>
        /// An object that is not a TableName becomes null here, so this instance sorts after it.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as TableName);
        }

        public override string ToString()
        {
            return Name;
        }
    }
    public class FieldName : IComparable<FieldName>, IComparable
    {
        public string DbName { get; set; }
        public string Caption { get; set; }
        public int Ordinal { get; set; }
        public FieldName()
        {
        }
        public FieldName(string dbName, string caption, int ordinal)
        {
            this.DbName = dbName;
            this.Caption = caption;
            this.Ordinal = ordinal;
        }
        public FieldName(DataColumn col)
        {
            this.DbName = col.ColumnName;
            this.Caption = col.Caption;
            this.Ordinal = col.Ordinal;
        }
        /// <summary>
        /// A non-empty Caption wins: DbName "cust_id" with Caption "Customer" shows "Customer",
        /// while an empty or null Caption shows "cust_id".
        /// </summary>
        public string ShownName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Caption))
                {
                    return this.Caption;
                }
                return this.DbName;
            }
        }
        public override string ToString()
        {
            return ShownName;
        }
        /// <summary>
        /// Two fields with the same visible text are still ordered, first by DbName, then by
        /// Caption, and finally by position.
        /// </summary>
        public int CompareTo(FieldName other)
        {
            if (other == null)
            {
                return 1;
            }
            int c = string.Compare(ShownName, other.ShownName, true);
            if (c != 0)
            {
                return c;
            }
            c = string.Compare(DbName, other.DbName, true);
            if (c != 0)
            {
                return c;
            }
            c = string.Compare(Caption, other.Caption, true);
            if (c != 0)
            {
                return c;
            }
            // Only the sign matters here: ordinals 3 and 5 give -2, so the field at position 3
            // sorts first.
            return Ordinal - other.Ordinal;
        }

        public int CompareTo(object other)
        {
            return CompareTo(other as FieldName);
        }

    }

    public class TableDesc : IComparable<TableDesc>, IComparable
    {
        public TableName Name { get; set; }
        public ArrayList Fields { get; set; }

        public TableDesc()
        {
            // XamlReader adds the saved fields to this list; it can't add them to a null one.
            this.Fields = new ArrayList();
        }

        public TableDesc(TableName name, ArrayList fields)
        {
            this.Name = name;
            this.Fields = fields;
        }
        /// <summary>
        /// A null Fields list counts as zero fields, so the comparison below never reads its Count.
        /// </summary>
        public int FieldCount
        {
            get
            {
                if (this.Fields != null)
                {
                    return this.Fields.Count;
                }
                return 0;
            }
        }
        public int CompareTo(TableDesc other)
        {
            if (other == null)
            {
                return 1;
            }
            // This instance needs a non-null Name. The other side's Name may be null, which sorts
            // first.
            int c = Name.CompareTo(other.Name);
            if (c != 0)
            {
                return c;
            }
            // The shorter list sorts first: a table with 2 fields comes before one with 3,
            // whatever the fields are.
            if (FieldCount != other.FieldCount)
            {
                return FieldCount.CompareTo(other.FieldCount);
            }
            for (int i = 0; i < FieldCount; i++)
            {
                // Fields are paired by index, so the same fields listed in a different order can
                // compare unequal.
                c = (Fields[i] as FieldName).CompareTo(other.Fields[i] as FieldName);
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        public int CompareTo(object other)
        {
            return CompareTo(other as TableDesc);
        }
    }
}
