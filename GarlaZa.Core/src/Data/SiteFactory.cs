/*
 * Reads and writes sites and their domain aliases through stored procedures. Each loaded site has
 * its alias collection filled by a second query on the site ID, run after the site row is read.
 * AddSite, UpdateSite and RemoveSite follow one pattern. Each notes whether DatabaseHandler is
 * already in a transaction, commits or rolls back only if it was not, and rethrows any failure.
 * Each also raises its SiteHandler event inside that try block, so a throwing handler triggers the
 * rollback when the method owns the transaction.
 */
using System;
using System.Data.Common;
using GarlaZa.Core.Licensing;
using GarlaZa.Core.Modules;

namespace GarlaZa.Core.Data {
    public static class SiteFactory
    {
        /// <summary>
        /// Returns null when the procedure yields no row, and aliases are fetched only for a site
        /// that was found.
        /// </summary>
        internal static Site GetSite(int siteId)
        {
            // Declare variables.
            Site _site = null;

            string _storedProcedure = "spGarlaZaGetSite";
            // Get reader.
            using (DbDataReader _reader = DatabaseHandler.GetReader(_storedProcedure, siteId))
            {
                // Check any results.
                if (_reader.Read())
                {
                    // Get site.
                    _site = SiteFactory.ConstructSite(_reader);
                }
            }
            // Check site is found.
            if (_site != null)
            {
                // Get aliases.
                _site.Alias = GetSiteAliasList(_site.ID);
            }

            // Return site.
            return _site;
        }
        /// <summary>
        /// Reads the address from column 2 of each row. A site without aliases gets an empty
        /// collection, not null.
        /// </summary>
        internal static SiteAliasCollection GetSiteAliasList(int siteId)
        {
            SiteAliasCollection _alias = new SiteAliasCollection();
            // Get alias list.
            string _storedProcedure = "spGarlaZaGetSiteAliasList";
            // Get reader.
            using (DbDataReader _reader = DatabaseHandler.GetReader(_storedProcedure, siteId))
            {
                // Iterate.
                while (_reader.Read())
                {
                    // Get address.
                    string _address = _reader.GetString(2);
                    // Construct site alias.
                    SiteAlias _siteAlias = new SiteAlias(_address);
                    // Add item.
                    _alias.Add(_siteAlias);
                }
            }
            // Return collection.
            return _alias;
        }
        internal static SiteCollection GetSiteList()
        {
            SiteCollection _sites = new SiteCollection();
            string _storedProcedure = "spGarlaZaGetSiteList";
            // Execute procedure.
            using (DbDataReader _reader = DatabaseHandler.GetReader(_storedProcedure))
            {
                while (_reader.Read())
                {
                    // Construct.
                    Site _site = ConstructSite(_reader);
                    // Add site.
                    _sites.Add(_site);
                }
            }

            // Iterate through sites and get refs.
            foreach (Site _site in _sites)
            {
                // Aliases are loaded only after the site reader has been disposed, so just one
                // reader is open at a time. A list of N sites costs N+1 queries.
                _site.Alias = GetSiteAliasList(_site.ID);
            }

            // Return sites.
            return _sites;
        }
        /// <summary>
        /// The alias is lower-cased before the lookup, so "Intranet" and "INTRANET" resolve to the
        /// same site. A null alias throws before any query runs.
        /// </summary>
        internal static Site ResolveSite(string alias)
        {
            // SiteHandler.GetSite receives -1 when the procedure returns null or DBNull for the
            // alias.
            int _siteId = -1;
            // Get resolve sproc.
            string _storedProcedure = "spGarlaZaResolveSite";
            // Execute.
            object _result = DatabaseHandler.GetScalar(_storedProcedure, alias.ToLower());
            // Check result.
            if (_result != null
                    && _result != DBNull.Value)
            {
                // Convert to int.
                _siteId = Convert.ToInt32(_result);
            }
            // Pass to site handler.
            Site _site = SiteHandler.GetSite(_siteId);
            // Return site.
            return _site;
        }
        internal static Site AddSite(Site site)
        {
            // The licence check counts the site about to be added: with 3 stored sites it
            // validates 4 sites and 0 users. It runs outside the try, so a failure here reaches no
            // Rollback call.
            LicenseProvider.Validate(SiteFactory.GetSiteList().Count + 1, 0);

            // Check whether executing in transaction.
            bool _inTransaction = DatabaseHandler.InTransaction;
            // _inTransaction is read before any write. When a caller's transaction is already
            // open, this method neither commits nor rolls back and leaves both to that caller.
            try
            {
                // Add site.
                string _storedProcedure = "spGarlaZaAddSite";
                // The new site's ID comes back as the scalar result and keys every alias insert
                // below.
                int _siteId = Convert.ToInt32(DatabaseHandler.GetScalar(true, _storedProcedure,
                    site.Name,
                    site.Culture.Name));
                // Add alias.
                foreach (SiteAlias _alias in site.Alias)
                {
                    _storedProcedure = "spGarlaZaAddSiteAlias";
                    // Aliases are inserted one call each, in collection order. A failure on any of
                    // them reaches the catch, which calls Rollback when this method owns the
                    // transaction.
                    DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                        _siteId,
                        _alias.DomainAddress);
                }
                // Get site to return.
                Site _site = GetSite(_siteId);
                // Raise event.
                SiteHandler.OnSiteAdded(_site);

                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Commit.
                    DatabaseHandler.Commit();
                }

