/*
 * Builds, in code, DataSet schemas for the trusted-assemblies file and the licence file on a
 * shared base, LicenseDataSet. Its AddTable creates each table with a hidden auto-increment ID
 * first, then the given name/type pairs as element-mapped columns. Every table below the root also
 * gets a hidden parent key and a nested relation named Parent_Child. Children follows that name
 * back from a row to its child rows. The derived constructors call AddTable parent-first. Their
 * row classes expose columns as properties and child tables as row arrays, and TypedTable makes
 * each table produce those row classes.
 */
namespace GarlaZa.Core.Licensing
{
    using System;
    using System.Data;
    using System.Reflection;

    /// <summary>
    /// Base of the typed DataSets read from the licence files: nested tables whose values are
    /// child elements, each table linked to its parent by a hidden key.
    /// </summary>
    public abstract class LicenseDataSet : DataSet
    {
        /// <summary>
        /// The columns argument alternates name and Type: ("Name", typeof(string), "Expires",
        /// typeof(DateTime)) gives two columns. An odd count throws at columns[i + 1], and a wrong
        /// element type throws InvalidCastException.
        /// </summary>
        protected DataTable AddTable<TRow>(string name, DataTable parent, params object[] columns) where TRow : DataRow
        {
            DataTable table = new TypedTable<TRow>(name);
            // The ID must be column 0, because relations to child tables use parent.Columns[0].
            // Product ends up with Product_Id, Name, Expires and Products_Id.
            table.Columns.Add(name + "_Id", typeof(int)).AutoIncrement = true;
            table.Columns[0].ColumnMapping = MappingType.Hidden;
            for (int i = 0; i < columns.Length; i += 2)
            {
                // With no mapping set, a column keeps the default Element mapping, so its value is
                // a child element.
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }
            // The table is added before Relations.Add, which needs both tables in this DataSet.
            Tables.Add(table);
            if (parent != null)
            {
                DataColumn key = table.Columns.Add(parent.TableName + "_Id", typeof(int));
                key.ColumnMapping = MappingType.Hidden;
                // The relation name is Parent_Child, for example License_IPRestrictions. Nested
                // places child elements inside the parent's element.
                Relations.Add(parent.TableName + "_" + name, parent.Columns[0], key).Nested = true;
            }
            return table;
        }

