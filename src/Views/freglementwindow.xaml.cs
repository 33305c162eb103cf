/*
 * Fills the window's detail list and grids from the context, and exposes bound properties that
 * raise PropertyChanged. remplirgriddet loads an empty list for a new entry, or the current record
 * plus the records sharing its multipleid, then refreshes allocations, the detail grid and cheques
 * and picks a selected row. Setting Myfournisseurid loads that supplier's balance, due amount and
 * rate, then rebuilds the grid and title. Changing Mytypeid sets firstin and refreshes the grid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class freglementwindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region init methods
        public void remplirgriddet()
        {
            try
            {
                // If a query below throws, the catch leaves this empty collection in place.
                Listedets = new ObservableCollection<ViewModels.rreglement>();
                if (Isadd)
                {
                    // The always-false filter gives an empty result of the same row type for a new
                    // entry.
                    Listedets = new ObservableCollection<ViewModels.rreglement>(Model.freglement.getinfo(mycontext.freglements.AsNoTracking().Where(x => false).OrderBy(x => x.freglementid)));
                }
                else
                {
                    // && binds tighter than ||. The multipleid > 0 test stops every row with
                    // multipleid 0 from matching when Mymultipleid is 0.
                    Listedets = new ObservableCollection<ViewModels.rreglement>(Model.freglement.getinfo(mycontext.freglements.AsNoTracking().Where(x => x.freglementid == Myid || x.multipleid > 0 && x.multipleid == Mymultipleid).OrderBy(x => x.freglementid)));
                }
                rempliraffectation();
                remplir_gridreglementdet(1);
                // On the first load of an existing record, the row matching Myid is selected.
                // Otherwise the last row is selected, or null if the list is empty.
                if (isfirstloaded && !Isadd)
                {
                    griddet.SelectedItem = Listedets.Where(x => x.id == Myid).FirstOrDefault();
                }
                else
                {
                    griddet.SelectedItem = Listedets.LastOrDefault();
                }
                remplir_cheque(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region properties
        public bool Isadd { get; set; }

        public bool Isedit
        {
            get
            {
                return _Isedit;
            }

            set
            {
                if (_Isedit != value)
                {
                    _Isedit = value;
                    RaisePropertyChanged("Isedit");
                }
            }
        }
        public string txtsolde { get; set; }
        public string txtecheance { get; set; }
        public long Myfournisseurid
        {
            get
            {
                return myfournisseurid;
            }

            set
            {
                if (myfournisseurid != value)
                {
                    myfournisseurid = value;
                    RaisePropertyChanged("Myfournisseurid");
                    if (Myfournisseurid > 0)
                    {
                        var myf = mycontext.fournisseurs.Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                        // An unknown supplier id returns here: the new id is kept and notified,
                        // but the balance, name and title keep their old values.
                        if (myf == null)
                            return;
                        Mysoldeclt = myf.solde;
                        Myraison0 = myf.nom;
                        // Spaces in the pattern are literal group separators, so 1234567.5 formats
                        // as "1 234 567.500".
                        txtsolde = myf.solde.ToString("### ### ##0.000");
                        txtecheance = myf.echeance.ToString("### ### ##0.000");
                        // A new entry takes the supplier's rate if it is positive, else the
                        // company default. An existing entry keeps the rate stored on Myentity.
                        Mytauxrs0 = Isadd ? (myf.tauxrs > 0 ? myf.tauxrs : mydbinit.mysociete.tauxrs) : Myentity.tauxrs;
                        remplir_gridreglementdet(1);
                        Title = Isadd ? string.Format("Nouveau Reglement fournisseur  Solde {0} Echeance {1}", txtsolde, txtecheance) : string.Format("Reglement fournisseur {0} Solde {1} Echeance {2}", Myid, txtsolde, txtecheance);
                    }
                    else
                    {
                        Title = Isadd ? string.Format("Nouveau Reglement fournisseur") : string.Format("Reglement fournisseur {0}", Myid);
                    }
                }
            }
        }
        string raison { get; set; }
        public int Mytypeid
        {
            get
            {
                return mytypeid;
            }

            set
            {
                if (mytypeid != value)
                {
                    // This sits inside the outer inequality, so firstin becomes true on every
                    // change.
                    if (mytypeid != value)
                    {
                        firstin = true;
                    }
                    else
                    {
                        firstin = false;
                    }
                    mytypeid = value;
                    RaisePropertyChanged("Mytypeid");
                    // This assigns the value just stored, so the setter's inequality check returns
                    // at once.
                    Mytypeid = Mytypeid;
                    remplir_gridreglementdet(1);
                }
            }
        }
        #endregion
    }
}