                // Return site.
                return _site;
            }
            catch
            {
                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Rollback.
                    DatabaseHandler.Rollback();
                }

                // A plain throw keeps the original exception and its stack trace after the
                // rollback.
                throw;
            }
        }
        internal static void UpdateSite(Site site)
        {
            // Check whether already executing in transaction.
            bool _inTransaction = DatabaseHandler.InTransaction;
            try
            {
                // Update site.
                string _storedProcedure = "spGarlaZaUpdateSite";
                DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                    site.ID,
                    site.Name,
                    site.Culture.Name);
                // Clear alias.
                _storedProcedure = "spGarlaZaClearSiteAlias";
                // Aliases are replaced wholesale: all stored ones are cleared, then every alias in
                // site.Alias is added again. An item removed from the collection therefore
                // disappears from the database.
                DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                    site.ID);
                // Add alias.
                foreach (SiteAlias _alias in site.Alias)
                {
                    _storedProcedure = "spGarlaZaAddSiteAlias";
                    DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                        site.ID,
                        _alias.DomainAddress);
                }

                // Raise event.
                SiteHandler.OnSiteUpdated(site);

                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Commit.
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Rollback.
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }
        internal static void RemoveSite(Site site)
        {
            // Check whether already in a transaction.
            bool _inTransaction = DatabaseHandler.InTransaction;
            // Start transaction if necessary.
            if (!_inTransaction)
            {
                // Unlike AddSite and UpdateSite, this method opens a transaction itself when none
                // is active, before the reload, event and delete below.
                DatabaseHandler.BeginTransaction();
            }

            // The site is reloaded by ID so that OnSiteRemoved receives the stored state with its
            // aliases. The event is raised before the delete, while the row still exists. For an
            // unknown ID, GetSite returns null and the event gets that null.
            try
            {
                // Get site.
                Site _site = GetSite(site.ID);

                // Raise event.
                SiteHandler.OnSiteRemoved(_site);

                // Remove site.
                string _storedProcedure = "spGarlaZaRemoveSite";
                DatabaseHandler.ExecuteNonQuery(true, _storedProcedure,
                    site.ID);

                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Commit.
                    DatabaseHandler.Commit();
                }
            }
            catch
            {
                // Check not in transaction.
                if (!_inTransaction)
                {
                    // Rollback.
                    DatabaseHandler.Rollback();
                }

                throw;
            }
        }
        public static Site ConstructSite(DbDataReader reader)
        {
            // Row mapping is left to the entity provider registered for Site. The cast throws
            // InvalidCastException if that provider is not a SiteEntityProvider.
            return (Site)((SiteEntityProvider)EntityProviderHandler.GetEntityProvider(typeof(Site))).GetEntityInstance(typeof(Site), reader);
        }
    }
}