        protected static TRow[] Children<TRow>(DataRow row, string child) where TRow : DataRow
        {
            // This returns an empty array when the row has no children. It throws if the relation
            // name is unknown, and the cast fails if TRow is not the child table's row type.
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
                // The row constructors are internal, so NonPublic is needed. TRow must take a
                // DataRowBuilder.
                return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { builder }, null);
            }
        }
    }

    /// <summary>
    /// The trusted assemblies file (bin\TorletiaTrass.xml):
    /// TrustedAssemblies/TrustedAssembly/AssemblyName.
    /// </summary>
    public class TrassSettings : LicenseDataSet
    {
        /// <summary>
        /// The root table; the TrustedAssembly rows hang below it.
        /// </summary>
        private readonly DataTable m_trustedAssemblies;

        public TrassSettings()
        {
            DataSetName = "TrassSettings";
            // The root has no columns of its own and only groups the TrustedAssembly rows.
            m_trustedAssemblies = AddTable<TrustedAssembliesRow>("TrustedAssemblies", null);
            AddTable<TrustedAssemblyRow>("TrustedAssembly", m_trustedAssemblies, "AssemblyName", typeof(string));
        }

        public DataTable TrustedAssemblies
        {
            get { return m_trustedAssemblies; }
        }

        public class TrustedAssembliesRow : DataRow
        {
            internal TrustedAssembliesRow(DataRowBuilder builder) : base(builder) { }

            public TrustedAssemblyRow[] GetTrustedAssemblyRows()
            {
                return Children<TrustedAssemblyRow>(this, "TrustedAssembly");
            }
        }

        public class TrustedAssemblyRow : DataRow
        {
            internal TrustedAssemblyRow(DataRowBuilder builder) : base(builder) { }

            public string AssemblyName
            {
                // This throws InvalidCastException when the AssemblyName element is absent.
                get { return (string)this["AssemblyName"]; }
            }
        }
    }

    /// <summary>
    /// The licence file (bin\TorletiaLicense.xml): License with IssuedTo, Issued, Expires,
    /// MaxNumSites, MaxNumUsers, IPRestrictions/IPRestriction/IPAddress,
    /// MACRestrictions/MACRestriction/MACAddress and
    /// Products/Product (Name, Expires, LicensedAssemblies/LicensedAssembly (AssemblyName, Expires)).
    /// </summary>
    public class LicenseSettings : LicenseDataSet
    {
        private readonly DataTable m_license;

        public LicenseSettings()
        {
            DataSetName = "LicenseSettings";
            // The License root holds the five scalar values.
            m_license = AddTable<LicenseRow>("License", null, "IssuedTo", typeof(string), "Issued", typeof(DateTime),
                "Expires", typeof(DateTime), "MaxNumSites", typeof(int), "MaxNumUsers", typeof(int));
            // The inner AddTable runs first, so IPRestrictions is created under License before
            // IPRestriction links to it. The result is License, then IPRestrictions, then
            // IPRestriction.
            AddTable<IPRestrictionRow>("IPRestriction", AddTable<IPRestrictionsRow>("IPRestrictions", m_license), "IPAddress", typeof(string));
            AddTable<MACRestrictionRow>("MACRestriction", AddTable<MACRestrictionsRow>("MACRestrictions", m_license), "MACAddress", typeof(string));
            DataTable product = AddTable<ProductRow>("Product", AddTable<ProductsRow>("Products", m_license),
                "Name", typeof(string), "Expires", typeof(DateTime));
            // LicensedAssemblies hangs under Product, not Products, so each product carries its
            // own list of assemblies.
            AddTable<LicensedAssemblyRow>("LicensedAssembly", AddTable<LicensedAssembliesRow>("LicensedAssemblies", product),
                "AssemblyName", typeof(string), "Expires", typeof(DateTime));
        }

        public DataTable License
        {
            get { return m_license; }
        }

        public class LicenseRow : DataRow
        {
            internal LicenseRow(DataRowBuilder builder) : base(builder) { }

            public string IssuedTo { get { return (string)this["IssuedTo"]; } }
            /// <summary>
            /// Issued has no null test and throws InvalidCastException when absent. For Expires,
            /// call IsExpiresNull first.
            /// </summary>
            public DateTime Issued { get { return (DateTime)this["Issued"]; } }
            public DateTime Expires { get { return (DateTime)this["Expires"]; } }
            /// <summary>
            /// A missing limit reads as 0, the same as an explicit 0.
            /// </summary>
            public int MaxNumSites { get { return IsNull("MaxNumSites") ? 0 : (int)this["MaxNumSites"]; } }
            public int MaxNumUsers { get { return IsNull("MaxNumUsers") ? 0 : (int)this["MaxNumUsers"]; } }
            public bool IsExpiresNull() { return IsNull("Expires"); }
            public IPRestrictionsRow[] GetIPRestrictionsRows() { return Children<IPRestrictionsRow>(this, "IPRestrictions"); }
            public MACRestrictionsRow[] GetMACRestrictionsRows() { return Children<MACRestrictionsRow>(this, "MACRestrictions"); }
            public ProductsRow[] GetProductsRows() { return Children<ProductsRow>(this, "Products"); }
        }

        public class IPRestrictionsRow : DataRow
        {
            internal IPRestrictionsRow(DataRowBuilder builder) : base(builder) { }

            public IPRestrictionRow[] GetIPRestrictionRows() { return Children<IPRestrictionRow>(this, "IPRestriction"); }
        }

        public class IPRestrictionRow : DataRow
        {
            internal IPRestrictionRow(DataRowBuilder builder) : base(builder) { }

            public string IPAddress { get { return (string)this["IPAddress"]; } }
        }

        public class MACRestrictionsRow : DataRow
        {
            internal MACRestrictionsRow(DataRowBuilder builder) : base(builder) { }

            public MACRestrictionRow[] GetMACRestrictionRows() { return Children<MACRestrictionRow>(this, "MACRestriction"); }
        }

        public class MACRestrictionRow : DataRow
        {
            internal MACRestrictionRow(DataRowBuilder builder) : base(builder) { }

            public string MACAddress { get { return (string)this["MACAddress"]; } }
        }

        public class ProductsRow : DataRow
        {
            internal ProductsRow(DataRowBuilder builder) : base(builder) { }

            public ProductRow[] GetProductRows() { return Children<ProductRow>(this, "Product"); }
        }

        public class ProductRow : DataRow
        {
            internal ProductRow(DataRowBuilder builder) : base(builder) { }

            public string Name { get { return (string)this["Name"]; } }
            /// <summary>
            /// This throws when the product has no Expires element. IsExpiresNull tells the two
            /// cases apart.
            /// </summary>
            public DateTime Expires { get { return (DateTime)this["Expires"]; } }
            public bool IsExpiresNull() { return IsNull("Expires"); }
            public LicensedAssembliesRow[] GetLicensedAssembliesRows() { return Children<LicensedAssembliesRow>(this, "LicensedAssemblies"); }
        }

        public class LicensedAssembliesRow : DataRow
        {
            internal LicensedAssembliesRow(DataRowBuilder builder) : base(builder) { }

            public LicensedAssemblyRow[] GetLicensedAssemblyRows() { return Children<LicensedAssemblyRow>(this, "LicensedAssembly"); }
        }

        public class LicensedAssemblyRow : DataRow
        {
            internal LicensedAssemblyRow(DataRowBuilder builder) : base(builder) { }

            public string AssemblyName { get { return (string)this["AssemblyName"]; } }
            /// <summary>
            /// Same rule as ProductRow.Expires: check IsExpiresNull first.
            /// </summary>
            public DateTime Expires { get { return (DateTime)this["Expires"]; } }
            public bool IsExpiresNull() { return IsNull("Expires"); }
        }
    }
}
