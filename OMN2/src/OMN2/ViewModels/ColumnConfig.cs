/*
 * The Find window's result table: its columns (header and the row key each shows) and the plain
 * message rows ("No results found"), which the window reads by key like the place rows.
 */
using System.Collections.Generic;

namespace OMN2.ViewModels
{
    public class Column
    {
        public string Header { get; set; }
        public string DataField { get; set; }
    }

    public class ColumnConfig
    {
        public List<Column> Columns { get; set; }
    }

    public class RowPlace : Dictionary<string, object>
    {
        public string Name
        {
            get { object name; TryGetValue("Name", out name); return name as string; }
            set { this["Name"] = value; }
        }
    }
}
