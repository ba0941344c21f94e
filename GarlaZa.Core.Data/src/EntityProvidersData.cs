/*
 * Builds, in code, a DataSet schema for a nested XML list of entity providers, each listing the
 * types it supports, and typed row classes for walking it. The constructor chains four tables
 * through AddTable, always parent before child. Each table gets a hidden auto-increment ID as its
 * first column and an optional string attribute column. Every table below the root also gets a
 * hidden key to its parent and a nested relation named Parent_Child. TypedTable makes each table
 * create its row subclass, and Children rebuilds the relation name to return a row's children as
 * that subclass.
 */
using System;
using System.Data;
using System.Reflection;

namespace GarlaZa.Core.Data
{
	/// <summary>
	/// Typed DataSet read from EntityProviders.config:
	/// &lt;EntityProvidersData&gt;&lt;EntityProviders&gt;&lt;EntityProvider Name="type, assembly"&gt;
	/// &lt;SupportedTypes&gt;&lt;SupportedType Name="type, assembly"/&gt;&lt;/SupportedTypes&gt;
	/// &lt;/EntityProvider&gt;&lt;/EntityProviders&gt;&lt;/EntityProvidersData&gt;
	/// </summary>
	public class EntityProvidersData : DataSet
	{
		/// <summary>
		/// The root table is the only one exposed; the others are reached through the rows' child
		/// methods.
		/// </summary>
		private readonly DataTable m_entityProviders;

		public EntityProvidersData()
		{
			DataSetName = "EntityProvidersData";
			m_entityProviders = AddTable<EntityProvidersRow>("EntityProviders", null, null);
			// Order matters: AddTable links to the parent's first column, so the parent table must
			// already exist. EntityProvider gets the columns EntityProvider_Id, Name and
			// EntityProviders_Id.
			DataTable provider = AddTable<EntityProviderRow>("EntityProvider", m_entityProviders, "Name");
			DataTable supportedTypes = AddTable<SupportedTypesRow>("SupportedTypes", provider, null);
			AddTable<SupportedTypeRow>("SupportedType", supportedTypes, "Name");
		}

		public DataTable EntityProviders
		{
			get { return m_entityProviders; }
		}

		private DataTable AddTable<TRow>(string name, DataTable parent, string attribute) where TRow : DataRow
		{
			DataTable table = new TypedTable<TRow>(name);
			// The ID must be column 0, because the relation to child tables is built on
			// parent.Columns[0].
			table.Columns.Add(name + "_Id", typeof(int)).AutoIncrement = true;
			table.Columns[0].ColumnMapping = MappingType.Hidden;
			// An Attribute mapping puts the value in an XML attribute rather than a child element.
			if (attribute != null)
				table.Columns.Add(attribute, typeof(string)).ColumnMapping = MappingType.Attribute;
			// The table is added before Relations.Add, which needs both tables in this DataSet.
			Tables.Add(table);
			if (parent != null)
			{
				DataColumn key = table.Columns.Add(parent.TableName + "_Id", typeof(int));
				key.ColumnMapping = MappingType.Hidden;
				// The name has the form Parent_Child, for example EntityProviders_EntityProvider,
				// which Children rebuilds from the row's table name. Nested makes child elements
				// sit inside their parent's element.
				Relations.Add(parent.TableName + "_" + name, parent.Columns[0], key).Nested = true;
			}
			return table;
		}

		private static TRow[] Children<TRow>(DataRow row, string child) where TRow : DataRow
		{
			// This gives an empty array when the row has no children. It throws if no relation has
			// that name, and the cast fails if TRow does not match the child table's row type.
			return Array.ConvertAll(row.GetChildRows(row.Table.TableName + "_" + child), r => (TRow)r);
		}

		private class TypedTable<TRow> : DataTable where TRow : DataRow
		{
			public TypedTable(string name) : base(name) { }

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				// The row constructors are internal, so NonPublic is needed. TRow must have a
				// constructor that takes a DataRowBuilder.
				return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { builder }, null);
			}
		}

		public class EntityProvidersRow : DataRow
		{
			internal EntityProvidersRow(DataRowBuilder builder) : base(builder) { }

			public EntityProviderRow[] GetEntityProviderRows()
			{
				return Children<EntityProviderRow>(this, "EntityProvider");
			}
		}

		public class EntityProviderRow : DataRow
		{
			internal EntityProviderRow(DataRowBuilder builder) : base(builder) { }

			public string Name
			{
				// This throws InvalidCastException when the Name attribute was absent and the
				// value is DBNull.
				get { return (string)this["Name"]; }
			}

			public SupportedTypesRow[] GetSupportedTypesRows()
			{
				return Children<SupportedTypesRow>(this, "SupportedTypes");
			}
		}

		public class SupportedTypesRow : DataRow
		{
			internal SupportedTypesRow(DataRowBuilder builder) : base(builder) { }

			public SupportedTypeRow[] GetSupportedTypeRows()
			{
				return Children<SupportedTypeRow>(this, "SupportedType");
			}
		}

		public class SupportedTypeRow : DataRow
		{
			internal SupportedTypeRow(DataRowBuilder builder) : base(builder) { }

			public string Name
			{
				get { return (string)this["Name"]; }
			}
		}
	}
}
