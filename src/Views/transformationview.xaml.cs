/*
 * Provides a dialog window that creates or edits a transformation voucher, which records a
 * quantity of one stocked source product turned into a quantity of a target product. The
 * constructor chooses create or edit mode from whether a voucher is passed in, then ChargerDonnees
 * loads the stocked products into both product lookups and, in edit mode, fills the fields from
 * that voucher. Setting the selected product ids looks up each product in the loaded list and
 * shows its stock quantity. On validation the inputs are checked in turn, then a new short-lived
 * context either updates the stored row found by its id or inserts a new numbered row, and the
 * dialog closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour transformationView.xaml
    /// </summary>
    public partial class transformationView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily and used only for reads: loading the product list and computing a new
        /// voucher number. Saves open their own separate contexts.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get { return this._context ?? (this._context = new departmentContext()); }
            set { this._context = value; this.RaisePropertyChanged("mycontext"); }
        }


        private List<produit> _produits;
        /// <summary>
        /// True when a voucher was passed to the constructor. It sets the title and button text and
        /// decides between update and insert in BtnValider_Click.
        /// </summary>
        private bool _estModification;
        /// <summary>
        /// The voucher being edited, or null for a new one. At save time only its id is used, to
        /// reload the row.
        /// </summary>
        private bontransformation Entity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The window is its own DataContext, so this notification is how bound controls learn that
        /// a property has changed.
        /// </summary>
        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public transformationView(bontransformation _Entity)
        {
            try
            {
                // This is only the initial value. ChargerDonnees sets the date again, to the
                // voucher's date in edit mode or to the current time.
                Mydate = DateTime.Now;

                InitializeComponent();
                this.DataContext = this;

                Entity = _Entity;


                leProduitSource.ItemsSource = _produits;
                leProduitCible.ItemsSource = _produits;

                if (Entity != null)
                {
                    _estModification = true;
                    Title = "Modification Bon de Transformation";
                    btnValider.Content = "Modifier";
                }
                else
                {
                    _estModification = false;
                    Title = "Nouveau Bon de Transformation";
                    btnValider.Content = "Créer";
                }

                // Must run after Entity is assigned, because it reads Entity to fill the fields.
                ChargerDonnees();
            }
            catch (Exception ex) { }
        }

        private DateTime _Mydate;
        public DateTime Mydate
        {
            get { return _Mydate; }

            set
            {
                if (_Mydate == value) return;
                _Mydate = value;
                RaisePropertyChanged("Mydate");

            }

        }
        private long _Myproduitid;
        /// <summary>
        /// Id of the source product. A new value is looked up in LookUpproduits and its qtestock is
        /// shown in tbQtestksource, or 0 if it is not found. For example, if product 5 has qtestock
        /// 12, setting 5 shows 12. Nothing is refreshed while the list is still null or when the
        /// value is unchanged.
        /// </summary>
        public long Myproduitid
        {
            get { return _Myproduitid; }

            set
            {
                if (_Myproduitid == value) return;
                _Myproduitid = value;
                RaisePropertyChanged("Myproduitid");

                try
                {
                    if (this.LookUpproduits != null)
                    {
                        produitsview? tantry = this.LookUpproduits.Where(x=>x.produitid==value).FirstOrDefault();
                        if (tantry != null)
                        {
                            tbQtestksource.EditValue = tantry.qtestock;
                        }
                        else
                        {

                            tbQtestksource.EditValue = 0;

                        }
                    }
                }
                catch (Exception ex) { }
            }
        }

        private long _Myproduitcibleid;
        /// <summary>
        /// Same as Myproduitid, but for the target product, and the stock is shown in
        /// tbQtestkcible.
        /// </summary>
        public long Myproduitcibleid
        {
            get { return _Myproduitcibleid; }

            set
            {
                if (_Myproduitcibleid == value) return;
                _Myproduitcibleid = value;
                RaisePropertyChanged("Myproduitcibleid");
                try
                {
                    if (this.LookUpproduits != null)
                    {
                        produitsview? tantry = this.LookUpproduits.Where(x => x.produitid == value).FirstOrDefault();
                        if (tantry != null)
                        {
                            tbQtestkcible.EditValue = tantry.qtestock;
                        }
                        else
                        {

                            tbQtestkcible.EditValue = 0;

                        }
                    }
                }
                catch (Exception ex) { }
            }
        }



        private ObservableCollection<produitsview> _LookUpproduits;
        /// <summary>
        /// Read-only snapshot of the stocked products, shared by both lookups.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get { return _LookUpproduits; }

            set
            {
                if (_LookUpproduits == value) return;
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");

            }

        }


        private void ChargerDonnees()
        {
            try
            {
                // The query runs here, when the collection copies it. It is untracked, keeps only
                // rows with isstock set and orders them by produitcode.
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isstock).OrderBy(v => v.produitcode));

                leProduitSource.ItemsSource = LookUpproduits;
                leProduitCible.ItemsSource = LookUpproduits;

                if (Entity != null)
                {
                    leProduitSource.EditValue = Entity.produitsourceid;
                    tbQteSource.Value = Entity.qtesource;

                    leProduitCible.EditValue = Entity.produitcibleid;
                    tbQteCible.Value = Entity.qtecible;

                    txtdescription.Text = Entity.description;  
                    txtnumero.Text = Entity.transformationnumero.ToString();

                    Mydate = Entity.datetransformation;
                    txtdate.DateTime = Entity.datetransformation;

                    // Assigned after LookUpproduits is loaded, so the setters can find both
                    // products and show their stock quantities.
                    Myproduitid = Entity.produitsourceid;
                    Myproduitcibleid = Entity.produitcibleid;

                    // In edit mode the products are locked, so only the quantities, the date and
                    // the description can be changed here.
                    leProduitSource.IsReadOnly = true;
                    leProduitCible.IsReadOnly = true;
                }
                else
                {
                    // A new voucher defaults to the current time.
                    Mydate = DateTime.Now;
                }
            }
            catch (Exception ex) { }
        }

        private void BtnValider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order: both products chosen, products different, then both
                // quantities above zero. The first failed check shows a message and leaves the
                // dialog open.
                if (leProduitSource.EditValue == null ||
          leProduitCible.EditValue == null)
                {
                    MessageBox.Show("Veuillez remplir tous les champs correctement.");
                    return;
                }

                // Equals compares the boxed values, so choosing the same product on both sides is
                // rejected.
                if (Equals(leProduitSource.EditValue, leProduitCible.EditValue))
                {
                    MessageBox.Show("Produit non valide");
                    return;
                }

                decimal qtesource = tbQteSource.Value;
                if (qtesource <= 0)
                {
                    MessageBox.Show("Qte source non valide");
                    return;
                }


                decimal qtecible = tbQteCible.Value;
                if (qtecible <= 0)
                {
                    MessageBox.Show("Qte cible non valide");
                    return;
                }

                long produitsourceid = (long)leProduitSource.EditValue;
                long produitcibleid = (long)leProduitCible.EditValue;


                if (_estModification)
                {
                    using (var db = new departmentContext())
                    {
                        // Reloads the row by key in a fresh context, so the stored values are
                        // overwritten with the form's values. If the row was deleted in the
                        // meantime, a message is shown and the dialog stays open.
                        var p = db.bontransformations.Find(Entity.bontransformationid);
                        if (p == null)
                        {
                            MessageBox.Show("Le bon de transformation n'existe plus.");
                            return;
                        }

                        p.produitsourceid = produitsourceid;
                        p.qtesource = qtesource;
                        p.produitcibleid = produitcibleid;
                        p.qtecible = qtecible;
                        p.description = txtdescription.Text;

                        p.datetransformation = Mydate;

                        // Setting the state to Modified marks every property as changed, so
                        // SaveChanges writes all columns of the row.
                        db.bontransformations.Attach(p);
                        db.Entry(p).State = EntityState.Modified;
                        db.SaveChanges();

                    }
                }
                else
                {
                    // The number comes from bontransformation.Getnumber, applied to the existing
                    // vouchers and the year of Mydate. It is read through the shared context
                    // before the insert context is opened.
                    long number = bontransformation.Getnumber(mycontext.bontransformations.AsNoTracking(), Mydate.Year);

                    using (var db = new departmentContext())
                    {
                        db.bontransformations.Add(new bontransformation()
                        {
                            transformationnumero = number,
                            datetransformation = Mydate,
                            produitsourceid = produitsourceid,
                            produitcibleid = produitcibleid,
                            qtesource = qtesource,
                            qtecible = qtecible,
                            description = txtdescription.Text,
                        });
                        db.SaveChanges();
                    }

                }

                // DialogResult is set only after a successful save. An exception is reported and
                // leaves the dialog open with no result.
                DialogResult = true;
                Close();

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a caller using ShowDialog gets false.
        /// </summary>
        private void BtnAnnuler_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
