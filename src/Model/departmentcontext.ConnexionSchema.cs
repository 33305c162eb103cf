/*
 * Builds the PostgreSQL connection settings for departmentContext and adds schema helpers that run
 * raw SQL on the context's own connection. OnConfiguring takes server, port and database from the
 * import settings on mydbinit, from the cnx section read at path, or from fields that are already
 * filled. It then picks a user and password and registers Npgsql. The existence checks and the
 * column drop open the shared connection if it is closed, run one command and leave the connection
 * open. executeviews recreates six reporting views in order. Each helper catches its own
 * exceptions, so a failure shows only as a false result or a change that did not happen.
 */
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Galvalia.Model
{
    public partial class departmentContext : DbContext
    {
        public DbSet<statdetinventaireview> statdetinventaireviews { get; set; }

        public IDbConnection Connection
        {
            // GetDbConnection returns the connection the context itself uses, not a new one, so
            // commands created from it share the context's session. The getter does not open it.
            get { return Database.GetDbConnection(); }
        }

        /// <summary>
        /// Disposes the EF context first, then marks this object disposed and suppresses
        /// finalization. Anything thrown inside the try is discarded, so a second call or a failing
        /// connection does not reach the caller.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only records that disposal happened. The disposing argument is never read and nothing is
        /// released here, so repeated calls change nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }
        /// <summary>
        /// Runs only when GC.SuppressFinalize was never reached, and then only sets the disposed
        /// flag.
        /// </summary>
        ~departmentContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// EF calls this once per context instance, before first use. Three paths set the
        /// connection string: the instance flag issecondbase, the shared mydbinit.issecondbase
        /// flag, and the configuration file. If anything throws, the message is shown and no
        /// provider is registered, so EF fails later when the context is first used.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            try
            {

                // This path builds its connection string from locals only and never writes the
                // shared server, port and database fields. A context created this way does not
                // change the settings that later contexts read.
                if (issecondbase == true)
                {
                    // Each import setting falls back on its own, so only the empty ones are
                    // replaced. For example, a blank ipimport with portimport 5433 connects to
                    // localhost:5433. 5432 is PostgreSQL's default port.
                    string ip = !string.IsNullOrEmpty(mydbinit.ipimport) ? mydbinit.ipimport : "localhost";
                    string port = !string.IsNullOrEmpty(mydbinit.portimport) ? mydbinit.portimport : "5432";
                    string database = !string.IsNullOrEmpty(mydbinit.baseimport) ? mydbinit.baseimport : "charmecompta";
                    var mypath = mydbinit.ReadValue("cnx", "Version", path, "");

                    string userpwd = "";
                    // The password depends on the Version key in the cnx section. It stays empty
                    // only when that key equals Lbttools; else it is the cnx section's Password.
                    if (mypath != "Lbttools")
                    {
                        userpwd = mydbinit.ReadValue("cnx", "Password", path, "");
                    }
                    // Only this path sets pool sizes. Npgsql pools by exact connection string, so
                    // these connections never share a pool with the ones built in the other
                    // branch.
                    optionsBuilder.UseNpgsql("Server=" + ip + ";Port=" + port + ";Database=" + database + ";User Id=postgres;Password=" + userpwd + ";Pooling = true;MinPoolSize=2;MaxPoolSize=100;ApplicationName=Galvalia Business;");
                }
                else
                {
                    if (mydbinit.issecondbase == true)
                    {
                        // Unlike the branch above, this one overwrites the shared fields. Contexts
                        // created afterwards keep the import server, port and database even after
                        // mydbinit.issecondbase is cleared, because the file is read only while a
                        // field is empty.
                        server = !string.IsNullOrEmpty(mydbinit.ipimport) ? mydbinit.ipimport : "localhost";
                        port = !string.IsNullOrEmpty(mydbinit.portimport) ? mydbinit.portimport : "5432";
                        database = !string.IsNullOrEmpty(mydbinit.baseimport) ? mydbinit.baseimport : "charmecompta";
                    }
                    else
                    {
                        //---------------------------------------------------
                        // récuperer la configuration de la base de donnée
                        //---------------------------------------------------

                        if (server == "")
                        {
                            // Each value is read from the cnx section only while its field is
                            // still empty. The file is therefore consulted once per value, and
                            // anything set earlier wins over the file. A key missing from the file
                            // yields an empty string, so it is read again on the next context.
                            server = mydbinit.ReadValue("cnx", "Server", path, "");
                        }
                        if (port == "")
                        {
                            port = mydbinit.ReadValue("cnx", "Port", path, "");
                        }

                        if (database == "")
                        {
                            database = mydbinit.ReadValue("cnx", "Database", path, "");
                        }
                        if (cheminbackup == "")
                        {
                            cheminbackup = mydbinit.ReadValue("cnx", "backup", path, "");
                        }
                        if (sitelibelle == "")
                        {
                            sitelibelle = mydbinit.ReadValue("cnx", "Siteid", path, "");
                        }
                        // Publishes the site label and backup path on mydbinit so other code can
                        // read them. This runs only on the file path, not when import settings are
                        // used.
                        mydbinit.startsiteid = sitelibelle;
                        mydbinit.cheminbackup = cheminbackup;
                        //---------------------------------------------------
                        // fin récuperer la configuration de la base de donnée
                        //---------------------------------------------------
                    }
                    // Credentials are chosen only when no user is set yet. The first context
                    // stores postgres and the file password on mydbinit, and later contexts reuse
                    // them without reading the file again. The password key depends on the Version
                    // value, as in the import branch, but here the special value selects
                    // PasswordLbttools instead of an empty password.
                    if (string.IsNullOrEmpty(mydbinit.userconnection))
                    {
                        mydbinit.userconnection = "postgres";
                        var mypath = mydbinit.ReadValue("cnx", "Version", path, "");

                        string userpwd = "";
                        if (mypath == "Lbttools")
                        {
                            userpwd = mydbinit.ReadValue("cnx", "PasswordLbttools", path, "");
                        }
                        else
                        {
                            userpwd = mydbinit.ReadValue("cnx", "Password", path, "");
                        }
                        mydbinit.passwordconnection = userpwd;
                    }
                    // These two users connect with the stored password. Any other user name is
                    // lowercased and given the cnx section's UserPassword. Lowercasing matches roles created
                    // with unquoted names, which PostgreSQL stores in lowercase.
                    if (mydbinit.userconnection == "postgres" || mydbinit.userconnection == "neondb_owner")
                    {
                        // This branch uses the password cached on mydbinit and a different
                        // ApplicationName. PostgreSQL shows that name in pg_stat_activity, so
                        // sessions from the two branches can be told apart there.
                        optionsBuilder.UseNpgsql("Server=" + server + ";Port=" + port + ";Database=" + database + ";User Id=" + mydbinit.userconnection + "; Password=" + mydbinit.passwordconnection + ";ApplicationName=NorneNix;");
                    }
                    else
                    {
                        // The password is read from the file on every configure, not cached.
                        // Changing UserPassword in the file therefore takes effect for the next
                        // context created.
                        optionsBuilder.UseNpgsql("Server=" + server + ";Port=" + port + ";Database=" + database + ";User Id=" + mydbinit.userconnection.ToLower() + "; Password=" + mydbinit.ReadValue("cnx", "UserPassword", path, "") + ";ApplicationName=Galvalia Business;");
                    }
                }

                // Detailed errors and sensitive data logging make EF include column and parameter
                // values in its messages and logs.
                optionsBuilder.EnableDetailedErrors(true);
                optionsBuilder.EnableSensitiveDataLogging(true);

                // The switch is process-wide and makes Npgsql use its older timestamp mapping,
                // where DateTime values of any Kind are accepted for timestamp columns. It has to
                // be set before Npgsql first maps a timestamp, which is why it sits in
                // configuration.
                AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a provider-neutral parameter through the command itself. A null value is turned
        /// into DBNull.Value, the ADO.NET marker for SQL NULL. Compared with =, that NULL matches
        /// no row, so a null name makes the callers return false.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// The lookup uses information_schema.columns, so the result is true when the named table
        /// or view in the public schema has at least one column visible to the current user. Table
        /// names are compared exactly: unquoted names are stored in lowercase, so "Produits" does
        /// not match produits. ExecuteScalar returns null when there are no rows.
        /// </summary>
        public bool CheckIfTableExists(string table)
        {
            try
            {
                var conn = Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetDbConnection(Database);
                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                {
                    conn.Open();
                }
                using (var command = conn.CreateCommand())
                {

                    command.CommandText = "select 1 from information_schema.columns where table_schema ='public' and table_name = @table";
                    AddParameter(command, "table", table);

                    var result = command.ExecuteScalar();

                    return result != null;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached only after an exception, so a lost connection reads the same as a table that
            // does not exist.
            return false;
        }

        /// <summary>
        /// Names cannot be passed as parameters in DDL, so they are checked against patterns before
        /// being concatenated into the statement. The table may carry one schema prefix, as in
        /// public.produits, and both names must start with a letter or underscore. A name such as
        /// my-table is rejected, and then nothing runs.
        /// </summary>
        public void deleteColumnOnTableExists(string table, string column)
        {
            try
            {
                if (table == null || column == null
                    || !Regex.IsMatch(table, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$")
                    || !Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    return;
                }
                var conn = Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetDbConnection(Database);
                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                {
                    conn.Open();
                }
                using (var command = conn.CreateCommand())
                {

                    // Names go in unquoted, so PostgreSQL folds them to lowercase: a column passed
                    // as Remise drops remise. If the column is missing, PostgreSQL raises an error
                    // that the catch below discards, so the call returns as if it had succeeded.
                    command.CommandText = "ALTER TABLE "+ table+" DROP COLUMN "+ column;

                     command.ExecuteNonQuery();

                
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Each statement uses CREATE OR REPLACE VIEW. PostgreSQL allows a replacement only if
        /// every existing column keeps its name, type and position, and new columns may be added
        /// only at the end. Any other change to these column lists makes the statement fail until
        /// the view is dropped.
        /// </summary>
        public void executeviews()
        {
            // All six statements share one try, and they run in order: invoice lines, customer
            // credit notes, customer returns, supplier receipts, supplier credit notes, then
            // products. If one fails, the views after it are not refreshed. prixttcnet divides by
            // qte, so reading a row whose qte is zero raises a division-by-zero error. In
            // detfcviews, qtestock is the plain sum with no COALESCE, so a line without a matching
            // stocks row gets NULL there, while the other detail views report 0. The product view
            // hides rows where ismasque is true and adds constant placeholder columns such as
            // qtestock 0.
            try
            {
                // dettail facture client

                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(Database, @"CREATE OR REPLACE VIEW detfcviews
AS SELECT v1.detfcid AS id,
    v1.fcommandeid AS documentid,
    v2.fcommandedate AS datedocument,
    v1.date AS datesaisie,
    v1.produitid,
    v3.produitlibelle AS libelle,
    v3.produitcode AS code,
    v3.reference,
    v3.barcode2 AS barcode,
    v1.ht AS prixht,
    v1.ttc AS prixttc,
    v1.qte,
    v1.qtetrans,
    v7.qtestock + v7.qtestock2 AS qtestock,
    v1.totalht,
    v1.totalhtnet,
    v1.remise,
    v1.remise2,
    v1.totalttc,
    v1.totalttcnet,
    v1.taxe1 AS dc,
    v1.taxe2 AS fodec,
    v1.tva,
    v1.description,
    v1.ordre,
    v1.produit2id,
    v1.prodid,
    v1.totalttcnet / v1.qte AS prixttcnet,
    ''::text AS taillelibelle,
    ''::text AS couleurlibelle,
    false AS isnewrow,
    v9.fdevisnumero::text AS docorigine1
   FROM detfcs v1
     JOIN fcommandes v2 ON v1.fcommandeid = v2.fcommandeid
     LEFT JOIN produits v3 ON v1.produitid = v3.produitid
     LEFT JOIN stocks v7 ON v1.produitid = v7.produitid AND v1.siteid = v7.siteid
     LEFT JOIN detfdeviss v8 ON v1.detfdevisid = v8.detfdevisid
     LEFT JOIN fdeviss v9 ON v8.fdevisid = v9.fdevisid");

                // fin detail facture client

                // dettail avoir client

                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(Database, @"CREATE OR REPLACE VIEW public.detcavoirviews
AS SELECT v1.detcavoirid AS id,
    v1.cavoirid AS documentid,
    v2.cavoirdate AS datedocument,
    v1.date AS datesaisie,
    v1.produitid,
    v3.produitlibelle AS libelle,
    v3.produitcode AS code,
    v3.reference,
    v3.barcode2 AS barcode,
    v1.ht AS prixht,
    v1.ttc AS prixttc,
    v1.qte,
    v1.qtetrans,
    COALESCE(v7.qtestock + v7.qtestock2, 0::numeric) AS qtestock,
    v1.totalht,
    v1.totalhtnet,
    v1.remise,
    v1.remise2,
    v1.totalttc,
    v1.totalttcnet,
    v1.taxe1 AS dc,
    v1.taxe2 AS fodec,
    v1.tva,
    v1.description,
    v1.ordre,
    v1.produit2id,
    v1.prodid,
    v1.totalttcnet / v1.qte AS prixttcnet,
    ''::text AS taillelibelle,
    ''::text AS couleurlibelle,
    v1.htachat,
    v1.ttcachat,
    false AS isnewrow,
    v91.cbrnumero ::text AS docorigine1,
    ''::text AS docorigine3,
    ''::text AS docorigine2,
    ''::text AS docorigine4
   FROM detcavoirs v1
     JOIN cavoirs v2 ON v1.cavoirid = v2.cavoirid
     LEFT JOIN produits v3 ON v1.produitid = v3.produitid
     LEFT JOIN stocks v7 ON v1.produitid = v7.produitid AND v1.siteid = v7.siteid
     LEFT JOIN detcbrs v81 ON v1.detcbrid = v81.detcbrid
     LEFT JOIN cbrs v91 ON v81.cbrid = v91.cbrid
");



                // fin dettail avoir client

                // dettail bon retour client

                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(Database, @"CREATE OR REPLACE VIEW public.detcbrviews
AS SELECT v1.detcbrid AS id,
    v1.cbrid AS documentid,
    v2.cbrdate AS datedocument,
    v1.date AS datesaisie,
    v1.produitid,
    v3.produitlibelle AS libelle,
    v3.produitcode AS code,
    v3.reference,
    v3.barcode2 AS barcode,
    v1.ht AS prixht,
    v1.ttc AS prixttc,
    v1.qte,
    v1.qtetrans,
    COALESCE(v7.qtestock + v7.qtestock2, 0::numeric) AS qtestock,
    v1.totalht,
    v1.totalhtnet,
    v1.remise,
    v1.remise2,
    v1.totalttc,
    v1.totalttcnet,
    v1.taxe1 AS dc,
    v1.taxe2 AS fodec,
    v1.tva,
    v1.description,
    v1.ordre,
    v1.produit2id,
    v1.prodid,
    v1.totalttcnet / v1.qte AS prixttcnet,
    ''::text AS taillelibelle,
    ''::text AS couleurlibelle,
    v1.htachat,
    v1.ttcachat,
    false AS isnewrow,
    ''::text AS docorigine1,
    ''::text AS docorigine2
   FROM detcbrs v1
     JOIN cbrs v2 ON v1.cbrid = v2.cbrid
     LEFT JOIN produits v3 ON v1.produitid = v3.produitid
     LEFT JOIN stocks v7 ON v1.produitid = v7.produitid AND v1.siteid = v7.siteid");



                // fin dettail bon retour client

                // dettail bon reception fournisseur

                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(Database, @"CREATE OR REPLACE VIEW public.detfbrviews
AS SELECT v1.detfbrid AS id,
    v1.fbrid AS documentid,
    v2.fbrdate AS datedocument,
    v1.date AS datesaisie,
    v1.produitid,
    v3.produitlibelle AS libelle,
    v3.produitcode AS code,
    v3.reference,
    v3.barcode2 AS barcode,
    v1.ht AS prixht,
    v1.ttc AS prixttc,
    v1.qte,
    v1.qtetrans,
    COALESCE(v7.qtestock + v7.qtestock2, 0::numeric) AS qtestock,
    v1.totalht,
    v1.totalhtnet,
    v1.remise,
    v1.remise2,
    v1.totalttc,
    v1.totalttcnet,
    v1.taxe1 AS dc,
    v1.taxe2 AS fodec,
    v1.tva,
    v1.description,
    v1.ordre,
    v1.produit2id,
    v1.prodid,
    v1.totalttcnet / v1.qte AS prixttcnet,
    ''::text AS taillelibelle,
    ''::text AS couleurlibelle,
    false AS isnewrow,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    v1.remise3,
    v1.remiseglobal AS remiseg
   FROM detfbrs v1
     JOIN fbrs v2 ON v1.fbrid = v2.fbrid
     LEFT JOIN produits v3 ON v1.produitid = v3.produitid
     LEFT JOIN stocks v7 ON v1.produitid = v7.produitid AND v1.siteid = v7.siteid");

                // fin dettail bon reception fournisseur

                // dettail avoir fournisseur

                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(Database, @"CREATE OR REPLACE VIEW public.detfavoirviews
AS SELECT v1.detfavoirid AS id,
    v1.favoirid AS documentid,
    v2.favoirdate AS datedocument,
    v1.date AS datesaisie,
    v1.produitid,
    v3.produitlibelle AS libelle,
    v3.produitcode AS code,
    v3.reference,
    v3.barcode2 AS barcode,
    v1.ht AS prixht,
    v1.ttc AS prixttc,
    v1.qte,
    v1.qtetrans,
    COALESCE(v7.qtestock + v7.qtestock2, 0::numeric) AS qtestock,
    v1.totalht,
    v1.totalhtnet,
    v1.remise,
    v1.remise2,
    v1.totalttc,
    v1.totalttcnet,
    v1.taxe1 AS dc,
    v1.taxe2 AS fodec,
    v1.tva,
    v1.description,
    v1.ordre,
    v1.produit2id,
    v1.prodid,
    v1.totalttcnet / v1.qte AS prixttcnet,
    ''::text AS taillelibelle,
    ''::text AS couleurlibelle,
    false AS isnewrow,
    v91.fbrnumero::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    v1.remise3,
    0::numeric  AS remiseg
   FROM detfavoirs v1
     JOIN favoirs v2 ON v1.favoirid = v2.favoirid
     LEFT JOIN produits v3 ON v1.produitid = v3.produitid
     LEFT JOIN stocks v7 ON v1.produitid = v7.produitid AND v1.siteid = v7.siteid
     LEFT JOIN detfbrs v81 ON v1.detfbrid = v81.detfbrid
     LEFT JOIN fbrs v91 ON v81.fbrid = v91.fbrid");

                // fin dettail avoir fournisseur

                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(Database, @"CREATE OR REPLACE VIEW public.produitsviews
AS SELECT p.produitid,
    p.barcode2,
    p.reference,
    p.produitlibelle,
    p.produitlibellecourt,
    p.produitcode,
    p.ht_vente,
    p.ttc_vente,
    p.tvavente,
    p.fodecvente,
    p.dcvente,
    p.taxefamilleid,
    p.promoactif,
    p.remiseduau,
    p.remise_vente,
    p.remise_achat,
    p.ht_achat,
    p.ttc_achat,
    p.tvaachat,
    p.fodecachat,
    p.dcachat,
    p.declinaison,
    p.codepromoid,
    p.datepremption,
    p.datedebutremise,
    p.datefinremise,
    p.isfidelite,
    p.ispack,
    p.tarifid,
    t2.libelle AS tarif,
    p.remise_max,
    f.familleid,
    f.famillelibelle,
    s2.sousfamilleid,
    s2.sousfamillelibelle,
    c1.categoryid,
    c1.categorylibelle,
    c2.category2id,
    c2.category2libelle,
    c3.category3id,
    c3.category3libelle,
    c4.category4id,
    c4.category4libelle,
    f2.fournisseurid,
    f2.nom AS fournisseur,
    p.uniteid,
    u.unitevente,
    u.uniteachat,
    u.unitestockage,
    p.cout_revient,
    p.isvente,
    p.isachat,
    p.isstock,
    p.dernachat,
    p.groupeid,
    NULL::text AS groupelibelle,
    p.prix_revient,
    p.typeproduitid,
    0::numeric AS qtestock,
    ''::text AS codebalance,
    ''::text AS dlcbalance,
    false AS ispesable,
    t.typeproduitlibelle,
    p.ht_vente2,
    p.ttc_vente2,
    p.remise_vente2,
    p.categoriewebid,
    c.libelle AS categorieweblibelle,
    c.souslibelle AS categoriewebsouslibelle
   FROM produits p
     LEFT JOIN tarifs t2 ON p.tarifid = t2.tarifid
     LEFT JOIN familles f ON p.familleid = f.familleid
     LEFT JOIN sousfamilles s2 ON p.sousfamilleid = s2.sousfamilleid
     LEFT JOIN categories c1 ON p.categoryid = c1.categoryid
     LEFT JOIN categories2 c2 ON p.category2id = c2.category2id
     LEFT JOIN categories3 c3 ON p.category3id = c3.category3id
     LEFT JOIN categories4 c4 ON p.category4id = c4.category4id
     LEFT JOIN fournisseurs f2 ON p.fournisseurid = f2.fournisseurid
     LEFT JOIN unites u ON u.uniteid = p.uniteid
     LEFT JOIN typeproduits t ON t.typeproduitid = p.typeproduitid
     LEFT JOIN categoriewebs c ON c.categoriewebid = p.categoriewebid
  WHERE p.ismasque = false
  ORDER BY p.produitid DESC");





            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Works like CheckIfTableExists but also requires an exact column_name match. Both names
        /// are compared exactly as given, and the opened connection is left open for later commands
        /// on this context.
        /// </summary>
        public bool CheckIfColumnOnTableExists(string table, string column)
        {
            try
            {
                var conn = Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetDbConnection(Database);
                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                {
                    conn.Open();
                }
                using (var command = conn.CreateCommand())
                {

                    command.CommandText = "select 1 from information_schema.columns where table_schema ='public' and table_name = @table and column_name = @column";
                    AddParameter(command, "table", table);
                    AddParameter(command, "column", column);

                    var result = command.ExecuteScalar();

                    return result != null;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Looks in pg_indexes, so the second argument is compared with the index name, not with a
        /// column name. The result is true only when an index of that exact name belongs to the
        /// given table in the public schema.
        /// </summary>
        public bool CheckIfindexOnTableExists(string table, string column)
        {
            try
            {
                var conn = Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetDbConnection(Database);
                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                {
                    conn.Open();
                }
                using (var command = conn.CreateCommand())
                {

                    command.CommandText = "select 1 from pg_indexes where schemaname ='public' and tablename = @table and indexname = @column";
                    AddParameter(command, "table", table);
                    AddParameter(command, "column", column);

                    var result = command.ExecuteScalar();

                    return result != null;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }


        /// <summary>
        /// The second argument is compared with constraint_name in
        /// information_schema.table_constraints. That view lists only constraints on tables the
        /// current user owns or holds privileges on. Any error is caught and reported as false, as
        /// in the other checks.
        /// </summary>
        public bool CheckIfconstraintOnTableExists(string table, string column)
        {
            try
            {
                var conn = Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetDbConnection(Database);
                if (conn.State.Equals(System.Data.ConnectionState.Closed))
                {
                    conn.Open();
                }
                using (var command = conn.CreateCommand())
                {

                    command.CommandText = "select 1 from information_schema.table_constraints where constraint_schema ='public' and table_name = @table and constraint_name = @column";
                    AddParameter(command, "table", table);
                    AddParameter(command, "column", column);

                    var result = command.ExecuteScalar();

                    return result != null;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

    }
}
