/*
 * Builds, in code, a DataSet with two flat tables, Subscriber and Section, with no relations
 * between them. TypedTable turns name/type pairs into element-mapped columns and makes the tables
 * create SubscriberRow and SectionRow. The row properties cast each column directly, so an absent
 * value throws InvalidCastException. The only exception is ServerAddress, which
 * IsServerAddressNull can test first.
 */
using System;
using System.Data;
using System.Reflection;

namespace GarlaZa.Modules.Replication
{
	/// <summary>
	/// Typed DataSet read from Torletia\Modules\Replication\Replication.config:
	/// &lt;SettingsData&gt;&lt;Subscriber&gt;&lt;Name/&gt;&lt;Instance/&gt;&lt;Port/&gt;&lt;AlternatePort/&gt;&lt;BroadcastAddress/&gt;
	/// [&lt;ServerAddress/&gt;&lt;ServerPort/&gt;]&lt;/Subscriber&gt; [&lt;Section&gt;&lt;Name/&gt;&lt;Path/&gt;&lt;/Section&gt; ...]&lt;/SettingsData&gt;.
	/// ServerAddress and ServerPort name the file replication service, each Section a replicated folder.
	/// </summary>
	public class SettingsData : DataSet
	{
		public SettingsData()
		{
			DataSetName = "SettingsData";
			// Seven name/type pairs give seven columns, in this order.
			Tables.Add(new TypedTable<SubscriberRow>("Subscriber", "Name", typeof(string), "Instance", typeof(string), "Port", typeof(int),
				"AlternatePort", typeof(int), "BroadcastAddress", typeof(string), "ServerAddress", typeof(string), "ServerPort", typeof(int)));
			Tables.Add(new TypedTable<SectionRow>("Section", "Name", typeof(string), "Path", typeof(string)));
		}

		public DataTable Subscriber
		{
			// This is looked up by name on each read.
			get { return Tables["Subscriber"]; }
		}

		public DataTable Section
		{
			get { return Tables["Section"]; }
		}

		private class TypedTable<TRow> : DataTable where TRow : DataRow
		{
			public TypedTable(string name, params object[] columns) : base(name)
			{
				// The columns argument alternates name and Type. An odd count throws at columns[i
				// + 1].
				for (int i = 0; i < columns.Length; i += 2)
				{
					Columns.Add((string)columns[i], (Type)columns[i + 1]);
				}
			}

			protected override Type GetRowType()
			{
				return typeof(TRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				// The row constructors are internal, so NonPublic is needed.
				return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { builder }, null);
			}
		}

		public class SubscriberRow : DataRow
		{
			internal SubscriberRow(DataRowBuilder builder) : base(builder) { }

			public string Name { get { return (string)this["Name"]; } }
			public string Instance { get { return (string)this["Instance"]; } }
			/// <summary>
			/// Port and AlternatePort throw InvalidCastException when the element is absent.
			/// </summary>
			public int Port { get { return (int)this["Port"]; } }
			public int AlternatePort { get { return (int)this["AlternatePort"]; } }
			public string BroadcastAddress { get { return (string)this["BroadcastAddress"]; } }
			public string ServerAddress { get { return (string)this["ServerAddress"]; } }
			/// <summary>
			/// Only ServerAddress has a null test. ServerPort throws InvalidCastException when
			/// absent, even if ServerAddress was checked.
			/// </summary>
			public int ServerPort { get { return (int)this["ServerPort"]; } }

			public bool IsServerAddressNull()
			{
				return IsNull("ServerAddress");
			}
		}

		public class SectionRow : DataRow
		{
			internal SectionRow(DataRowBuilder builder) : base(builder) { }

			public string Name { get { return (string)this["Name"]; } }
			public string Path { get { return (string)this["Path"]; } }
		}
	}
}
