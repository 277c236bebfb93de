/*
 * Keeps the column definitions of a log table as a bindable list that allows adding, editing and
 * removing entries and raises change events. One constructor seeds a single integer column named
 * by idName; the other builds one column per config row. The lookups scan the list in order: the
 * first column with IsKey becomes the key, which Key wraps with its name and type as a MessageKey.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Galmevex.Log4View.Db;

namespace Galmevex.Log4View.Db
{
	///<summary>Database column list.</summary>
	public class DBColumns : BindingList<DBColumn>
	{
		public DBColumns(string idName = "Id")
		{
			Add(new DBColumn(idName, "", ParserType.Integer, true, typeof (int)));
			AllowNew = true;
			AllowEdit = true;
			AllowRemove = true;
			RaiseListChangedEvents = true;
		}

		public DBColumns(IEnumerable<DbColumnConfig> rows)
		{
			foreach (var row in rows)
				Add(new DBColumn(row));
			AllowNew = true;
			AllowEdit = true;
			AllowRemove = true;
			RaiseListChangedEvents = true;
		}

		///<summary>Returns column with specified name.</summary>
		public DBColumn Find(string name)
		{
			// Match is exact and case-sensitive; returns null when no column has that name.
			return this.FirstOrDefault(column => column.Name.Equals(name));
		}

		///<summary>Returns primary key.</summary>
		public MessageKey Key
		{
			get
			{
				// Null when no column is marked as key, so callers must handle a missing key.
				var column = KeyColumn;
				return column == null ? null : new MessageKey(column.Name, column.Type);
			}
		}

		///<summary>Returns database column with primary key.</summary>
		public DBColumn KeyColumn
		{
			get
			{
				return this.FirstOrDefault(column => column.IsKey);
			}
		}

		///<summary>Returns database column with date.</summary>
		public DBColumn DateColumn
		{
			get
			{
				foreach (var column in this)
				{
					// Patterns are lower-cased first, so "%Date" and "%date" both match; a null
					// pattern counts as empty.
					string pattern = column.Pattern != null ? column.Pattern.ToLowerInvariant() : string.Empty;
					// The first column that matches wins, either by its Date parser type or by one
					// of these date patterns.
					if (column.ParserType == ParserType.Date ||
						pattern == "%date" || pattern == "%d"  || pattern == "%utcdate" || pattern == "%timestamp" ||
						pattern == "%r")
						return column;
				}
				return null;
			}
		}
	}
}
