/*
 * Applies a discount or a correction to one document, chosen by a type code and an id. It rewrites
 * the document's stored line amounts and taxes, then closes the window it was given. A caller
 * hands in the starting figures through getparams, and bound flags pick the mode: a target net
 * total, a percentage, a discount amount or a correction. The validerremise command reads the
 * lines through the shared lazily created context, derives one percentage rate, and writes every
 * line back through a fresh context inside a transaction. The three discount flags keep each other
 * exclusive through their setters, and correction mode acts only when none of them is set. Some
 * types also have their header row updated with raw SQL.
 */
using Galvalia.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// View model behind the discount window. It holds no data beyond the figures handed in by
    /// getparams and the values edited through its properties, and all database writes happen in
    /// validerremise. It derives from DevExpress ViewModelBase, which supplies
    /// RaisePropertyChanged, GetService and the handling of the Command attribute used below.
    /// </summary>
    public class masterremiseViewModel : ViewModelBase
    {
        /// <summary>
        /// Looked up through GetService on every read rather than kept in a field.
        /// </summary>
        protected IDocumentManagerService DocumentManagerService => GetService<IDocumentManagerService>();

        /// <summary>
        /// Backing field for mycontext; it stays null until the first read, so constructing the
        /// view model opens no database context.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// Read-side context shared by every branch of validerremise: the line queries are built on
        /// it, while the updates go through a separate departmentContext created per branch.
        /// Setting it replaces the context used by later queries and raises a change notification.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                // The null-coalescing assignment creates the context on first access and reuses it
                // afterwards, so all queries in one validation share the same instance.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Window passed to the constructor; CloseWindow closes it at the end of a validation that
        /// ran through. It may be null, which CloseWindow tolerates by doing nothing.
        /// </summary>
        private System.Windows.Window window;
        /// <summary>
        /// Mode flags bound to the view. The first two and IStotnet (discount by amount, by
        /// percentage, by target net total) clear each other in their setters. IScorrection has no
        /// such link and only acts when the other three are all false, because validerremise tests
        /// it last.
        /// </summary>
        private bool _isvremise;
        private bool _ispremise;
        private bool _IScorrection;
        private bool _IStotnet;
        /// <summary>
        /// Backing fields for the amounts edited in the view; each is exposed through a property
        /// whose setter raises a change notification on every assignment.
        /// </summary>
        private decimal mypremise;
        private decimal myvremise;
        private decimal _Mycorrection;
        private decimal mytimbre;
        private decimal mytotnet;

        /// <summary>
        /// Stores the window to close later. The view model keeps the reference for its whole life;
        /// passing null is accepted and only means that CloseWindow has nothing to close.
        /// </summary>
        public masterremiseViewModel(System.Windows.Window mywindows)
        {
            try
            {
                window = mywindows;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the stored window if there is one. Any exception from Close is swallowed, so the
        /// command that calls this as its last step does not fail there.
        /// </summary>
        public void  CloseWindow( )
        {
            try
            {
                if (window != null) { window.Close(); }
            }
            catch (Exception)
            {
            }
        }
        


        /// <summary>
        /// True for the discount-by-amount mode: validerremise treats Myvremise as a currency
        /// amount to take off the sum of the lines' totalht (totalttc for type 4).
        /// </summary>
        public bool ISvremise
        {
            get
            {
                return _isvremise;
            }
            set
            {
                if (_isvremise != value)
                {
                    _isvremise = value;
                }

                // The notification is raised even when the value did not change, so bindings
                // refresh on every assignment, including the cascading ones from the sibling
                // setters.
                RaisePropertyChanged("ISvremise");
                // Turning this mode on clears the other two discount modes. The cascade stops
                // there, because each sibling setter only cascades when it becomes true. Example:
                // with ISpremise true, setting ISvremise to true leaves ISvremise true and both
                // ISpremise and IStotnet false.
                if (ISvremise) { IStotnet = !ISvremise; ISpremise = !ISvremise; }

            }
        }
        /// <summary>
        /// Correction mode. Its setter has no cascade, so it can be true together with a discount
        /// mode; in that case the discount mode wins in validerremise and the correction is not
        /// applied.
        /// </summary>
        public bool IScorrection
        {
            get
            {
                return _IScorrection;
            }
            set
            {
                if (_IScorrection != value)
                {
                    _IScorrection = value;
                }
                RaisePropertyChanged("IScorrection");

            }
        }
        /// <summary>
        /// Percentage mode: Mypremise is used as the rate itself, for example 5 meaning five
        /// percent off each line's totalht.
        /// </summary>
        public bool ISpremise
        {
            get
            {
                return _ispremise;
            }
            set
            {
                if (_ispremise != value)
                {
                    _ispremise = value;
                }

                RaisePropertyChanged("ISpremise");
                // Same exclusion rule as ISvremise: becoming true clears IStotnet and ISvremise.
                if (ISpremise) { IStotnet = !ISpremise; ISvremise = !ISpremise; }
            }
        }

        /// <summary>
        /// Target-total mode: the user enters the wanted net total in Mytotnet, and validerremise
        /// works back to the single rate that reaches it. It is tested first in validerremise, so
        /// it takes priority over the other modes if several flags were set by other means.
        /// </summary>
        public bool IStotnet
        {
            get
            {
                return _IStotnet;
            }
            set
            {
                if (_IStotnet != value)
                {
                    _IStotnet = value;
                }

                RaisePropertyChanged("IStotnet");
                // Becoming true clears the other two discount modes; becoming false changes
                // nothing else.
                if (IStotnet) { ISvremise = !IStotnet; ISpremise = !IStotnet; }

            }
        }
        /// <summary>
        /// Percentage for ISpremise mode, preloaded from the Myinitpremise parameter and applied as
        /// given. A value of 100 makes every line's totalhtnet zero.
        /// </summary>
        public decimal Mypremise
        {
            get
            {
                return mypremise;
            }
            set
            {
                if (mypremise != value)
                {
                    mypremise = value;
                }

                RaisePropertyChanged("Mypremise");

            }
        }

        /// <summary>
        /// Discount amount for ISvremise mode, in the same currency as the lines' totalht,
        /// preloaded from the Myinitvremise parameter.
        /// </summary>
        public decimal Myvremise
        {
            get
            {
                return myvremise;
            }
            set
            {
                if (myvremise != value)
                {
                    myvremise = value;
                }

                RaisePropertyChanged("Myvremise");

            }
        }

        /// <summary>
        /// Loads the starting figures from a name-to-value dictionary. Keys are compared with == on
        /// strings, so matching is exact and case-sensitive; unknown keys are ignored, and a null
        /// dictionary leaves everything as it was. Each value is unboxed with a cast, so its boxed
        /// type must match exactly: a boxed int under documentid throws InvalidCastException. The
        /// catch below swallows that, and any entries not yet reached in the enumeration stay
        /// unset.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    foreach (var item in parameter)
                    {
                        if (item.Key == "typeid")
                        {
                            // Unboxing needs a boxed int; a long, a short or a string stored under
                            // this key throws and ends the loop.
                            Mytypeid= (int)item.Value; }


                        if (item.Key == "Mytitle")
                        {
                            // A null value under this key throws NullReferenceException from
                            // ToString, which ends the loop through the catch.
                            Mytitle = item.Value.ToString(); }

                        if (item.Key == "documentid")
                        {
                            Mydocumentid = (long) item.Value; }

                        // The received net total also seeds Mytotnet, so in target-total mode the
                        // editable target starts equal to the current total.
                        if (item.Key == "Myinitnet") { 
                        Myinitnet = (decimal)item.Value;
                            Mytotnet = Myinitnet;
                        }
                        if (item.Key == "Myinithtnet")
                        {
                            // The HT net total goes straight to Mytothtnet, with no separate
                            // working copy as the TTC total has above.
                            Mytothtnet = (decimal)item.Value;
                        }

                        // Stored twice: Myinitpremise keeps the value received, and Mypremise
                        // becomes the editable copy that validerremise reads.
                        if (item.Key == "Myinitpremise")
                        {
                            Myinitpremise = (decimal)item.Value;
                            Mypremise = Myinitpremise;
                        }
                        // Same pairing for the discount amount: Myinitvremise keeps the received
                        // value, and Myvremise is the copy that validerremise reads.
                        if (item.Key == "Myinitvremise")
                        {
                            Myinitvremise = (decimal)item.Value;
                            Myvremise = Myinitvremise;

                        }
                        // The stamp and correction amounts go directly into their working
                        // properties. Mytimbre is later taken off the target for types 3, 16, 17
                        // and 18, and added into the stored total in correction mode for types 16
                        // and 18.
                        if (item.Key == "Myinittimbre") { Mytimbre = (decimal)item.Value; }
                        if (item.Key == "Mycorrection") { Mycorrection = (decimal)item.Value; }
                           


                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Correction amount for IScorrection mode. validerremise returns without changes when it
        /// is negative; zero is accepted and stores a correction of zero.
        /// </summary>
        public decimal Mycorrection
        {
            get
            {
                return _Mycorrection;
            }
            set
            {
                if (_Mycorrection != value)
                {
                    _Mycorrection = value;
                }

                RaisePropertyChanged("Mycorrection");

            }
        }

        /// <summary>
        /// Stamp amount. It is subtracted from Mytotnet before the target-total calculation for
        /// types 3, 16, 17 and 18, and added into the header total in correction mode for types 16
        /// and 18.
        /// </summary>
        public decimal Mytimbre
        {
            get
            {
                return mytimbre;
            }
            set
            {
                if (mytimbre != value)
                {
                    mytimbre = value;
                }

                RaisePropertyChanged("Mytimbre");

            }
        }

        /// <summary>
        /// In target-total mode this is the wanted TTC total the user enters. In amount mode
        /// validerremise overwrites it: for types 0, 1, 2 and 22 with the HT sum minus the
        /// discount, and for type 4 with the TTC sum minus the discount.
        /// </summary>
        public decimal Mytotnet
        {
            get
            {
                return mytotnet;
            }
            set
            {
                if (mytotnet != value)
                {
                    mytotnet = value;
                }

                RaisePropertyChanged("Mytotnet");

            }
        }

        /// <summary>
        /// Plain auto-properties without change notification. validerremise overwrites Myinitnet
        /// with a freshly summed line total in its branches, so the value passed through getparams
        /// is only a starting figure.
        /// </summary>
        public virtual decimal Mytothtnet { get; set; }
        public virtual decimal Myinitnet { get; set; }
        public virtual decimal Myinitpremise { get; set; }
        public virtual decimal Myinitvremise { get; set; }
        /// <summary>
        /// Type code chosen by the caller; it selects the line table in validerremise. Only codes
        /// with a case do anything, and the set depends on the mode. Target-total mode handles 0 to
        /// 4, 12, 13, 15 to 18 and 22. Percentage and amount modes have no case for 17 or 18.
        /// Correction mode handles only 15 to 18.
        /// </summary>
        public int Mytypeid { get; set; }
        /// <summary>
        /// Id of the parent document. Every line query filters on it, and every raw SQL update
        /// targets the single header row with this id.
        /// </summary>
        public long Mydocumentid { get; set; }
        public string Mytitle { get; set; } 
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// Applies the selected mode to the document's lines. Each mode and type runs the same
        /// steps: query the lines through mycontext, stop if there are none, derive one percentage
        /// rate, then recompute every line from its totalht in a fresh departmentContext and
        /// transaction. An early return leaves the database unchanged and the window open. A
        /// database error is rolled back and shown, and the window still closes. Any other
        /// exception is swallowed by the outer catch, and the window stays open.
        /// </summary>
        [Command]
        public void validerremise(object objj)
        {
            try
            {
                // Target-total mode: the rate is the discount that turns the current TTC sum of
                // the lines into Mytotnet.
                if (IStotnet)
                {
                    // Variables declared in one case are reused by later cases, because all
                    // sections of a switch share one scope: taux and premise come from case 0, and
                    // mtnet comes from case 3. Removing or reordering those cases breaks
                    // compilation of the others.
                    switch (Mytypeid)
                    {
                        case 0:
                            // Builds the detcdevis line query for this document and passes it
                            // through GetProduitInfo. The result is not materialised, so Any, Sum
                            // and the loop below each enumerate it separately.
                            IQueryable<detcdevis> detcdeviss = detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid));
                            // No lines means nothing to discount, so the method returns before any
                            // write and leaves the window open.
                            if (detcdeviss is null || detcdeviss.Any() == false) { return; }
                            // Myinitnet is replaced by the current TTC sum, so the figure passed
                            // in through getparams has no effect on the rate.
                            Myinitnet = detcdeviss.Sum(x => x.totalttc );
                            if (Myinitnet <= 0) return;
                            // premise is the amount to take off the TTC total. A negative value
                            // means the target is above the current total; this type then returns
                            // without writing.
                            decimal premise = Myinitnet - Mytotnet;
                            if (premise < 0) return;
                            decimal taux =0;
                             // Rate in percent, rounded to six decimals using decimal.Round's
                             // default round-half-to-even rule. Example: Myinitnet 1000 and
                             // Mytotnet 900 give premise 100 and taux 10.000000. A target equal to
                             // the sum gives 0 and resets every line to no discount.
                             taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            // A separate context does the writes, so the transaction and
                            // SaveChanges cover only these line updates. The using statement
                            // disposes it once the try or the catch has finished.
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    // The transaction spans SaveChanges, so either all lines are
                                    // updated or, through the rollback in the catch, none are.
                                    dbcontext.Database.BeginTransaction();

                                    // The query is enumerated again here. Each line is recomputed
                                    // from its own totalht with the shared rate, so the lines keep
                                    // their relative weights.
                                    foreach (var entity in detcdeviss)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht;
                                        // The discount applies to the HT amount. Example: totalht
                                        // 500 with taux 10 gives totalhtnet 450.
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        // The two extra taxes are computed on the discounted HT
                                        // and only for positive rates. For a rate of zero or less,
                                        // the field keeps its loaded value, and that value is
                                        // still added on the following step. Example: taxe1 2 on
                                        // 450 gives vtaxe1 9, so netht becomes 459 before tva.
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2/100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        // TVA is charged on the HT net plus the two extra taxes,
                                        // not on HT alone. Continuing the example: tva 19 on 459
                                        // gives vtva 87.21 and totalttcnet 546.21.
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva/100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;
                                        // Attaching the line to the write context and forcing the
                                        // Modified state makes SaveChanges update every mapped
                                        // column of the line, not only the ones changed above.
                                        dbcontext.detcdeviss.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    // SaveChanges runs inside the open transaction;
                                    // CommitTransaction then makes the line updates permanent.
                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Undoes whatever this transaction wrote, then shows the
                                    // database error text. Execution continues to the break, so
                                    // the window still closes afterwards.
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 1:
                            // Type 1: same steps as type 0 on the detccs lines, keyed by
                            // ccommandeid.
                            IQueryable<detcc> detccs= detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid));
                            if (detccs is null || detccs.Any() == false) { return; }
                            Myinitnet = detccs.Sum(x => x.totalttc);
                            if (Myinitnet <= 0) return;
                            // premise and taux are the variables declared in case 0; here they are
                            // only reassigned.
                            premise = Myinitnet - Mytotnet;
                            if (premise < 0) return;
                             taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detccs)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }

                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;
                                        dbcontext.detccs.Attach(entity);
                                        
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 2:
                            // Type 2: same steps as type 0 on the detcbls lines, keyed by cblid.
                            IQueryable<detcbl> detcbls = detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid));
                            if (detcbls is null || detcbls.Any() == false) { return; }
                            Myinitnet = detcbls.Sum(x => x.totalttc);
                            if (Myinitnet <= 0) return;
                            premise = Myinitnet - Mytotnet;
                            if (premise < 0) return;
                            taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcbls)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcbls.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 3:
                            // Type 3 works like type 0 on the detcfactures lines, except that
                            // Mytimbre is subtracted from Mytotnet before the target is compared
                            // with the lines' TTC sum.
                            IQueryable<detcfacture> detcfactures = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid));
                            if (detcfactures is null || detcfactures.Any() == false) { return; }
                            decimal mtnet;
                            // mtnet is the target for the lines alone. Example: Mytotnet 1001 and
                            // Mytimbre 1 give mtnet 1000. With a line sum of 1200, premise is 200
                            // and taux is 16.666667 after rounding.
                            mtnet = Mytotnet - Mytimbre;
                            Myinitnet = detcfactures.Sum(x => x.totalttc  );
                            // A target that is zero or below once the stamp is removed, or a line
                            // sum that is zero or below, stops the branch before any write.
                            if (mtnet <= 0 || Myinitnet <= 0) return;
                            premise = Myinitnet - mtnet;
                            if (premise < 0) return;
                            taux = 0;
                            taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    decimal totnet = 0;
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcfactures)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;
                                        totnet = totnet + netht;

                                        dbcontext.detcfactures.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 4:
                            // Type 4 queries detctickets directly, without a GetProduitInfo step.
                            IQueryable<detcticket> detcticket = mycontext.detctickets.Where(x => x.cticketid == Mydocumentid);
                            if (detcticket is null || detcticket.Any() == false) { return; }
                            Myinitnet = detcticket.Sum(x => x.totalttc );
                            // Here Mytotnet itself must be positive, and a target above the line
                            // sum returns without writing.
                            if (Mytotnet <= 0 || Myinitnet <= 0) return;
                            if (Myinitnet - Mytotnet < 0) return;
                            taux = 0;
                            // This is the same rate as the other types, written as one minus the
                            // remaining share. Example: Myinitnet 1000 and Mytotnet 900 give (1 -
                            // 0.9) * 100 = 10.
                            taux = decimal.Round((1 - (Mytotnet / Myinitnet)) * 100, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcticket)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detctickets.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        // Filters on the parent document id with Mydocumentid, as the other types
                        // do.
                        case 12:
                            IQueryable<detfdevis> detfdeviss = detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid));
                            if (detfdeviss is null || detfdeviss.Any() == false) { return; }
                            // Type 12 otherwise follows type 0: TTC sum, target taken from
                            // Mytotnet, and a return when the target exceeds the sum.
                            Myinitnet = detfdeviss.Sum(x => x.totalttc  );
                            if (Myinitnet <= 0) return;
                            premise = Myinitnet - Mytotnet;
                            if (premise < 0) return;
                            taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfdeviss)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfdeviss.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 13:
                            // Type 13: same steps as type 0 on the detfcs lines, keyed by
                            // fcommandeid.
                            IQueryable<detfc> detfcs= detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid));
                            if (detfcs is null || detfcs.Any() == false) { return; }
                            Myinitnet = detfcs.Sum(x => x.totalttc  );
                            if (Myinitnet <= 0) return;
                            premise = Myinitnet - Mytotnet;
                            if (premise < 0) return;
                            taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfcs)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;
                                        dbcontext.detfcs.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 15:
                            {
                                // Type 15 works on the detfbls lines. The braces keep names
                                // declared inside, such as va, local to this case, while taux and
                                // premise still come from case 0.
                                IQueryable<detfbl> detfbls = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == Mydocumentid));
                                if (detfbls is null || detfbls.Any() == false) { return; }
                                Myinitnet = detfbls.Sum(x => x.totalttc  );
                                if (Myinitnet <= 0) return;
                                premise = Myinitnet - Mytotnet;
                                // A target above the current TTC sum is not spread over the lines;
                                // the difference is stored on the header row as a correction
                                // instead. Example: a line sum of 1000 and Mytotnet 1050 give
                                // premise -50 and va 50.
                                if (premise < 0) { decimal va = -premise; 
                                    using (var dbcontext = new departmentContext())
                                        try
                                        {
                                            dbcontext.Database.BeginTransaction();
                                            // EF Core turns the {0} to {3} placeholders into
                                            // command parameters. The row gets va as its
                                            // correction, the target as totalttc, and the target
                                            // minus that row's own acompte column as netapayer.
                                            // The lines are left untouched.
                                            dbcontext.Database.ExecuteSqlRaw("update fbls set correction={0},totalttc={1},netapayer={2}-acompte where fblid={3}", va, Mytotnet, Mytotnet, Mydocumentid);
                                            dbcontext.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbcontext.Database.RollbackTransaction();
                                            DXMessageBox.Show(ex.Message);
                                        }
                                    // This break inside the if leaves the switch and skips the
                                    // line recalculation; validerremise then closes the window.
                                    break; }
                                // Reached only when premise is zero or positive. The steps from
                                // here match type 0, and no correction on the header row is reset.
                                taux = decimal.Round((premise * 100) / Myinitnet, 6);
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        dbcontext.Database.BeginTransaction();

                                        foreach (var entity in detfbls)
                                        {
                                            entity.remise = taux;
                                            decimal netht = entity.totalht;
                                            netht *= (1 - (taux / 100));
                                            entity.totalhtnet = netht;
                                            if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                            if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                            netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                            if (entity.tva > 0)
                                            {

                                                entity.vtva = netht * (entity.tva / 100);
                                                netht = netht + entity.vtva;
                                            }
                                            entity.totalttcnet = netht;

                                            dbcontext.detfbls.Attach(entity);
                                            dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                        }


                                        dbcontext.SaveChanges();
                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }
                                break;
                            }
                        case 16:
                            {
                                // Type 16 combines the stamp handling of type 3 with the
                                // negative-premise handling of type 15, on the detffactures lines
                                // and the ffactures header row.
                                IQueryable<detffacture> detffactures = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid));
                                if (detffactures is null || detffactures.Any() == false) { return; }
                            // mtnet is the variable declared in case 3, reused here.
                            mtnet = Mytotnet - Mytimbre;
                            Myinitnet = detffactures.Sum(x => x.totalttc  );
                                if (mtnet <= 0||Myinitnet<=0) return;
                                premise = Myinitnet - mtnet;
                                if (premise < 0) { decimal va = -premise; 
                                    using (var dbcontext = new departmentContext())
                                        try
                                        {
                                            dbcontext.Database.BeginTransaction();
                                            // For a target above the lines, va is measured against
                                            // mtnet, while the stored totalttc is Mytotnet with
                                            // the stamp included. Example: a line sum of 1000,
                                            // Mytotnet 1021 and Mytimbre 1 give mtnet 1020, va 20
                                            // and totalttc 1021.
                                            dbcontext.Database.ExecuteSqlRaw("update ffactures set correction={0},totalttc={1},netapayer={2}-acompte where ffactureid={3}", va, Mytotnet, Mytotnet, Mydocumentid);
                                            dbcontext.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbcontext.Database.RollbackTransaction();
                                            DXMessageBox.Show(ex.Message);
                                        }
                                    break; }
                                taux = 0;
                                taux = decimal.Round((premise * 100) / Myinitnet, 6);
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        decimal totnet = 0;
                                        dbcontext.Database.BeginTransaction();
                                        // Before the discount is spread, any correction stored on
                                        // the header row is reset to zero in the same transaction,
                                        // so a rollback restores it too. Only the correction
                                        // column changes here; totalttc and netapayer on that row
                                        // are not recomputed.
                                        dbcontext.Database.ExecuteSqlRaw("update ffactures set correction=0 where ffactureid={0}", Mydocumentid);
                                        foreach (var entity in detffactures)
                                        {
                                            entity.remise = taux;
                                            decimal netht = entity.totalht;
                                            netht *= (1 - (taux / 100));
                                            entity.totalhtnet = netht;
                                            if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                            if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                            netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                            if (entity.tva > 0)
                                            {
                                                entity.vtva = netht * (entity.tva / 100);
                                                netht = netht + entity.vtva;
                                            }
                                            entity.totalttcnet = netht;
                                            totnet = totnet + netht;

                                            dbcontext.detffactures.Attach(entity);
                                            dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                        }


                                        dbcontext.SaveChanges();
                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }
                                break;
                            }

                        case 17:
                            {
                                // Type 17: same steps as type 16 on the detfbrs lines and the fbrs
                                // header row, keyed by fbrid.
                                IQueryable<detfbr> detfbrs = detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid));
                                if (detfbrs is null || detfbrs.Any() == false) { return; }
                            mtnet = Mytotnet - Mytimbre;
                            Myinitnet = detfbrs.Sum(x => x.totalttc  );
                                if (mtnet <= 0 || Myinitnet <= 0) return;
                                premise = Myinitnet - mtnet;
                                if (premise < 0) { decimal va = -premise; 
                                    using (var dbcontext = new departmentContext())
                                        try
                                        {
                                            dbcontext.Database.BeginTransaction();
                                            // For a negative premise, this stores va as the
                                            // correction and the full Mytotnet as totalttc, with
                                            // netapayer set to that figure less the row's acompte.
                                            dbcontext.Database.ExecuteSqlRaw("update fbrs set correction={0},totalttc={1},netapayer={2}-acompte where fbrid={3}", va, Mytotnet, Mytotnet, Mydocumentid);
                                            dbcontext.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbcontext.Database.RollbackTransaction();
                                            DXMessageBox.Show(ex.Message);
                                        }
                                    break; }
                                taux = 0;
                                taux = decimal.Round((premise * 100) / Myinitnet, 6);
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        decimal totnet = 0;
                                        dbcontext.Database.BeginTransaction();
                                        // Clears fbrs.correction inside the transaction before the
                                        // lines are rewritten, as type 16 does for ffactures.
                                        dbcontext.Database.ExecuteSqlRaw("update fbrs set correction=0 where fbrid={0}", Mydocumentid);
                                        foreach (var entity in detfbrs)
                                        {
                                            entity.remise = taux;
                                            decimal netht = entity.totalht;
                                            netht *= (1 - (taux / 100));
                                            entity.totalhtnet = netht;
                                            if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                            if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                            netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                            if (entity.tva > 0)
                                            {
                                                entity.vtva = netht * (entity.tva / 100);
                                                netht = netht + entity.vtva;
                                            }
                                            entity.totalttcnet = netht;
                                            totnet = totnet + netht;

                                            dbcontext.detfbrs.Attach(entity);
                                            dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                        }


                                        dbcontext.SaveChanges();
                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }
                                break;
                            }

                        case 18:
                            {
                                // Type 18: same steps as type 16 on the detfavoir lines and the
                                // favoirs header row, keyed by favoirid.
                                IQueryable<detfavoir> detfavoirs = detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid));
                                if (detfavoirs is null || detfavoirs.Any() == false) { return; }
                            mtnet = Mytotnet - Mytimbre;
                            Myinitnet = detfavoirs.Sum(x => x.totalttc  );
                                if (mtnet <= 0 || Myinitnet <= 0) return;
                                premise = Myinitnet - mtnet;
                                if (premise < 0) { decimal va = -premise; 
                                    using (var dbcontext = new departmentContext())
                                        try
                                        {
                                            dbcontext.Database.BeginTransaction();
                                            // Records the gap as a correction when the target is
                                            // above the lines, keeping the stamp inside the stored
                                            // totalttc.
                                            dbcontext.Database.ExecuteSqlRaw("update favoirs set correction={0},totalttc={1},netapayer={2}-acompte where favoirid={3}", va, Mytotnet, Mytotnet, Mydocumentid);
                                            dbcontext.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbcontext.Database.RollbackTransaction();
                                            DXMessageBox.Show(ex.Message);
                                        }
                                    break; }
                                taux = 0;
                                taux = decimal.Round((premise * 100) / Myinitnet, 6);
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        decimal totnet = 0;
                                        dbcontext.Database.BeginTransaction();
                                        // Resets favoirs.correction for this document within the
                                        // transaction, so it commits or rolls back together with
                                        // the line updates.
                                        dbcontext.Database.ExecuteSqlRaw("update favoirs set correction=0 where favoirid={0}", Mydocumentid);
                                        foreach (var entity in detfavoirs)
                                        {
                                            entity.remise = taux;
                                            decimal netht = entity.totalht;
                                            netht *= (1 - (taux / 100));
                                            entity.totalhtnet = netht;
                                            if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                            if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                            netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                            if (entity.tva > 0)
                                            {
                                                entity.vtva = netht * (entity.tva / 100);
                                                netht = netht + entity.vtva;
                                            }
                                            entity.totalttcnet = netht;
                                            totnet = totnet + netht;

                                            dbcontext.detfavoirs.Attach(entity);
                                            dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                        }


                                        dbcontext.SaveChanges();
                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }
                                break;
                            }

                        // Same steps as the type 0 branch, on the detcblts lines.
                        case 22:
                            IQueryable<detcblt> detcblts = detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid));
                            if (detcblts is null || detcblts.Any() == false) { return; }
                            Myinitnet = detcblts.Sum(x => x.totalttc);
                            if (Myinitnet <= 0) return;
                            premise = Myinitnet - Mytotnet;
                            if (premise < 0) return;
                            // Same rate formula as type 0. Example: a TTC sum of 1500 with a
                            // target of 1200 gives premise 300 and taux 20.
                            taux = decimal.Round((premise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcblts)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcblts.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        default:
                            break;
                    }

                }
                else if (ISpremise)
                {
                    // Percentage mode: the same per-line recalculation, but the rate is Mypremise
                    // as entered, with no sum and no target check. Each case declares its own rate
                    // variable (taux, taux1, taux2 and so on), so these sections do not depend on
                    // one another.
                    switch (Mytypeid)
                    {
                        case 0:
                            // Only the existence of lines is checked; their totals are not summed
                            // in this mode.
                            IQueryable<detcdevis> detcdeviss = detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid));
                            if (detcdeviss is null || detcdeviss.Any() == false) { return; }
                            decimal taux;
                             taux = 0;
                             // Example: Mypremise 5 on a line with totalht 200 gives remise 5 and
                             // totalhtnet 190. A Mypremise of 0 clears the discount on every line.
                             taux = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcdeviss)
                                    {
                                        // remise holds the percentage, the same unit the other
                                        // modes store after deriving their rate.
                                        entity.remise = taux;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcdeviss.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 1:
                            // Type 1 in percentage mode, on the detccs lines keyed by ccommandeid.
                            IQueryable<detcc> detccs = detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid));
                            if (detccs is null || detccs.Any() == false) { return; }
                            decimal taux1;
                             taux1 = 0;
                             taux1 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detccs)
                                    {
                                        entity.remise = taux1;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux1 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detccs.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 2:
                            // Type 2 in percentage mode, on the detcbls lines keyed by cblid.
                            IQueryable<detcbl> detcbls = detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid));
                            if (detcbls is null || detcbls.Any() == false) { return; }
                            decimal taux2;
                             taux2 = 0;
                             taux2 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcbls)
                                    {
                                        entity.remise = taux2;
                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux2 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcbls.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 3:
                            // Type 3 in percentage mode. Mytimbre plays no part here, since no
                            // total is compared.
                            IQueryable<detcfacture> detcfactures = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid));
                            if (detcfactures is null || detcfactures.Any() == false) { return; }
                            decimal taux3;
                             taux3 = 0;
                             taux3 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcfactures)
                                    {
                                        entity.remise = taux3;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux3 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcfactures.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 4:
                            // Type 4 queries detctickets directly, as in target-total mode.
                            IQueryable<detcticket> detcticket = mycontext.detctickets.Where(x => x.cticketid == Mydocumentid);
                            if (detcticket is null || detcticket.Any() == false) { return; }
                            decimal taux4;
                             taux4 = 0;
                             taux4 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcticket)
                                    {
                                        entity.remise = taux4;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux4 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detctickets.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 12:
                            // Type 12 in percentage mode, on the detfdeviss lines keyed by
                            // fdevisid.
                            IQueryable<detfdevis> detfdeviss = detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid));
                            if (detfdeviss is null || detfdeviss.Any() == false) { return; }
                            decimal taux6;
                             taux6 = 0;
                             taux6 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfdeviss)
                                    {
                                        entity.remise = taux6;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux6 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfdeviss.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 13:
                            // Type 13 in percentage mode, on the detfcs lines keyed by
                            // fcommandeid.
                            IQueryable<detfc> detfcs = detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid));
                            if (detfcs is null || detfcs.Any() == false) { return; }
                            decimal taux7;
                             taux7 = 0;
                             taux7 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfcs)
                                    {
                                        entity.remise = taux7;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux7 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfcs.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 15:
                            // Type 15 in percentage mode changes only the detfbls lines; unlike
                            // type 16, it resets no correction on the header row.
                            IQueryable<detfbl> detfbls = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == Mydocumentid));
                            if (detfbls is null || detfbls.Any() == false) { return; }
                            decimal taux9;
                             taux9 = 0;
                             taux9 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfbls)
                                    {
                                        entity.remise = taux9;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux9 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfbls.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 16:
                            // Type 16 in percentage mode, on the detffactures lines, with the
                            // header correction reset as in target-total mode.
                            IQueryable<detffacture> detffactures = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid));
                            if (detffactures is null || detffactures.Any() == false) { return; }
                            decimal taux10;
                             taux10 = 0;
                             taux10 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    decimal totnet = 0;
                                    dbcontext.Database.BeginTransaction();
                                    // Zeroes ffactures.correction for this document in the same
                                    // transaction, so the reset and the discounted lines commit or
                                    // roll back together.
                                    dbcontext.Database.ExecuteSqlRaw("update ffactures set correction=0 where ffactureid={0}", Mydocumentid);
                                    foreach (var entity in detffactures)
                                    {
                                        entity.remise = taux10;
                                        decimal netht = entity.totalht ;
                                        netht *= (1 - (taux10 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;
                                        totnet = totnet + netht;
                                        dbcontext.detffactures.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 22:
                            // Type 22 in percentage mode, on the detcblts lines keyed by cbltid.
                            IQueryable<detcblt> detcblts = detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid));
                            if (detcblts is null || detcblts.Any() == false) { return; }
                            decimal taux22;
                             taux22 = 0;
                             taux22 = Mypremise;
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcblts)
                                    {
                                        entity.remise = taux22;
                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux22 / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcblts.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        default:
                            break;
                    }
                }
                else if (ISvremise)
                {
                    // Amount mode: the entered Myvremise becomes a percentage of the lines' HT
                    // sum, except for type 4, which works on TTC. taux is declared in case 0 and
                    // reused by the other cases of this switch.
                    switch (Mytypeid)
                    {
                        case 0:
                            IQueryable<detcdevis> detcdeviss = detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid));
                            if (detcdeviss is null || detcdeviss.Any() == false) { return; }
                            // The base here is the HT sum, not the TTC sum used in target-total
                            // mode.
                            Myinitnet = detcdeviss.Sum(x=>x.totalht );
                            // Mytotnet is overwritten with the HT total after the discount, which
                            // also refreshes the bound property. Example: an HT sum of 800 and
                            // Myvremise 40 give Mytotnet 760.
                            Mytotnet = Myinitnet - Myvremise;
                            // A discount equal to or above the HT sum, or a sum that is zero or
                            // below, stops before any write.
                            if (Mytotnet <= 0 || Myinitnet <= 0) return;
                            decimal taux =0;
                             // Continuing the example: 40 * 100 / 800 gives taux 5, so a line with
                             // totalht 300 gets totalhtnet 285.
                             taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcdeviss)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcdeviss.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 1:
                            // Type 1 in amount mode, on the detccs lines, with the same Mytotnet
                            // update and guard as case 0.
                            IQueryable<detcc> detccs = detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid));
                            if (detccs is null || detccs.Any() == false) { return; }
                            Myinitnet = detccs.Sum(x => x.totalht);
                            Mytotnet = Myinitnet - Myvremise;
                            if (Mytotnet <= 0 || Myinitnet <= 0) return;
                             taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detccs)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detccs.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 2:
                            // Type 2 in amount mode, on the detcbls lines, with the same Mytotnet
                            // update and guard.
                            IQueryable<detcbl> detcbls = detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid));
                            if (detcbls is null || detcbls.Any() == false) { return; }
                            Myinitnet = detcbls.Sum(x => x.totalht);
                            Mytotnet = Myinitnet - Myvremise;
                            if (Mytotnet <= 0 || Myinitnet <= 0) return;
                             taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcbls)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcbls.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 3:
                            // Type 3 in amount mode derives the rate from the HT sum and leaves
                            // Mytotnet as it was.
                            IQueryable<detcfacture> detcfactures = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid));
                            if (detcfactures is null || detcfactures.Any() == false) { return; }
                            Myinitnet = detcfactures.Sum(x => x.totalht);
                            taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcfactures)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcfactures.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 4:
                            // Type 4 sums totalttc rather than totalht, so Myvremise is taken off
                            // the TTC total.
                            IQueryable<detcticket> detctickets = mycontext.detctickets.Where(x => x.cticketid == Mydocumentid);
                            if (detctickets is null || detctickets.Any() == false) { return; }
                            Myinitnet = detctickets.Sum(x => x.totalttc );
                            Mytotnet = Myinitnet - Myvremise;
                            if (Mytotnet <= 0 || Myinitnet <= 0) return;
                            taux = 0;
                            // The rate is computed as one minus the remaining share. Example: a
                            // TTC sum of 1000 and Myvremise 50 give Mytotnet 950 and taux 5.
                            taux = decimal.Round((1 - (Mytotnet / Myinitnet)) * 100, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detctickets)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detctickets.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 12:
                            // Type 12 in amount mode, on the detfdeviss lines. As with type 3 in
                            // this mode, Mytotnet is not touched.
                            IQueryable<detfdevis> detfdeviss = detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid));
                            if (detfdeviss is null || detfdeviss.Any() == false) { return; }
                            Myinitnet = detfdeviss.Sum(x => x.totalht);
                            taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfdeviss)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfdeviss.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 13:
                            // Type 13 in amount mode, on the detfcs lines, rate taken from the HT
                            // sum.
                            IQueryable<detfc> detfcs = detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid));
                            if (detfcs is null || detfcs.Any() == false) { return; }
                            Myinitnet = detfcs.Sum(x => x.totalht);
                            taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfcs)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfcs.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 15:
                            // Type 15 in amount mode, on the detfbls lines; the header row's
                            // correction is not reset in this mode.
                            IQueryable<detfbl> detfbls = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == Mydocumentid));
                            if (detfbls is null || detfbls.Any() == false) { return; }
                            Myinitnet = detfbls.Sum(x => x.totalht);
                            taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detfbls)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detfbls.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 16:
                            // Type 16 in amount mode, on the detffactures lines.
                            IQueryable<detffacture> detffactures = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid));
                            if (detffactures is null || detffactures.Any() == false) { return; }
                            Myinitnet = detffactures.Sum(x => x.totalht);
                            taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    decimal totnet = 0;
                                    dbcontext.Database.BeginTransaction();
                                    // Resets ffactures.correction inside the transaction, as the
                                    // other two discount modes do for this type.
                                    dbcontext.Database.ExecuteSqlRaw("update ffactures set correction=0 where ffactureid={0}", Mydocumentid);
                                    foreach (var entity in detffactures)
                                    {
                                        entity.remise = taux;
                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;
                                        totnet = totnet + netht;

                                        dbcontext.detffactures.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        case 22:
                            // Type 22 in amount mode, on the detcblts lines; it recomputes
                            // Mytotnet and applies the same guard as case 0 of this mode.
                            IQueryable<detcblt> detcblts = detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid));
                            if (detcblts is null || detcblts.Any() == false) { return; }
                            Myinitnet = detcblts.Sum(x => x.totalht);
                            Mytotnet = Myinitnet - Myvremise;
                            if (Mytotnet <= 0 || Myinitnet <= 0) return;
                             taux = decimal.Round((Myvremise * 100) / Myinitnet, 6);
                            using (var dbcontext = new departmentContext())
                                try
                                {
                                    dbcontext.Database.BeginTransaction();

                                    foreach (var entity in detcblts)
                                    {
                                        entity.remise = taux;

                                        decimal netht = entity.totalht;
                                        netht *= (1 - (taux / 100));
                                        entity.totalhtnet = netht;
                                        if (entity.taxe1 > 0) { entity.vtaxe1 = netht * (entity.taxe1 / 100); }
                                        if (entity.taxe2 > 0) { entity.vtaxe2 = netht * (entity.taxe2 / 100); }
                                        netht = netht + entity.vtaxe1 + entity.vtaxe2;
                                        if (entity.tva > 0)
                                        {
                                            entity.vtva = netht * (entity.tva / 100);
                                            netht = netht + entity.vtva;
                                        }
                                        entity.totalttcnet = netht;

                                        dbcontext.detcblts.Attach(entity);
                                        dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    }


                                    dbcontext.SaveChanges();
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            break;
                        default:
                            break;
                    }
                }
                else if (IScorrection)
                {

                    // Correction mode writes header rows only. A negative correction returns at
                    // once; zero goes through and stores a correction of zero.
                    if (Mycorrection < 0) { return; }
                    // Only types 15 to 18 have a correction case. Any other type falls to default,
                    // and the window closes without changes.
                    switch (Mytypeid)
                    {
                        case 15:
                            {
                                IQueryable<detfbl> detfbls = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == Mydocumentid));
                                if (detfbls is null || detfbls.Any() == false) { return; }
                                // The new header total is the sum of the lines' already discounted
                                // TTC (totalttcnet) plus the correction. Example: lines totalling
                                // 1000 and Mycorrection 3.5 give totalttc 1003.5, with netapayer
                                // 1003.5 minus acompte.
                                Myinitnet = detfbls.Sum(x => x.totalttcnet) + Mycorrection;
                                decimal newcor = Mycorrection;
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        dbcontext.Database.BeginTransaction();

                                        // correction, totalttc and netapayer are written in one
                                        // parameterised statement under a transaction; no line is
                                        // modified.
                                        dbcontext.Database.ExecuteSqlRaw("update fbls set correction={0},totalttc={1},netapayer={2}-acompte where fblid={3}", newcor, Myinitnet, Myinitnet, Mydocumentid);


                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }

                                break;
                            }
                        case 16:
                            {
                                IQueryable<detffacture> detffactures = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid));
                                if (detffactures is null || detffactures.Any() == false) { return; }
                                // Types 16 and 18 also add Mytimbre into the stored total.
                                // Example: lines totalling 1000, Mytimbre 1 and Mycorrection 2
                                // give totalttc 1003.
                                Myinitnet = detffactures.Sum(x => x.totalttcnet) + Mytimbre + Mycorrection;
                                decimal newcor = Mycorrection;
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        dbcontext.Database.BeginTransaction();

                                        dbcontext.Database.ExecuteSqlRaw("update ffactures set correction={0},totalttc={1},netapayer={2}-acompte where ffactureid={3}", newcor, Myinitnet, Myinitnet, Mydocumentid);

                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }

                                break;
                            }

                        case 17:
                            {
                                IQueryable<detfbr> detfbrs = detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid));
                                if (detfbrs is null || detfbrs.Any() == false) { return; }
                                // Type 17 adds no stamp amount, like type 15.
                                Myinitnet = detfbrs.Sum(x => x.totalttcnet) + Mycorrection;
                                decimal newcor = Mycorrection;
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        dbcontext.Database.BeginTransaction();

                                        dbcontext.Database.ExecuteSqlRaw("update fbrs set correction={0},totalttc={1},netapayer={2}-acompte where fbrid={3}", newcor, Myinitnet, Myinitnet, Mydocumentid);

                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }

                                break;
                            }

                        case 18:
                            {
                                IQueryable<detfavoir> detfavoirs = detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid));
                                if (detfavoirs is null || detfavoirs.Any() == false) { return; }
                                // Same as type 16, on favoirs, with the stamp included in the
                                // stored total.
                                Myinitnet = detfavoirs.Sum(x => x.totalttcnet) + Mytimbre + Mycorrection;
                                decimal newcor = Mycorrection;
                                using (var dbcontext = new departmentContext())
                                    try
                                    {
                                        dbcontext.Database.BeginTransaction();

                                        dbcontext.Database.ExecuteSqlRaw("update favoirs set correction={0},totalttc={1},netapayer={2}-acompte where favoirid={3}", newcor, Myinitnet, Myinitnet, Mydocumentid);

                                        dbcontext.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                        DXMessageBox.Show(ex.Message);
                                    }

                                break;
                            }



                        default:
                            break;
                    }
                }


                // Reached when the selected branch ran to its break, including after a rolled-back
                // database error and for type codes without a case. Early returns, and exceptions
                // caught by the outer handler, skip it and leave the window open.
                CloseWindow();

            }
            catch (Exception)
            {
            }
        }

        [Command]
        public void MyClose(object obj)
        {
        }

        private void CustomMethod(string Data)
        {
            try
            {
                if (Data is null)
                {
                    return;
                }

                if (Data == "MyTitle")
                {
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
