/*
 * Builds a twelve-column monthly cash-flow schedule from the database context and exposes it as a
 * bound collection of echeance rows, with commands to refresh, print and close the screen.
 * Afficher calls remplir_echeance, which filters each source table by the optional
 * datedebut/datefin bounds and sums it per calendar month. Those sources are sales invoices, sales
 * and purchase credit notes, purchase invoices, client and supplier payments, and expenses. It
 * adds one row per source and one per fixed charge from LookUpcharges, then derives a
 * Décaissements row, a running Resultats row seeded from Mysoldedepart and a Solde Précedent row,
 * and sorts everything by priorite. The fields rowcreglement and rowfreglements keep the last
 * built payment rows, and Myprint hands whatever Detecheances holds at that moment to
 * mycalcul.printecheancier.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class suivieecheanceViewModel : ViewModelBase
    {
        /// <summary>
        /// Nothing is loaded here; the grid stays empty until the Afficher command runs, and the
        /// database context is only created on the first read of mycontext.
        /// </summary>
        public suivieecheanceViewModel()
        {
        }
        /// <summary>
        /// Resolved through the DevExpress service container on every read rather than cached in a
        /// field.
        /// </summary>
        protected IDocumentManagerService DocumentManagerService { get { return GetService<IDocumentManagerService>(); } }
        /// <summary>
        /// Created lazily on first read and then reused, so every query in remplir_echeance and
        /// LookUpcharges runs against the same context instance; assigning a new context replaces
        /// it and raises a change notification.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext { get { if (_context == null) _context = new departmentContext(); return _context; } set { _context = value; RaisePropertyChanged("mycontext"); } }
        departmentContext? _context;

        client? selectedclient;


        bool affichbl=true;
        public bool Affichbl
        {
            get { return affichbl; }
            set
            {
                // The equality check keeps PropertyChanged from firing when the bound value is set
                // to what it already is; the other notifying properties below follow the same
                // pattern.
                if (affichbl == value)
                    return;
                affichbl = value;
                RaisePropertyChanged("Affichbl");
            }
        }
        /// <summary>
        /// Optional bounds on the date each query filters on, inclusive on both sides; a null bound
        /// leaves that side open, and only the date part of each record's date is compared against
        /// it.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual string Mytitle { get; set; }
        /// <summary>
        /// Opening balance: added into the first month of Resultats and shown as the first month of
        /// Solde Précedent.
        /// </summary>
        public virtual decimal Mysoldedepart { get; set; }
        public virtual decimal Mysoldefinal { get; set; }
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }

        public virtual decimal Mytotalreglement { get; set; }

        public virtual decimal Mytotalavoir { get; set; }
        bool affichaffectation = true;
        public bool Affichaffectation
        {
            get { return affichaffectation; }
            set
            {
                if (affichaffectation == value)
                    return;
                affichaffectation = value;
                RaisePropertyChanged("Affichaffectation");
            }
        }
        public client? Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                RaisePropertyChanged("Selectedclient");
            }
        }
        /// <summary>
        /// Holds the last Encaissements row built by remplir_echeance; Resultats subtracts
        /// Décaissements from it, so it must be rebuilt before Resultats is computed.
        /// </summary>
        echeance rowcreglement = new();
        /// <summary>
        /// Last fixed-charge list read through LookUpcharges.
        /// </summary>
        List<Galvalia.Model.chargefixeprev> _LookUpcharges;
        /// <summary>
        /// Holds the last Règlements fournisseurs row; its monthly amounts are one of the terms
        /// summed into Décaissements.
        /// </summary>
        echeance rowfreglements = new();
        /// <summary>
        /// Backing collection for Detecheances; remplir_echeance clears it, refills it and finally
        /// replaces it with a sorted copy.
        /// </summary>
        ObservableCollection<echeance> _detecheances = new ObservableCollection<echeance>();
        /// <summary>
        /// Rebuilds the whole schedule and returns the backing collection; Afficher ignores the
        /// return value and relies on the field assignment plus its own notification instead.
        /// </summary>
        private ObservableCollection<echeance> remplir_echeance()
        {
          
            try
            {
                // Clearing the existing instance means the rows added below go into the collection
                // the view is currently bound to, until the sorted copy replaces it at the end.
                _detecheances.Clear();
                Mytitle = "Suivie Echéances ";
                RaisePropertyChanged("Mytitle");
                //ventes
                var libellecvente = mycontext.cfactures.Where(x => (datedebut == null || x.cfacturedate.Date >= datedebut) && (datefin == null || x.cfacturedate.Date <= datefin)).GroupBy(v => v.cfacturedate.Date.Month);
                // The projection is deferred: each Where/FirstOrDefault and each Sum below
                // evaluates the filtered, grouped query again.
                var vente = libellecvente.Select(g => new
                {
                    total = g.Sum(v => v.totalttc),
                    mois = g.Key
                });
                var libelleavente = mycontext.cavoirs.Where(x => (datedebut == null || x.cavoirdate.Date >= datedebut) && (datefin == null || x.cavoirdate.Date <= datefin)).GroupBy(v => v.cavoirdate.Date.Month);
                var avente = libelleavente.Select(g => new
                {
                    total = g.Sum(v => v.totalttc),
                    mois = g.Key
                });
                // Filtered on favoirdate; these monthly sums feed the Avoirs achats row.
                var libellecachat = mycontext.favoirs.Where(x => (datedebut == null || x.favoirdate.Date >= datedebut) && (datefin == null || x.favoirdate.Date <= datefin)).GroupBy(v => v.favoirdate.Date.Month);
                var achat = libellecachat.Select(g => new
                {
                    total = g.Sum(v => v.totalttc),
                    mois = g.Key
                });
                // Client payments are filtered and grouped on their echeance date rather than a
                // document date, and summed on montantnet; they feed Encaissements.
                var libelleaachat = mycontext.creglements.Where(x => (datedebut == null || x.echeance.Date >= datedebut) && (datefin == null || x.echeance.Date <= datefin)).GroupBy(v => v.echeance.Date.Month);
                var aachat = libelleaachat.Select(g => new
                {
                    total = g.Sum(v => v.montantnet),
                    mois = g.Key
                });
                // Filtered on ffacturedate; these monthly sums feed the Factures achat row.
                var libelleaeachat = mycontext.ffactures.Where(x => (datedebut == null || x.ffacturedate.Date >= datedebut) && (datefin == null || x.ffacturedate.Date <= datefin)).GroupBy(v => v.ffacturedate.Date.Month);
                var aeachat = libelleaeachat.Select(g => new
                {
                    total = g.Sum(v => v.totalttc),
                    mois = g.Key
                });
                // Supplier payments, likewise filtered and grouped on echeance and summed on
                // montantnet; they feed Règlements fournisseurs.
                var lbellefachat = mycontext.freglements.Where(x => (datedebut == null || x.echeance.Date >= datedebut) && (datefin == null || x.echeance.Date <= datefin)).GroupBy(v => v.echeance.Date.Month);
                var fachats = lbellefachat.Select(g => new
                {
                    total = g.Sum(v => v.montantnet),
                    mois = g.Key
                });
                // Expenses use their echeance date and are summed on montant.
                var lbelledepense = mycontext.depenses.Where(x => (datedebut == null || x.echeance.Date >= datedebut) && (datefin == null || x.echeance.Date <= datefin)).GroupBy(v => v.echeance.Date.Month);
                var depense = lbelledepense.Select(g => new
                {
                    total = g.Sum(v => v.montant),
                    mois = g.Key
                });

                // prio sets each row's display order for the final OrderBy. With no credit notes,
                // for example, Factures ventes gets 0, Factures achat 1, Encaissements 2,
                // Décaissements 3 and Règlements fournisseurs 4.
                int prio = 0;
                // A month with no invoices gets FirstOrDefault's default for the total's type;
                // this row is added even when every month is zero.
                echeance row1 = new()
                {
                    priorite = prio,
                    libelle = "Factures ventes",
                    typeid = 0,
                    mois1 = vente.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault(),
                    mois2 = vente.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault(),
                    mois3 = vente.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault(),
                    mois4 = vente.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault(),
                    mois5 = vente.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault(),
                    mois6 = vente.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault(),
                    mois7 = vente.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault(),
                    mois8 = vente.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault(),
                    mois9 = vente.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault(),
                    mois10 = vente.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault(),
                    mois11 = vente.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault(),
                    mois12 = vente.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault(),
                    total = vente.Sum(x => x.total),
                };
              
                Detecheances.Add(row1);
                echeance row1a = new();
                // The sales credit note row appears only when its summed total is positive; prio
                // advances only in that case, so later rows keep consecutive numbers when it is
                // absent.
                if (avente.Sum(x => x.total) > 0)
                {
                    prio++;
                    row1a.priorite = prio;
                    row1a.libelle = "Avoirs ventes";
                    row1a.typeid = 2;
                    row1a.mois1 = avente.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault();
                    row1a.mois2 = avente.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault();
                    row1a.mois3 = avente.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault();
                    row1a.mois4 = avente.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault();
                    row1a.mois5 = avente.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault();
                    row1a.mois6 = avente.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault();
                    row1a.mois7 = avente.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault();
                    row1a.mois8 = avente.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault();
                    row1a.mois9 = avente.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault();
                    row1a.mois10 = avente.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault();
                    row1a.mois11 = avente.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault();
                    row1a.mois12 = avente.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault();
                    row1a.total = avente.Sum(x => x.total);
                   

                    Detecheances.Add(row1a);
                }

                prio++;
                
                // The purchase invoice row is always added, like the sales invoice row, even when
                // every month is zero.
                echeance row2 = new()
                {
                    priorite = prio,
                    libelle = "Factures achat",
                    typeid = 4,
                    mois1 = aeachat.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault(),
                    mois2 = aeachat.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault(),
                    mois3 = aeachat.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault(),
                    mois4 = aeachat.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault(),
                    mois5 = aeachat.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault(),
                    mois6 = aeachat.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault(),
                    mois7 = aeachat.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault(),
                    mois8 = aeachat.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault(),
                    mois9 = aeachat.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault(),
                    mois10 = aeachat.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault(),
                    mois11 = aeachat.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault(),
                    mois12 = aeachat.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault(),
                    total = aeachat.Sum(x => x.total)
                };
               
                Detecheances.Add(row2);
                echeance row2a = new();
                // Same rule as the sales credit note row: added, and prio advanced, only when the
                // summed total is positive.
                if (achat.Sum(x => x.total) > 0)
                {
                    prio++;
                    row2a = new()
                    {
                        priorite = prio,
                        typeid = 5,
                        libelle = "Avoirs achats",
                        mois1 = achat.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault(),
                        mois2 = achat.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault(),
                        mois3 = achat.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault(),
                        mois4 = achat.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault(),
                        mois5 = achat.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault(),
                        mois6 = achat.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault(),
                        mois7 = achat.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault(),
                        mois8 = achat.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault(),
                        mois9 = achat.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault(),
                        mois10 = achat.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault(),
                        mois11 = achat.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault(),
                        mois12 = achat.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault(),
                        total = achat.Sum(x => x.total),
                    };
                  
                    Detecheances.Add(row2a);

                }

                // Encaissements is kept in the rowcreglement field because the Resultats row
                // subtracts Décaissements from it later.
                prio++;
                //Reglements
                rowcreglement = new()
                {
                    priorite = prio,
                    libelle = "Encaissements",
                    typeid = 3,
                    mois1 = aachat.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault(),
                    mois2 = aachat.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault(),
                    mois3 = aachat.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault(),
                    mois4 = aachat.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault(),
                    mois5 = aachat.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault(),
                    mois6 = aachat.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault(),
                    mois7 = aachat.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault(),
                    mois8 = aachat.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault(),
                    mois9 = aachat.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault(),
                    mois10 = aachat.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault(),
                    mois11 = aachat.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault(),
                    mois12 = aachat.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault(),
                    total = aachat.Sum(x => x.total),

                };
                Detecheances.Add(rowcreglement);

                prio++;
                // Décaissements takes its priority now so it sorts ahead of the supplier payment,
                // expense and charge rows, but its amounts are only filled in once those are
                // known, and it is added to the collection later.
                echeance row4a2=new()
                {
                  priorite = prio,
                  libelle = "Décaissements",
                  typeid=6,
                };
              
                prio++;
                // Stored in rowfreglements; it shares typeid 6 with Décaissements and is added to
                // the collection only after Décaissements.
                rowfreglements = new()
                {
                    priorite = prio,
                    libelle = "Règlements fournisseurs",
                    typeid = 6,

                    mois1 = fachats.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault(),
                    mois2 = fachats.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault(),
                    mois3 = fachats.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault(),
                    mois4 = fachats.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault(),
                    mois5 = fachats.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault(),
                    mois6 = fachats.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault(),
                    mois7 = fachats.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault(),
                    mois8 = fachats.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault(),
                    mois9 = fachats.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault(),
                    mois10 = fachats.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault(),
                    mois11 = fachats.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault(),
                    mois12 = fachats.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault(),
                    total = fachats.Sum(x => x.total)
                };

                //Depenses
                prio++;
                // The expense row's priority number is used up here whether or not the row is
                // shown below.
                echeance deps = new echeance()
                {
                    priorite = prio,
                    libelle = "Depenses",
                    typeid = 10,
                    mois1 = depense.Where(x => x.mois == 1).Select(x => x.total).FirstOrDefault(),
                    mois2 = depense.Where(x => x.mois == 2).Select(x => x.total).FirstOrDefault(),
                    mois3 = depense.Where(x => x.mois == 3).Select(x => x.total).FirstOrDefault(),
                    mois4 = depense.Where(x => x.mois == 4).Select(x => x.total).FirstOrDefault(),
                    mois5 = depense.Where(x => x.mois == 5).Select(x => x.total).FirstOrDefault(),
                    mois6 = depense.Where(x => x.mois == 6).Select(x => x.total).FirstOrDefault(),
                    mois7 = depense.Where(x => x.mois == 7).Select(x => x.total).FirstOrDefault(),
                    mois8 = depense.Where(x => x.mois == 8).Select(x => x.total).FirstOrDefault(),
                    mois9 = depense.Where(x => x.mois == 9).Select(x => x.total).FirstOrDefault(),
                    mois10 = depense.Where(x => x.mois == 10).Select(x => x.total).FirstOrDefault(),
                    mois11 = depense.Where(x => x.mois == 11).Select(x => x.total).FirstOrDefault(),
                    mois12 = depense.Where(x => x.mois == 12).Select(x => x.total).FirstOrDefault(),
                    total = depense.Sum(x => x.total)
                };
                // The expense row is shown only when its total is positive, but its amounts still
                // enter Décaissements either way.
                if (deps.total > 0)
                {
                    Detecheances.Add(deps);
                }

                // Each fixed charge repeats its montant in all twelve months with a total of
                // montant × 12; a montant of 250 gives 250 per month and a total of 3000. Reading
                // LookUpcharges re-queries the context.
                foreach (var ch in LookUpcharges) {
                    prio++;
                    Detecheances.Add(new echeance() { priorite = prio, libelle = ch.libelle, typeid = 7, mois1 = ch.montant, mois2 = ch.montant, mois3 = ch.montant, mois4 = ch.montant, mois5 = ch.montant, mois6 = ch.montant, mois7 = ch.montant, mois8 = ch.montant, mois9 = ch.montant, mois10 = ch.montant, mois11 = ch.montant, mois12 = ch.montant, total = ch.montant * 12 });
                }

                // Sums every typeid 7 row month by month. All of them share one key, so there is
                // at most one group. FirstOrDefault yields null when no fixed charge exists, which
                // selects the else branch below. It has to run after the charge rows are added.
                var charges= Detecheances.Where(x => x.typeid == 7)
                                          .GroupBy(v => v.typeid)
                                          .Select(g => new
                                          {
                                              mois1 = g.Sum(v => v.mois1),
                                              mois2 = g.Sum(v => v.mois2),
                                              mois3 = g.Sum(v => v.mois3),
                                              mois4 = g.Sum(v => v.mois4),
                                              mois5 = g.Sum(v => v.mois5),
                                              mois6 = g.Sum(v => v.mois6),
                                              mois7 = g.Sum(v => v.mois7),
                                              mois8 = g.Sum(v => v.mois8),
                                              mois9 = g.Sum(v => v.mois9),
                                              mois10 = g.Sum(v => v.mois10),
                                              mois11 = g.Sum(v => v.mois11),
                                              mois12 = g.Sum(v => v.mois12),
                                              total = g.Sum(v => v.total),
                                          }).FirstOrDefault();
                // This last increment gives Solde Précedent and Resultats one shared priority that
                // sorts after all charge rows.
                prio++;
                if (charges != null)
                {
                    // Décaissements per month equals supplier payments plus all fixed charges plus
                    // expenses; for example 400 + 600 + 100 gives 1100.
                    row4a2.mois1 = rowfreglements.mois1 + charges.mois1+deps.mois1;
                    row4a2.mois2 = rowfreglements.mois2 + charges.mois2 + deps.mois2;
                    row4a2.mois3 = rowfreglements.mois3 + charges.mois3 + deps.mois3;
                    row4a2.mois4 = rowfreglements.mois4 + charges.mois4 + deps.mois4;
                    row4a2.mois5 = rowfreglements.mois5 + charges.mois5 + deps.mois5;
                    row4a2.mois6 = rowfreglements.mois6 + charges.mois6 + deps.mois6;
                    row4a2.mois7 = rowfreglements.mois7 + charges.mois7 + deps.mois7;
                    row4a2.mois8 = rowfreglements.mois8 + charges.mois8 + deps.mois8;
                    row4a2.mois9 = rowfreglements.mois9 + charges.mois9 + deps.mois9;
                    row4a2.mois10 = rowfreglements.mois10 + charges.mois10 + deps.mois10;
                    row4a2.mois11 = rowfreglements.mois11 + charges.mois11 + deps.mois11;
                    row4a2.mois12 = rowfreglements.mois12 + charges.mois12 + deps.mois12;
                    row4a2.total = rowfreglements.total + charges.total + deps.total;

                    
                }
                else
                {
                    // Without fixed charges, Décaissements is supplier payments plus expenses
                    // only.
                    row4a2.mois1 = rowfreglements.mois1 + deps.mois1;
                    row4a2.mois2 = rowfreglements.mois2 + deps.mois2;
                    row4a2.mois3 = rowfreglements.mois3 + deps.mois3;
                    row4a2.mois4 = rowfreglements.mois4 + deps.mois4;
                    row4a2.mois5 = rowfreglements.mois5 + deps.mois5;
                    row4a2.mois6 = rowfreglements.mois6 + deps.mois6;
                    row4a2.mois7 = rowfreglements.mois7 + deps.mois7;
                    row4a2.mois8 = rowfreglements.mois8 + deps.mois8;
                    row4a2.mois9 = rowfreglements.mois9 + deps.mois9;
                    row4a2.mois10 = rowfreglements.mois10 + deps.mois10;
                    row4a2.mois11 = rowfreglements.mois11 + deps.mois11;
                    row4a2.mois12 = rowfreglements.mois12 + deps.mois12;
                    row4a2.total = rowfreglements.total +  deps.total;
                }

                // Insertion order does not decide the display order here; the sort at the end
                // places rows by priorite.
                Detecheances.Add(row4a2);

                Detecheances.Add(rowfreglements);

                // Monthly net equals Encaissements minus Décaissements; total is the net over all
                // twelve months and does not include the opening balance.
                echeance rowresult = new echeance()
                {
                    priorite = prio,
                    libelle = "Resultats",
                    typeid = 8,
                    mois1 = rowcreglement.mois1- row4a2.mois1,
                    mois2 = rowcreglement.mois2- row4a2.mois2,
                    mois3 = rowcreglement.mois3- row4a2.mois3,
                    mois4 = rowcreglement.mois4- row4a2.mois4,
                    mois5 = rowcreglement.mois5- row4a2.mois5,
                    mois6 = rowcreglement.mois6- row4a2.mois6,
                    mois7 = rowcreglement.mois7- row4a2.mois7,
                    mois8 = rowcreglement.mois8- row4a2.mois8,
                    mois9 = rowcreglement.mois9- row4a2.mois9,
                    mois10 = rowcreglement.mois10- row4a2.mois10,
                    mois11 = rowcreglement.mois11- row4a2.mois11,
                    mois12 = rowcreglement.mois12- row4a2.mois12,
                    total = rowcreglement.total - row4a2.total,

                };
                // Turns the monthly nets into running balances: mois1 adds the opening balance and
                // each later month adds the previous month's already updated balance, so these
                // statements must run in this order. With Mysoldedepart 1000 and nets of 200 then
                // -500, mois1 becomes 1200 and mois2 becomes 700.
                rowresult.mois1 = rowresult.mois1 + Mysoldedepart;
                rowresult.mois2 = rowresult.mois2 + rowresult.mois1;
                rowresult.mois3 = rowresult.mois3 + rowresult.mois2;
                rowresult.mois4 = rowresult.mois4 + rowresult.mois3;
                rowresult.mois5 = rowresult.mois5 + rowresult.mois4;
                rowresult.mois6 = rowresult.mois6 + rowresult.mois5;
                rowresult.mois7 = rowresult.mois7 + rowresult.mois6;
                rowresult.mois8 = rowresult.mois8 + rowresult.mois7;
                rowresult.mois9 = rowresult.mois9 + rowresult.mois8;
                rowresult.mois10 = rowresult.mois10 + rowresult.mois9;
                rowresult.mois11 = rowresult.mois11 + rowresult.mois10;
                rowresult.mois12 = rowresult.mois12 + rowresult.mois11;

                // Each month shows the balance carried in from the month before: mois1 is the
                // opening balance, mois2 is Resultats.mois1, and total holds the closing balance
                // Resultats.mois12. Continuing the example, mois1 is 1000 and mois2 is 1200.
                echeance row2e = new()
                {
                    priorite = prio,
                    libelle = "Solde Précedent",
                    typeid = 8,
                    mois1 = Mysoldedepart,
                    mois2 = rowresult.mois1,
                    mois3 = rowresult.mois2,
                    mois4 = rowresult.mois3,
                    mois5 = rowresult.mois4,
                    mois6 = rowresult.mois5,
                    mois7 = rowresult.mois6,
                    mois8 = rowresult.mois7,
                    mois9 = rowresult.mois8,
                    mois10 = rowresult.mois9,
                    mois11 = rowresult.mois10,
                    mois12 = rowresult.mois11,
                    total = rowresult.mois12,

                };
                // Solde Précedent is added before Resultats; both have the same priorite, and
                // OrderBy keeps equal keys in insertion order, so it stays directly above
                // Resultats.
                Detecheances.Add(row2e);
                Detecheances.Add(rowresult);
                // Replaces the backing field with a new sorted collection without raising a
                // notification here; Afficher raises Detecheances afterwards so the view rebinds
                // to it.
                _detecheances = new ObservableCollection<echeance>(Detecheances.OrderBy(x => x.priorite));

            }

            catch (System.Exception)
            {
            }

            // If anything above throws, the catch swallows it and the partly filled, unsorted
            // collection is returned.
            return _detecheances;
        }
        /// <summary>
        /// Exposed as a command; any exception while removing the menu entry is swallowed so the
        /// command does not throw into the UI.
        /// </summary>
        [CommandAttribute]
        public void MyClose(object obj)
        {
            try
            {
                // Closes this screen by removing its entry from the default menu, keyed by the
                // menu link id (suiviecheanceView).
                DevAVDbViewModel.DefaultMenu?.RemoveByid("suiviecheanceView");
           }

            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Refresh command: rebuilds the table for the current date bounds and opening balance,
        /// then raises Detecheances so the view picks up the sorted collection that
        /// remplir_echeance assigned to the backing field. Errors are swallowed.
        /// </summary>
        [CommandAttribute]
        public void Afficher(object? obj)
        {
            try
            {
               remplir_echeance();
                RaisePropertyChanged("Detecheances");
                RaisePropertyChanged("Encaissements");
            }

            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Print command whose parameter picks the layout: "1" for encaissement, "2" for
        /// décaissement, and "0" or any other value for the general echeancier layout; a null or
        /// empty parameter returns without printing. It prints the rows already in Detecheances, so
        /// Afficher should have run first.
        /// </summary>
        [CommandAttribute]
        public void Myprint(object? obj)
        {
            try
            {
                if (obj == null || obj.ToString()=="") return;
                string title = "Suivi Echéancier ";
              var mynomenclature = "echeancier";
                switch (obj.ToString())
                {
                    case "1":
                        title = "Suivi Echéancier encaissement";
                        mynomenclature = "echeancier_encaissement";
                        break;
                    case "2":
                        title = "Suivi Echéancier décaissement ";
                        mynomenclature = "echeancier_decaissement";
                        break;
                    case "0":
                        break;


                }

                var mywhere = "";
                // Appends the date bounds to the title, with a dashed placeholder for a missing
                // side; with only datedebut set it ends in "DU : <date> AU : -------------------".
                // With neither bound the title stays as chosen above.
                if (datedebut != null || datefin != null)
                {
                    if (datedebut != null)
                        title = title + " DU : " + datedebut.Value.ToShortDateString();
                    else
                        title = title + " DU : -------------------";
                    if (datefin != null)
                        title = title + " AU : " + datefin.Value.ToShortDateString();
                    else
                        title = title + " AU : -------------------";
                }
                // Passes the current rows and the chosen layout name; any error from printing is
                // swallowed by the catch below.
                mycalcul.printecheancier(Detecheances,mywhere, mynomenclature);


            }

            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// The rows the view binds to. The getter returns the backing field, and the setter
        /// replaces it and raises a change notification.
        /// </summary>
        public ObservableCollection<echeance> Detecheances      
        {
            get
            {
                try
                {
                    return _detecheances;
                }
                catch (System.Exception)
                {
                }
                return null;

            }
            set
            {
                _detecheances = value;
                RaisePropertyChanged("Detecheances");
            }
        }
        /// <summary>
        /// Fixed-charge list. On every read it is rebuilt from mycontext.chargefixeprevs through
        /// chargefixeprev.GetfichesuivedetInfo and cached in _LookUpcharges. If that rebuild
        /// throws, the getter returns null.
        /// </summary>
        public List<Galvalia.Model.chargefixeprev> LookUpcharges
        {
            get
            {
                try
                {
                    _LookUpcharges = Galvalia.Model.chargefixeprev.GetfichesuivedetInfo(mycontext.chargefixeprevs).ToList();

                    return _LookUpcharges;
                }
                catch (System.Exception)
                {
                }
                return null;

            }
            set
            {
                _LookUpcharges = value;
                RaisePropertyChanged("LookUpcharges");
            }
        }





    }






}
