/*
 * Loads a supplier's still-unpaid purchase documents into the collections behind the settlement
 * grids, then adjusts the grid columns. The method reads Mytypeid and Myfournisseurid and queries
 * mycontext without change tracking. It turns each matching document into a Detailreglements row
 * whose outstanding amount is the TTC total minus the amount already paid. Rows go into Listedet2s
 * and are then copied into Listedetaffects, and for two document types a second list is built into
 * Listedetaffectavs. The reload and the column step share one try block, so any failure is shown
 * as a message instead of propagating.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    public partial class freglementwindow : Window
    {
        /// <summary>
        /// Only a mode of 1 rebuilds the lists. Any other value leaves the current collections and
        /// selections as they are and only applies the column visibility rule at the end.
        /// </summary>
        public void remplir_gridreglementdet(int modeaffcihage)
        {
            try
            {
                // Holds the invoice type label for the current row. It is set again for every
                // invoice, so one row's label never carries over to the next.
                string ll = "";

                if (modeaffcihage == 1)
                { 
                    // The three collections are replaced with new instances rather than cleared.
                    // For types that never fill the second list, Listedetaffectavs therefore stays
                    // empty after this reset.
                    Listedet2s = new ObservableCollection<Detailreglements>();

                    Listedetaffects = new ObservableCollection<Detailreglements>();

                    Listedetaffectavs = new ObservableCollection<Detailreglements>();

                    // Clearing both selections keeps them from pointing at rows of the lists that
                    // were just discarded.
                    SelectedItems = null;
                    SelectedItemavs = null;

               

                    // Mytypeid picks which table is read and which tag goes into typelib. Cases 1
                    // and 4 load nothing, and a value with no matching case also leaves both lists
                    // empty.
                    switch (Mytypeid)
                        {
                        case 0:
                            // Selects the supplier's invoices whose net to pay, rounded to three
                            // decimals, is above 0.01, ordered by date then number. For example, a
                            // net of 0.008 is dropped and 0.012 is kept. The query goes through
                            // ffacture.GetfactureInfo and the result is materialised with ToList
                            // before the loop starts.
                            foreach (var c in ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero)).ToList())
                            {
                                // typefacture may be null, in which case the label falls back to
                                // an empty string.
                                if (c.typefacture != null)
                                {
                                    ll = c.typefacture.libelle;
                                }
                                else
                                {
                                    ll = "";
                                }

                                // resteapaye is computed here rather than read from the record.
                                // With totalttc 1200.500 and acompte 200.000, the row shows
                                // 1000.500 left to pay. montantaffecte starts at 0 for every row.
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.ffactureid,
                                    typelib = "F",
                                    numero2 = c.numerointerne,
                                    numero = c.ffacturenumero,
                                    libelle = ll,
                                    date = c.ffacturedate,
                                    totalttc = c.totalttc,
                                    rs = c.totalrs,
                                    rspaye = c.rspaye,
                                    dejapaye = c.acompte,
                                    resteapaye = (c.totalttc) - (c.acompte),
                                    montantaffecte = 0
                                });
                            }
                            // In the invoice case, the supplier's favoirs are filtered and ordered
                            // the same way and gathered into a separate list that ends up in
                            // Listedetaffectavs. These rows carry typelib "F" as written and set
                            // no libelle.
                            var fdevis = mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01)).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero).ToList();
                            ObservableCollection<Detailreglements> lfdevis;
                            lfdevis = new ObservableCollection<Detailreglements>();
                            foreach (var c in fdevis)
                            {
                                lfdevis.Add(new Detailreglements()
                                {
                                    id = c.favoirid,
                                    typelib = "F",
                                    numero2 = c.numerointerne,
                                    numero = c.favoirnumero,
                                    date = c.favoirdate,
                                    totalttc = c.totalttc,
                                    rs = c.totalrs,
                                    rspaye = c.rspaye,
                                    dejapaye = c.acompte,
                                    resteapaye = (c.totalttc) - (c.acompte),
                                    montantaffecte = 0
                                });
                            }
                            // Wraps the temporary list in a new collection, so Listedetaffectavs
                            // gets its own instance.
                            Listedetaffectavs = new ObservableCollection<Detailreglements>(lfdevis);
                            break;

                        case 99:
                            // Types 99 and 5 run the same favoirs query and build identical rows
                            // tagged "AV". Neither fills the second list.
                            foreach (var c in mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01)).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero).ToList())
                            {
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.favoirid,
                                    typelib = "AV",
                                    numero2 = c.numerointerne,
                                    numero = c.favoirnumero,
                                    date = c.favoirdate,
                                    totalttc = c.totalttc,
                                    rs = c.totalrs,
                                    rspaye = c.rspaye,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }
                            break;

                        case 98:
                            // Types 98 and 6 read fbrs with a threshold of strictly above zero
                            // after rounding. A net of 0.004 is kept here, although it would be
                            // dropped under the 0.01 rule used elsewhere, and 0.0004 rounds to
                            // 0.000 and is excluded. rs and rspaye are fixed at 0 for these rows.
                            foreach (var c in mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero).ToList())
                            {
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.fbrid,
                                    typelib = "BR",
                                    numero2 = c.numerointerne,
                                    numero = c.fbrnumero,
                                    date = c.fbrdate,
                                    totalttc = c.totalttc,
                                    rs = 0,
                                    rspaye = 0,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }
                            break;

                        case 5:
                            foreach (var c in mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01)).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero).ToList())
                            {
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.favoirid,
                                    typelib = "AV",
                                    numero2 = c.numerointerne,
                                    numero = c.favoirnumero,
                                    date = c.favoirdate,
                                    totalttc = c.totalttc,
                                    rs = c.totalrs,
                                    rspaye = c.rspaye,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }
                            break;

                        case 6:
                            foreach (var c in mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > 0).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero).ToList())
                            {
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.fbrid,
                                    typelib = "BR",
                                    numero2 = c.numerointerne,
                                    numero = c.fbrnumero,
                                    date = c.fbrdate,
                                    totalttc = c.totalttc,
                                    rs = 0,
                                    rspaye = 0,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }
                            break;

                        case 2:
                            // Type 2 reads fbls that are not yet transferred. Unlike most other
                            // queries, ToList runs before the ordering, so the rows are sorted by
                            // date in memory rather than in the database. These rows set no rs,
                            // rspaye or libelle.
                            foreach (var c in mycontext.fbls.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01) && x.transfere == false).ToList().OrderBy(x => x.fbldate).ThenBy(x => x.fbldate))
                            {
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.fblid,
                                    typelib = "BL",
                                    numero2 = c.numerointerne,
                                    numero = c.fblnumero,
                                    date = c.fbldate,
                                    totalttc = c.totalttc,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }

                            // Also loads the supplier's fbrs with a net above 0.01, again sorted
                            // in memory after ToList, to build the second list. These rows set no
                            // numero2.
                            var fbr = mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01)).ToList().OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero);
                            ObservableCollection<Detailreglements> lfbr;
                            lfbr = new ObservableCollection<Detailreglements>();
                            foreach (var c in fbr)
                            {
                                lfbr.Add(new Detailreglements()
                                {
                                    id = c.fbrid,
                                    typelib = "BR",
                                    numero = c.fbrnumero,
                                    date = c.fbrdate,
                                    totalttc = c.totalttc,
                                    rs = 0,
                                    rspaye = 0,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }
                            // For type 2, Listedetaffectavs receives the fbrs rows while
                            // Listedet2s holds the fbls rows.
                            Listedetaffectavs = new ObservableCollection<Detailreglements>(lfbr);
                            break;

                        case 3:
                            // Type 3 reads fcommandes that are not yet transferred. It uses the
                            // same 0.01 threshold and the date-then-number order, and tags each
                            // row "FC".
                            foreach (var c in mycontext.fcommandes.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid && Math.Round(x.netapayer, 3) > (decimal)(0.01) && x.transfere == false).OrderBy(x => x.fcommandedate).ThenBy(x => x.fcommandenumero).ToList())
                            {
                                Listedet2s.Add(new Detailreglements()
                                {
                                    id = c.fcommandeid,
                                    typelib = "FC",
                                    numero2 = c.numerointerne,
                                    numero = c.fcommandenumero,
                                    date = c.fcommandedate,
                                    totalttc = c.totalttc,
                                    dejapaye = c.acompte,
                                    resteapaye = c.totalttc - c.acompte,
                                    montantaffecte = 0
                                });
                            }
                            break;

                        // Types 1 and 4 add nothing, so both lists stay empty for them.
                        case 1:
                            break;

                        case 4:
                            break;
                    }
                    // Listedetaffects gets a separate collection built from the rows of
                    // Listedet2s, so adding or removing rows in one of them does not change the
                    // other.
                    Listedetaffects = new ObservableCollection<Detailreglements>(Listedet2s);
                }

            // Runs in every mode, whether or not the lists were reloaded. When
            // mydbinit.typefactureid is 0, the first column of both detail grids is hidden.
            if (mydbinit.typefactureid == 0)
                    {
                        
                        // Checking Columns.Count first avoids an index error when a grid has no
                        // columns defined yet.
                        if (griddet1.Columns.Count > 0)
                        {
                        
                            griddet1.Columns[0].Visible = false;
                        }

                        if (griddet2.Columns.Count > 0)
                        {
                            griddet2.Columns[0].Visible = false;
                        }
                    }


                }

            catch (Exception ex)
            {
                // Any exception from the queries or from grid access is reported in a message box,
                // and the method returns normally. The lists are left in whatever state they had
                // reached when the exception was thrown.
                MessageBox.Show(ex.Message);
            }

        }

    }
}
