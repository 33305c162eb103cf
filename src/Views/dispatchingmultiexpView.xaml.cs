using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Split dialog of the dispatching pivot (opened by PivotEditingManager2 on F5 or when 100 is
    /// typed in a target-store column): one line (product variant, receiving store) is sent from
    /// several stores. Each row names a sending store and a quantity. Saving writes the rows as
    /// pending detdispatching lines (modeid 1 when several stores send, as the dispatching screens
    /// read them), then closes with DialogResult true; the caller reads Listedets, siteid and
    /// produit2id.
    /// </summary>
    public partial class dispatchingmultiexpView : Window, INotifyPropertyChanged
    {
        private Model.departmentContext _context;
        public Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        #region proprités
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<detdispatching> _Listedetails = null;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public long produitid { get; set; }
        public long produit2id { get; set; }
        public int couleurid { get; set; }
        public int tailleid { get; set; }
        /// <summary>Receiving store of the line.</summary>
        public int siteid { get; set; }
        public int Modeid { get; set; }
        public int TransRowIndex { get; set; }
        public int TransColIndex { get; set; }
        private ObservableCollection<dispatchingdata> Listedata { get; set; }
        /// <summary>Sending stores offered: every store of the pivot but the receiving one.</summary>
        public List<site> Listesites { get; set; }
        /// <summary>The saved lines, set when the dialog closes with DialogResult true.</summary>
        public List<detdispatching> Listedets { get; set; }
        #endregion

        public dispatchingmultiexpView(long _produitid, long _produit2id, int _couleurid, int _tailleid, int _siteid, ObservableCollection<dispatchingdata> _listedata, List<site> _listsite, int _row, int _col, int _modeid = 0)
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = this;
                produitid = _produitid;
                produit2id = _produit2id;
                couleurid = _couleurid;
                tailleid = _tailleid;
                siteid = _siteid;
                Listedata = _listedata;
                TransRowIndex = _row;
                TransColIndex = _col;
                Modeid = _modeid;
                Listesites = (_listsite ?? new List<site>()).Where(x => x.siteid != siteid).OrderBy(x => x.ordre).ToList();
                sitesettings.ItemsSource = Listesites;

                // The pending lines already sent toward this store for this variant.
                Listedetails = new ObservableCollection<detdispatching>(mycontext.detdispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid
                    && x.siterecepteurid == siteid && x.produitid == produitid && x.produit2id == produit2id).OrderBy(x => x.ordre).ToList());

                dispatchingdata ligne = Listedata?.Where(x => x.produit2id == produit2id && x.sitedestid == siteid).FirstOrDefault();
                if (ligne != null)
                    this.Title = ligne.reference + " " + ligne.couleurlibelle + " " + ligne.taillelibelle + "  -> " + ligne.sitedestlibelle;
            }
            catch (Exception ex)
            {
            }
        }

        public ObservableCollection<detdispatching> Listedetails
        {
            get
            {
                if (_Listedetails == null)
                    _Listedetails = new ObservableCollection<detdispatching>();
                return _Listedetails;
            }
            set
            {
                _Listedetails = value;
                RaisePropertyChanged("Listedetails");
            }
        }

        private void bdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var current = gridControl.CurrentItem as detdispatching;
                if (current != null)
                    Listedetails.Remove(current);
            }
            catch (Exception ex)
            {
            }
        }

        private void bcancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Keeps the rows with a sending store other than the receiving one and a positive
        /// quantity (one row per store, quantities summed), then writes them in one transaction:
        /// each goes into the pending order of its store pair (created when none exists), and the
        /// pending lines of this variant toward this store that are no longer listed are removed.
        /// </summary>
        private void bsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.bsave.IsEnabled = false;
                var kept = Listedetails.Where(x => x.siteid > 0 && x.siteid != siteid && x.qte > 0)
                    .GroupBy(x => x.siteid).Select(g => new { siteid = g.Key, qte = g.Sum(x => x.qte) }).ToList();
                int modeligne = kept.Count > 1 ? 1 : 0;
                var saved = new List<detdispatching>();
                using (Model.departmentContext dbcontext = new Model.departmentContext())
                {
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        var anciens = dbcontext.detdispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid
                            && x.siterecepteurid == siteid && x.produitid == produitid && x.produit2id == produit2id).ToList();
                        foreach (var old in anciens.Where(x => !kept.Any(k => k.siteid == x.siteid)))
                        {
                            dbcontext.detdispatchings.Remove(old);
                            dbcontext.SaveChanges();
                            // As in the line editor, the order goes too while pending with totalqte 0.
                            Model.dispatching tempdisp2 = dbcontext.dispatchings.Where(x => x.etatdispatchingid == 0 && x.typeid == Modeid && x.totalqte == 0 && x.dispatchingid == old.dispatchingid
                                && !dbcontext.detdispatchings.Any(d => d.dispatchingid == old.dispatchingid)).FirstOrDefault();
                            if (tempdisp2 != null)
                                dbcontext.dispatchings.Remove(tempdisp2);
                        }
                        int compte = 0;
                        foreach (var rr in kept)
                        {
                            Model.dispatching tempdisp = Model.dispatching.GetPending(dbcontext, Modeid, rr.siteid, siteid);
                            compte++;
                            detdispatching detrr = anciens.Where(x => x.siteid == rr.siteid).FirstOrDefault();
                            if (detrr != null)
                            {
                                detrr.qte = rr.qte;
                                detrr.modeid = modeligne;
                                detrr.dispatchingid = tempdisp.dispatchingid;
                            }
                            else
                            {
                                detrr = new detdispatching
                                {
                                    ordre = compte,
                                    siteid = rr.siteid,
                                    siterecepteurid = siteid,
                                    qte = rr.qte,
                                    dispatchingid = tempdisp.dispatchingid,
                                    produitid = produitid,
                                    produit2id = produit2id,
                                    typeid = Modeid,
                                    modeid = modeligne
                                };
                                dbcontext.detdispatchings.Add(detrr);
                            }
                            saved.Add(detrr);
                        }
                        dbcontext.SaveChanges();
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dbcontext.Database.RollbackTransaction();
                        this.bsave.IsEnabled = true;
                        return;
                    }
                }
                Listedets = saved;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                this.bsave.IsEnabled = true;
            }
        }
    }
}
