using System;
using System.Collections;
using System.Data;
using System.Reflection;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// One row of a Grid: its values in the order of its level's columns, and its child rows.
	/// </summary>
	public class GridItem
	{
		private readonly Grid _grid;
		private readonly int _level;
		private readonly object[] _values;
		private readonly GridItemCollection _items = new GridItemCollection();

		/// <summary>An empty row of the level, as an edit template gets for a new row.</summary>
		public GridItem(Grid grid, int level)
			: this(grid, level, new object[grid.Levels[level].Columns.Count])
		{
		}

		public GridItem(Grid grid, int level, object[] values)
		{
			_grid = grid;
			_level = level;
			_values = values;
		}

		/// <summary>A row from a data row: each column takes the row's value of its data field.</summary>
		public GridItem(Grid grid, int level, DataRow row)
			: this(grid, level)
		{
			GridColumnCollection columns = grid.Levels[level].Columns;
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].DataField != string.Empty)
				{
					object value = row[columns[i].DataField];
					_values[i] = value == DBNull.Value ? null : value;
				}
			}
		}

		/// <summary>A row from an object: each column takes the value of its data field's property ("A.B" follows A, then B).</summary>
		public GridItem(Grid grid, int level, object dataItem)
			: this(grid, level)
		{
			GridColumnCollection columns = grid.Levels[level].Columns;
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].DataField == string.Empty)
				{
					continue;
				}
				object value = dataItem;
				foreach (string name in columns[i].DataField.Split('.'))
				{
					PropertyInfo property = value == null ? null : value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					value = property == null ? null : property.GetValue(value, null);
				}
				_values[i] = value;
			}
		}

		public Grid Grid
		{
			get { return _grid; }
		}

		public int Level
		{
			get { return _level; }
		}

		public GridItemCollection Items
		{
			get { return _items; }
		}

		public object this[int columnIndex]
		{
			get { return _values[columnIndex]; }
			set { _values[columnIndex] = value; }
		}

		/// <summary>The value of the column bound to the data field; null when the level has no such column.</summary>
		public object this[string dataField]
		{
			get
			{
				int index = _grid.Levels[_level].Columns.IndexOf(dataField);
				return index < 0 ? null : _values[index];
			}
			set
			{
				_values[_grid.Levels[_level].Columns.IndexOf(dataField)] = value;
			}
		}

		public object[] ToArray()
		{
			return (object[])_values.Clone();
		}
	}

	/// <summary>
	/// The rows of a Grid or of a parent row.
	/// </summary>
	public class GridItemCollection : CollectionBase
	{
		public GridItem this[int index]
		{
			get { return (GridItem)List[index]; }
		}

		public int Add(GridItem item)
		{
			return List.Add(item);
		}

		public int IndexOf(GridItem item)
		{
			return List.IndexOf(item);
		}

		/// <summary>The index of the first row whose value of the data field equals the given value, or -1.</summary>
		public int IndexOf(string dataField, object value)
		{
			for (int i = 0; i < Count; i++)
			{
				object itemValue = this[i][dataField];
				if (itemValue == null ? value == null : value != null && itemValue.ToString() == value.ToString())
				{
					return i;
				}
			}
			return -1;
		}
	}
}
