/*
 * Gives the EF Core context read access to many database views, adds two columns to a table at
 * model build time, and carries a few helper methods. Each DbSet property exposes one view type,
 * and OnModelCreating maps that type to its view as keyless, so those types are query-only. The
 * same OnModelCreating run also checks the defaultconfigs table and adds its paramname and
 * paramvalue columns when they are absent. FixupEntities is separate from model building: given a
 * context, it walks that context's tracked entities and relabels their DateTime values as UTC.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Reflection;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Net.NetworkInformation;
using Galvalia.ViewModels;
using Galvalia.Views;
using System.Data;

namespace Galvalia.Model
{
    public partial class departmentContext : DbContext
    {
        /// <summary>
        /// Each DbSet declared above has a matching ToView(...).HasNoKey() mapping in
        /// OnModelCreating, so queries on it read from a database view and return untracked rows
        /// that SaveChanges cannot insert, update or delete. EF Core assigns these properties when
        /// the context is constructed; the null! initializer only silences the nullable warning.
        /// </summary>
        public DbSet<detbonsortieview> detbonsortieviews { get; set; } = null!;
        public DbSet<detbonentreeview> detbonentreeviews { get; set; } = null!;
        public DbSet<vstockffacturelot> vstockffacturelots { get; set; } = null!;
        public DbSet<vpropositionachat> vpropositionachats { get; set; } = null!;
        public DbSet<vdetficheprodchiffrage> vdetficheprodchiffrages { get; set; } = null!;

        public DbSet<vproduit2stocksweb> vproduit2stockswebs { get; set; } = null!;
        public DbSet<vproduitsweb> vproduitswebs { get; set; } = null!;
        public DbSet<vbalance> vbalances { get; set; } = null!;
        public DbSet<vstockgeneralct> vstockgeneralcts { get; set; } = null!;
        public DbSet<detdispatchingsview> detdispatchingsviews { get; set; } = null!;
        public DbSet<cticketsview> cticketsviews { get; set; } = null!;
        public DbSet<creglementsview> creglementsviews { get; set; } = null!;
        public DbSet<depensesview> depensesviews { get; set; } = null!;
        public DbSet<journalcaisseview> journalcaisseviews { get; set; } = null!;
        public DbSet<demandetransfertsview> demandetransfertsviews { get; set; } = null!;
        public DbSet<detdemandetransfertsview> detdemandetransfertsviews { get; set; } = null!;
        public DbSet<statdetcticketview> statdetcticketviews { get; set; } = null!;
        public DbSet<statdetfblview> statdetfblviews { get; set; } = null!;
        public DbSet<statdetffactureview> statdetffactureviews { get; set; } = null!;
        public DbSet<statdetfbrview> statdetfbrviews { get; set; } = null!;
        /// <summary>
        /// This property keeps the singular name, and its view name in OnModelCreating is also
        /// unpluralized. The same holds for vcreglementgraffect, vcfacturegraffect and
        /// verifsoldeclt below.
        /// </summary>
        public DbSet<getjournalproduit> getjournalproduit { get; set; } = null!;
        public DbSet<vproduit2stock> vproduit2stocks { get; set; } = null!;
        public DbSet<stocksview> stocksviews { get; set; } = null!;
        public DbSet<vdetcodesoldepromo> vdetcodesoldepromos { get; set; } = null!;
        public DbSet<vcollreassortsview> vcollreassortsviews { get; set; } = null!;
        public DbSet<vdetreassort> vdetreassorts { get; set; } = null!;
        public DbSet<vproduitstock> vproduitstocks { get; set; } = null!;
        public DbSet<stat_stockproddisponible> stat_stockproddisponibles { get; set; } = null!;
        public DbSet<stat_stockprod2disponible> stat_stockprod2disponibles { get; set; } = null!;
        public DbSet<produitctview> produitctviews { get; set; } = null!;
        public DbSet<vdetplanningprod> vdetplanningprods { get; set; } = null!;
        public DbSet<produitsview> produitsviews { get; set; } = null!;
        public DbSet<suiviecmdprod> suiviecmdprods { get; set; } = null!;
        public DbSet<suiviecmdprod2> suiviecmdprod2s { get; set; } = null!;
        public DbSet<stockstcview> stockstcviews { get; set; } = null!;
        public DbSet<detcbltview> detcbltviews { get; set; } = null!;
        public DbSet<detcblview> detcblviews { get; set; } = null!;
        public DbSet<detcbrview> detcbrviews { get; set; } = null!;
        public DbSet<detfbrview> detfbrviews { get; set; } = null!;
        public DbSet<detcfactureview> detcfactureviews { get; set; } = null!;
        public DbSet<detcavoirview> detcavoirviews { get; set; } = null!;
        public DbSet<detfavoirview> detfavoirviews { get; set; } = null!;
        public DbSet<detffactureview> detffactureviews { get; set; } = null!;
        public DbSet<detfblview> detfblviews { get; set; } = null!;
        public DbSet<detfcview> detfcviews { get; set; } = null!;
        public DbSet<detccview> detccviews { get; set; } = null!;
        public DbSet<detcdevisview> detcdevisviews { get; set; } = null!;
        public DbSet<detfdevisview> detfdevisviews { get; set; } = null!;
        public DbSet<vcreglementgraffect> vcreglementgraffect { get; set; } = null!;
        public DbSet<vcfacturegraffect> vcfacturegraffect { get; set; } = null!;
        public DbSet<verifsoldeclt> verifsoldeclt { get; set; } = null!;
        public DbSet<vcollbontransfertsview> vcollbontransfertsviews { get; set; } = null!;
        public DbSet<detbontransfertsview> detbontransfertsviews { get; set; } = null!;
        public DbSet<detcticketsview> detcticketsviews { get; set; } = null!;
        public DbSet<detcticketview> detcticketviews { get; set; } = null!;
        public DbSet<rapportjournalier> rapportjournaliers { get; set; } = null!;
        public DbSet<reglementmode> reglementmodes { get; set; } = null!;
        public DbSet<rapportmensuel> rapportmensuels { get; set; } = null!;
        public DbSet<reglementmodemensuel> reglementmodemensuels { get; set; } = null!;
        public DbSet<cavente> caventes { get; set; } = null!;

        public DbSet<rotationzoneproduit> rotationzoneproduits { get; set; } = null!;



        /// <summary>
        /// Every registration below pairs ToView, which sets the exact database view EF Core
        /// selects from, with HasNoKey, which lets the type be mapped without a primary key.
        /// Without HasNoKey, EF Core would demand a key when building the model. By default EF Core
        /// builds and caches the model once per context type, so this method and its SQL do not run
        /// for every context instance.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            try
            {
                try
                {
                    // Most view names are the entity name plus "s", but several are used as-is.
                    // Check the database before changing any of these strings, because a wrong
                    // name only fails when the view is queried.
                    modelBuilder.Entity<detbonsortieview>().ToView("detbonsortieviews").HasNoKey();


                    modelBuilder.Entity<detbonentreeview>().ToView("detbonentreeviews").HasNoKey();

                    // Types such as vsortieprod have no DbSet property above. Registering them
                    // with Entity<T>() still puts them in the model, so they are read through
                    // Set<T>().
                    modelBuilder.Entity<vsortieprod>().ToView("vsortieprods").HasNoKey();

                    modelBuilder.Entity<ventreeprod>().ToView("ventreeprods").HasNoKey();

                    modelBuilder.Entity<detcbltview>().ToView("detcbltviews").HasNoKey();

                    modelBuilder.Entity<vdetmvtstc>().ToView("vdetmvtstcs").HasNoKey();

                    modelBuilder.Entity<vdetventeachat>().ToView("vdetventeachats").HasNoKey();
                    modelBuilder.Entity<vstockbybobine>().ToView("vstockbybobines").HasNoKey();

                    modelBuilder.Entity<cavoirsview>().ToView("cavoirsviews").HasNoKey();
                    modelBuilder.Entity<vfichetechniqueessaidet>().ToView("vfichetechniqueessaidets").HasNoKey();
                    modelBuilder.Entity<vstockfbllot>().ToView("vstockfbllots").HasNoKey();
                    modelBuilder.Entity<vstockffacturelot>().ToView("vstockffacturelots").HasNoKey();
                    modelBuilder.Entity<vpropositionachat>().ToView("vpropositionachats").HasNoKey();
                    modelBuilder.Entity<vdetficheprodchiffrage>().ToView("vdetficheprodchiffrages").HasNoKey();
                    modelBuilder.Entity<statdetffactureview>().ToView("statdetffactureviews").HasNoKey();



                    modelBuilder.Entity<vproduit2stocksweb>().ToView("vproduit2stockswebs").HasNoKey();

                    modelBuilder.Entity<statdetfblview>().ToView("statdetfblviews").HasNoKey();


                    modelBuilder.Entity<statdetfbrview>().ToView("statdetfbrviews").HasNoKey();
                    // Unlike its neighbours, this view name is singular, and statdetinventaireview
                    // has no DbSet above.
                    modelBuilder.Entity<statdetinventaireview>().ToView("statdetinventaireview").HasNoKey();


                    modelBuilder.Entity<vproduitsweb>().ToView("vproduitswebs").HasNoKey();



                    modelBuilder.Entity<detcbrview>().ToView("detcbrviews").HasNoKey();



                    modelBuilder.Entity<detfbrview>().ToView("detfbrviews").HasNoKey();



                    modelBuilder.Entity<detcavoirview>().ToView("detcavoirviews").HasNoKey();



                    modelBuilder.Entity<detfavoirview>().ToView("detfavoirviews").HasNoKey();



                    modelBuilder.Entity<vbalance>().ToView("vbalances").HasNoKey();

                    modelBuilder.Entity<vstockgeneralct>().ToView("vstockgeneralcts").HasNoKey();

                    modelBuilder.Entity<detdispatchingsview>().ToView("detdispatchingsviews").HasNoKey();

                    modelBuilder.Entity<cticketsview>().ToView("cticketsviews").HasNoKey();

                    modelBuilder.Entity<creglementsview>().ToView("creglementsviews").HasNoKey();

                    modelBuilder.Entity<depensesview>().ToView("depensesviews").HasNoKey();

                    modelBuilder.Entity<journalcaisseview>().ToView("journalcaisseviews").HasNoKey();

                    modelBuilder.Entity<demandetransfertsview>().ToView("demandetransfertsviews").HasNoKey();

                    modelBuilder.Entity<detdemandetransfertsview>().ToView("detdemandetransfertsviews").HasNoKey();

                    modelBuilder.Entity<statdetcticketview>().ToView("statdetcticketviews").HasNoKey();

                    modelBuilder.Entity<getjournalproduit>().ToView("getjournalproduit").HasNoKey();

                    modelBuilder.Entity<stocksview>().ToView("stocksviews").HasNoKey();

                    modelBuilder.Entity<vdetcodesoldepromo>().ToView("vdetcodesoldepromos").HasNoKey();


                    modelBuilder.Entity<vcollreassortsview>().ToView("vcollreassortsviews").HasNoKey();

                    modelBuilder.Entity<vdetreassort>().ToView("vdetreassorts").HasNoKey();


                    modelBuilder.Entity<vproduitstock>().ToView("vproduitstocks").HasNoKey();


                    modelBuilder.Entity<vproduit2stock>().ToView("vproduit2stocks").HasNoKey();


                    modelBuilder.Entity<stat_stockproddisponible>().ToView("stat_stockproddisponibles").HasNoKey();


                    modelBuilder.Entity<stat_stockprod2disponible>().ToView("stat_stockprod2disponibles").HasNoKey();


                    modelBuilder.Entity<produitctview>().ToView("produitctviews").HasNoKey();


                    modelBuilder.Entity<vdetplanningprod>().ToView("vdetplanningprods").HasNoKey();


                    modelBuilder.Entity<produitsview>().ToView("produitsviews").HasNoKey();


                    modelBuilder.Entity<suiviecmdprod>().ToView("suiviecmdprods").HasNoKey();


                    modelBuilder.Entity<suiviecmdprod2>().ToView("suiviecmdprod2s").HasNoKey();


                    modelBuilder.Entity<stockstcview>().ToView("stockstcviews").HasNoKey();


                    modelBuilder.Entity<detcblview>().ToView("detcblviews").HasNoKey();


                    modelBuilder.Entity<detcfactureview>().ToView("detcfactureviews").HasNoKey();


                    modelBuilder.Entity<detffactureview>().ToView("detffactureviews").HasNoKey();


                    modelBuilder.Entity<detfblview>().ToView("detfblviews").HasNoKey();


                    modelBuilder.Entity<detfcview>().ToView("detfcviews").HasNoKey();


                    modelBuilder.Entity<detccview>().ToView("detccviews").HasNoKey();


                    modelBuilder.Entity<detcdevisview>().ToView("detcdevisviews").HasNoKey();


                    modelBuilder.Entity<detfdevisview>().ToView("detfdevisviews").HasNoKey();


                    modelBuilder.Entity<rotationzoneproduit>().ToView("rotationzoneproduits").HasNoKey();

                    modelBuilder.Entity<vcollbontransfertsview>().ToView("vcollbontransfertsviews").HasNoKey();

                    modelBuilder.Entity<detbontransfertsview>().ToView("detbontransfertsviews").HasNoKey();


                    // journalproduit and getjournalproduit are distinct types mapped to distinct
                    // views: "journalproduits" and "getjournalproduit".
                    modelBuilder.Entity<journalproduit>().ToView("journalproduits").HasNoKey();


                    modelBuilder.Entity<produitv>().ToView("produitvs").HasNoKey();

                    modelBuilder.Entity<vcreglementgraffect>().ToView("vcreglementgraffect").HasNoKey();

                    modelBuilder.Entity<vcfacturegraffect>().ToView("vcfacturegraffect").HasNoKey();

                    modelBuilder.Entity<verifsoldeclt>().ToView("verifsoldeclt").HasNoKey();

                    modelBuilder.Entity<detcticketview>().ToView("detcticketviews").HasNoKey();

                    modelBuilder.Entity<detcticketsview>().ToView("detcticketsviews").HasNoKey();

                    modelBuilder.Entity<rapportjournalier>().ToView("rapportjournaliers").HasNoKey();

                    modelBuilder.Entity<reglementmode>().ToView("reglementmodes").HasNoKey();

                    modelBuilder.Entity<rapportmensuel>().ToView("rapportmensuels").HasNoKey();

                    modelBuilder.Entity<reglementmodemensuel>().ToView("reglementmodemensuels").HasNoKey();

                    modelBuilder.Entity<cavente>().ToView("caventes").HasNoKey();

                    // These statements share one try block with the mappings above, so an
                    // exception from any earlier registration skips both column checks. When the
                    // helper reports a column missing, ALTER TABLE adds it as nullable text, and
                    // existing rows hold NULL in it. Each check is independent, so a table that
                    // already has paramname still gets paramvalue added.
                    if (!CheckIfColumnOnTableExists("defaultconfigs", "paramname"))
                    {
                        Database.ExecuteSqlRaw("ALTER TABLE defaultconfigs ADD paramname text NULL");
                    }

                    if (!CheckIfColumnOnTableExists("defaultconfigs", "paramvalue"))
                    {
                        Database.ExecuteSqlRaw("ALTER TABLE defaultconfigs ADD paramvalue text NULL");
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works on the context passed in, not necessarily this one. It collects the DateTime and
        /// DateTime? properties from the model, then rewrites the matching values on tracked
        /// entities so their Kind is Utc. Only the Kind changes, never the clock value, and nothing
        /// is saved here.
        /// </summary>
        public void FixupEntities(DbContext context)
        {
            // The query is deferred, so it is re-evaluated against the model each time the inner
            // loop filters it. The result pairs a declaring type name with a property name, one
            // item for each DateTime or DateTime? property of each entity type.
            var properties = from dtype in context.Model.GetEntityTypes()
                             from prop in dtype.GetProperties()
                             where
                             prop?.ClrType == typeof(DateTime) ||
                             prop?.ClrType == typeof(DateTime?)
                             select new
                             {
                                 // Uses the simple CLR type name without the namespace, so the
                                 // later match compares only short names.
                                 ClassName = prop.DeclaringEntityType.ClrType.Name,
                                 PropertyName = prop.Name
                             };

            // Any entry not Detached is included: Added, Modified, Unchanged or Deleted. Keyless
            // view types are never tracked, so their rows never appear here.
            var date_objects = context.ChangeTracker.Entries().
                                   Where(t => t.State != EntityState.Detached)
                                   .Select(t => t.Entity);

            foreach (var entity in date_objects)
            {
                // A property is rewritten only when the tracked object's runtime type name equals
                // the name of the entity type that declares the property. Example: an entity type
                // with two DateTime properties yields two items here for each tracked instance of
                // that type.
                foreach (var item in properties
                .Where(p => p.ClassName == entity.GetType().Name))
                {
                    // The model property name is resolved back to a CLR property by reflection.
                    // When no public property by that name exists, GetProperty returns null and
                    // the item is skipped.
                    PropertyInfo prop = entity.GetType().GetProperty(item.PropertyName);

                    if (prop != null)
                    {
                        // A boxed DateTime unboxes into DateTime?, and a null DateTime? stays
                        // null. Null values are therefore left alone rather than written back.
                        DateTime? value = prop.GetValue(entity, null) as DateTime?;

                        if (value != null)
                        {
                            // SpecifyKind keeps the ticks and replaces only the Kind. For example,
                            // a Local value holding 10:00 is written back still holding 10:00, now
                            // labelled Utc, with no offset applied.
                            prop.SetValue(entity, DateTime.SpecifyKind(value.Value, DateTimeKind.Utc), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one console line for each top-level property of the JObject, prefixed with
        /// myname. Nested objects and arrays are not recursed into; the Value concatenation prints
        /// them as their JSON text.
        /// </summary>
        private static void Test(Newtonsoft.Json.Linq.JObject o, string myname)
        {
            foreach (var v in o.Properties())
            {
                Console.WriteLine(myname + "Name:" + v.Name + "Value:" + v.Value);
            }
        }

        string GetMacAddress()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    nic.GetIPProperties();
                    var sMacAddress = nic.GetPhysicalAddress().ToString();
                }
            }
            catch (Exception)
            {

            }
            return null;
        }
    }
}
