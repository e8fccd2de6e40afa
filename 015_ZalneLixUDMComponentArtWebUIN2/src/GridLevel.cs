/*
 * Holds the display settings and columns of one grid level, and a list of such levels. Settings
 * decides by reflection which properties count as settings: public, readable, writable, unindexed
 * properties of type string, primitive, enum or Type. That one rule drives three uses. Clone
 * copies a level and its columns, GetXml writes each level as a Level element with its settings as
 * attributes and its columns as Column children, and LoadXml rebuilds objects from such XML and
 * replaces the collection's contents. Columns and ConditionalFormats have no setter and so are not
 * settings; columns are carried by explicit loops.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Xml;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// One level of a Grid's hierarchy: its columns and how its rows and headings look.
	/// </summary>
	[ParseChildren(true)]
	public class GridLevel
	{
		/// <summary>
		/// Both collections are created once and have no setter. With ParseChildren(true) and
		/// InnerProperty persistence, page markup fills them as nested elements instead of
		/// assigning new ones.
		/// </summary>
		private GridColumnCollection _columns = new GridColumnCollection();
		private GridConditionalFormatCollection _conditionalFormats = new GridConditionalFormatCollection();

		public GridLevel()
		{
			// Strings start empty rather than null because WriteSettings skips null values. With
			// empty defaults every string setting is written as an attribute and read back, and
			// code reading them gets empty text unless someone assigns null.
			AlternatingHoverRowCssClass = AlternatingRowCssClass = ColumnDisplayOrder = string.Empty;
			ColumnGroupIndicatorImageUrl = ColumnReorderIndicatorImageUrl = DataCellCssClass = string.Empty;
			DataKeyField = DataMember = EditCellCssClass = EditCommandClientTemplateId = EditFieldCssClass = string.Empty;
			FilterExpression = FooterRowClientTemplateId = FooterRowCssClass = string.Empty;
			GroupHeadingClientTemplateId = GroupHeadingCssClass = string.Empty;
			HeadingCellActiveCssClass = HeadingCellCssClass = HeadingCellHoverCssClass = HeadingRowCssClass = string.Empty;
			HeadingSelectorCellCssClass = HeadingTextCssClass = HoverRowCssClass = string.Empty;
			IndicatedSortColumn = IndicatedSortDirection = InsertCommandClientTemplateId = string.Empty;
			RowCssClass = SelectedRowCssClass = SelectorCellCssClass = SelectorImageUrl = string.Empty;
			SortAscendingImageUrl = SortDescendingImageUrl = SortedDataCellCssClass = SortedHeadingCellCssClass = string.Empty;
			SortHeadingClientTemplateId = SortHeadingCssClass = TableHeadingClientTemplateId = TableHeadingCssClass = string.Empty;
			TableName = string.Empty;
			// Grouping, sorting, reordering and heading cells are on by default; every other flag
			// starts false and every number starts at 0.
			AllowGrouping = AllowSorting = AllowReordering = true;
			ShowHeadingCells = true;
		}

		public bool AllowGrouping { get; set; }
		public bool AllowReordering { get; set; }
		public bool AllowSorting { get; set; }
		public string AlternatingHoverRowCssClass { get; set; }
		public string AlternatingRowCssClass { get; set; }

		/// <summary>Column indexes in display order, separated by commas; empty shows them as defined.</summary>
		public string ColumnDisplayOrder { get; set; }
		public string ColumnGroupIndicatorImageUrl { get; set; }
		public string ColumnReorderIndicatorImageUrl { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridColumnCollection Columns
		{
			get { return _columns; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridConditionalFormatCollection ConditionalFormats
		{
			get { return _conditionalFormats; }
		}

		public string DataCellCssClass { get; set; }
		public string DataKeyField { get; set; }
		public string DataMember { get; set; }
		public string EditCellCssClass { get; set; }
		public string EditCommandClientTemplateId { get; set; }
		public string EditFieldCssClass { get; set; }
		public string FilterExpression { get; set; }
		public string FooterRowClientTemplateId { get; set; }
		public string FooterRowCssClass { get; set; }
		public string GroupHeadingClientTemplateId { get; set; }
		public string GroupHeadingCssClass { get; set; }
		public string HeadingCellActiveCssClass { get; set; }
		public string HeadingCellCssClass { get; set; }
		public string HeadingCellHoverCssClass { get; set; }
		public string HeadingRowCssClass { get; set; }
		public string HeadingSelectorCellCssClass { get; set; }
		public string HeadingTextCssClass { get; set; }
		public string HoverRowCssClass { get; set; }
		public string IndicatedSortColumn { get; set; }
		public string IndicatedSortDirection { get; set; }
		public string InsertCommandClientTemplateId { get; set; }
		public string RowCssClass { get; set; }
		public string SelectedRowCssClass { get; set; }
		public string SelectorCellCssClass { get; set; }
		public int SelectorCellWidth { get; set; }
		public int SelectorImageHeight { get; set; }
		public string SelectorImageUrl { get; set; }
		public int SelectorImageWidth { get; set; }
		public bool ShowFooterRow { get; set; }
		public bool ShowHeadingCells { get; set; }
		public bool ShowSelectorCells { get; set; }
		public bool ShowSortHeadings { get; set; }
		public bool ShowTableHeading { get; set; }
		public string SortAscendingImageUrl { get; set; }
		public string SortDescendingImageUrl { get; set; }
		public string SortedDataCellCssClass { get; set; }
		public string SortedHeadingCellCssClass { get; set; }
		public string SortHeadingClientTemplateId { get; set; }
		public string SortHeadingCssClass { get; set; }
		public int SortImageHeight { get; set; }
		public int SortImageWidth { get; set; }
		public string TableHeadingClientTemplateId { get; set; }
		public string TableHeadingCssClass { get; set; }
		public string TableName { get; set; }

		/// <summary>A copy of this level and its columns, as a self-referencing Grid adds for each deeper level.</summary>
		public GridLevel Clone()
		{
			// The new level first gets the constructor defaults, and CopySettings then overwrites
			// them with every setting of this level. Each column is rebuilt the same way, so
			// changing a cloned column leaves the original untouched. The new level's
			// ConditionalFormats starts empty.
			GridLevel level = new GridLevel();
			GridLevelCollection.CopySettings(this, level);
			foreach (GridColumn column in Columns)
			{
				GridColumn copy = new GridColumn();
				GridLevelCollection.CopySettings(column, copy);
				level.Columns.Add(copy);
			}
			return level;
		}
	}

	/// <summary>
	/// The levels of a Grid. Their settings and columns are kept across postbacks as XML (GetXml, LoadXml).
	/// </summary>
	public class GridLevelCollection : CollectionBase
	{
		public GridLevel this[int index]
		{
			get { return (GridLevel)List[index]; }
		}

		public int Add(GridLevel level)
		{
			return List.Add(level);
		}

		public int IndexOf(GridLevel level)
		{
			return List.IndexOf(level);
		}

		public string GetXml()
		{
			StringBuilder xml = new StringBuilder();
			// Omitting the declaration makes the string start directly with the Levels element. A
			// level with one column yields Levels, then Level with attributes such as
			// AllowGrouping="True", then Column.
			XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true });
			writer.WriteStartElement("Levels");
			foreach (GridLevel level in this)
			{
				writer.WriteStartElement("Level");
				WriteSettings(writer, level);
				foreach (GridColumn column in level.Columns)
				{
					writer.WriteStartElement("Column");
					WriteSettings(writer, column);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			// The writer buffers its output, so Flush must come before the builder is read or the
			// end of the XML would be missing.
			writer.Flush();
			return xml.ToString();
		}

		public void LoadXml(string xml)
		{
			XmlDocument document = new XmlDocument();
			// A null resolver keeps parsing from fetching any external resource.
			document.XmlResolver = null;
			document.LoadXml(xml);
			// Clear runs only after parsing has succeeded, so malformed XML throws and leaves the
			// current levels in place.
			Clear();
			// Every child node is cast to XmlElement, so the XML must contain elements only, as
			// GetXml writes it; a comment node would make the cast throw. The root element's name
			// is not checked.
			foreach (XmlElement levelNode in document.DocumentElement.ChildNodes)
			{
				GridLevel level = new GridLevel();
				ReadSettings(levelNode, level);
				foreach (XmlElement columnNode in levelNode.ChildNodes)
				{
					GridColumn column = new GridColumn();
					ReadSettings(columnNode, column);
					level.Columns.Add(column);
				}
				Add(level);
			}
		}

		/// <summary>The settings are the public read-write properties of simple types (text, numbers, flags, enums, types).</summary>
		private static ArrayList Settings(Type type)
		{
			ArrayList settings = new ArrayList();
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				Type propertyType = property.PropertyType;
				// Inherited public properties are included. Their order does not matter, because
				// attributes are matched by name. Decimal and DateTime are not primitive types and
				// are left out.
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 &&
					(propertyType == typeof(string) || propertyType.IsPrimitive || propertyType.IsEnum || propertyType == typeof(Type)))
				{
					settings.Add(property);
				}
			}
			return settings;
		}

		internal static void CopySettings(object source, object target)
		{
			foreach (PropertyInfo property in Settings(source.GetType()))
			{
				// Settings are taken from the source's type, so the target must have the same
				// properties or SetValue throws. Null values are copied too and overwrite the
				// target's values.
				property.SetValue(target, property.GetValue(source, null), null);
			}
		}

		private static void WriteSettings(XmlWriter writer, object settings)
		{
			foreach (PropertyInfo property in Settings(settings.GetType()))
			{
				object value = property.GetValue(settings, null);
				if (value != null)
				{
					// Type values are written as assembly-qualified names so that Type.GetType can
					// find them in any assembly when reading. All other values use the invariant
					// culture, so a double 1.5 is written and read as "1.5" whatever the thread's
					// culture.
					writer.WriteAttributeString(property.Name, value is Type ? ((Type)value).AssemblyQualifiedName : Convert.ToString(value, CultureInfo.InvariantCulture));
				}
			}
		}

		private static void ReadSettings(XmlElement node, object settings)
		{
			foreach (PropertyInfo property in Settings(settings.GetType()))
			{
				// A missing attribute leaves the property as it was, which for freshly built
				// objects is the constructor's default.
				XmlAttribute attribute = node.Attributes[property.Name];
				if (attribute != null)
				{
					object value;
					if (property.PropertyType == typeof(Type))
					{
						// This overload of Type.GetType returns null instead of throwing when the
						// type cannot be found, and the property is then set to null.
						value = Type.GetType(attribute.Value);
					}
					else if (property.PropertyType.IsEnum)
					{
						// Enum.Parse matches names case-sensitively and throws on an unknown name.
						// It also accepts numeric text and comma-joined flag names, both of which
						// Convert.ToString can write.
						value = Enum.Parse(property.PropertyType, attribute.Value);
					}
					else
					{
						value = Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture);
					}
					property.SetValue(settings, value, null);
				}
			}
		}
	}
}
