/*
 * A dialog that records a new trial (nomenclatureessai) for the projetdev passed to its
 * constructor. The constructor fills in default values and shows the proposed code, and
 * btadd_Click then checks the quantity and the operator before inserting the row through its own
 * short-lived context. On success the saved entity is exposed as MyEssai and DialogResult becomes
 * true, so the caller can read it after the dialog returns. The operator list is loaded lazily
 * from a separate context, and it is reloaded after the employee window opened by
 * btnewemplyee_Click closes.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    public partial class addformuleessaiView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext, which is used only to read the operator list; the insert in
        /// btadd_Click uses its own context.
        /// </summary>
        private departmentContext _context;

        protected departmentContext mycontext
        {
            // The context is created on first read, so it only exists once the employee lookup or
            // the reload asks for it.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private projetdev Entity { get; set; }

        private List<employee> _LookUpemployees;

        private int? myemployeeid = null;

        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid != value)
                {
                    myemployeeid = value;
                }

                // PropertyChanged is raised on every assignment, even when the value did not
                // change.
                RaisePropertyChanged("Myemployeeid");
            }
        }

        public List<employee> LookUpemployees
        {
            get
            {
                try
                {
                    // The first read queries employees whose bloque flag is false, without
                    // tracking, and caches them. Later reads return the cached list until the
                    // setter replaces it. If the query throws, the getter returns null and the
                    // field stays null, so the next read tries again.
                    if (_LookUpemployees == null)
                    {
                        _LookUpemployees = mycontext.employees.AsNoTracking().Where(x => x.bloque == false).ToList();
                    }

                    return _LookUpemployees;
                }
                catch (Exception ex)
                {
                    return null;
                }

            }
            set
            {
                _LookUpemployees = value;
                RaisePropertyChanged("LookUpemployees");
            }
        }

        public addformuleessaiView(projetdev _Entity)
        {
            try
            {
                InitializeComponent();
                // Bindings in the XAML resolve against this window's own properties.
                this.DataContext = this;
                Entity = _Entity;

                // A quantity of zero or less is replaced by 1, so the form opens with a usable
                // default.
                if (txtqte.Value <= 0)
                {
                    txtqte.EditValue = 1;
                }



                txtdate.DateTime = DateTime.Now;
                this.Title = "Nouveau Essai Projet " + Entity.projetdevcode;
                lbproduit.Label = Entity.descriptionproduit;

                // Getcodebyprojet yields a pair whose Key is the sequence number and whose Value
                // is the full code. Only the code is shown here, as a preview.
                var getcode = nomenclatureessai.Getcodebyprojet(Entity);

                txtcode.Text = getcode.Value;
            }
            catch (Exception ex)
            {
                // Gestion des erreurs
            }
        }

        public nomenclatureessai MyEssai { get; set; }

        private void btadd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }

                if (txtqte.Value <= 0)
                {
                    DXMessageBox.Show("Erreur,Qte non valide");
                    return;
                }

                // Myemployeeid starts at null, so this check fires until an operator is chosen in
                // the combo.
                if (!Myemployeeid.HasValue)
                {
                    DXMessageBox.Show("Erreur,opérateur obligatoire");

                    return;
                }

                nomenclatureessai MyCde = null;

                using (departmentContext dbcontext = new departmentContext())
                {
                    try
                    {
                        var datedoc = txtdate.DateTime;

                        // The code and sequence are computed again at save time, and those are the
                        // values stored. Whatever txtcode displays is never written.
                        var getcode = nomenclatureessai.Getcodebyprojet(Entity);

                        int numseq = getcode.Key;
                        string fullcode = getcode.Value;
                        var add = dbcontext.nomenclatureessais.Add(new nomenclatureessai
                        {
                            projetdevid = Entity.projetdevid,
                            nomenclatureessaicode = fullcode,
                            nomenclatureessaisequence = numseq,
                            dateoperation = txtdate.DateTime,
                            datecreation = DateTime.Now,
                            qte = txtqte.Value,
                            description = txtdescription.Text,
                            ph = txtphtheo.Text,
                            phreel=txtphreel.Text,
                            employeeid = Myemployeeid,
                        });

                        dbcontext.SaveChanges();

                        // After SaveChanges the entry's entity carries any key values the database
                        // generated.
                        MyCde = add.Entity;
                    }
                    catch (Exception ex)
                    {
                        // A rollback happens only when a transaction is open on this context. In
                        // every failure case the message is shown and MyCde stays null, so the
                        // dialog stays open.
                        if (dbcontext.Database.CurrentTransaction != null)
                        {
                            dbcontext.Database.RollbackTransaction();
                        }
                        DXMessageBox.Show(ex.Message);
                    }
                }

                // MyCde is non-null only after a successful SaveChanges, which is the only path
                // that sets DialogResult to true.
                if (MyCde != null)
                {
                    MyEssai = MyCde;
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }

        }

        private void btn_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            this.DialogResult = false;
            this.Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Wpp_Closed(object sender, EventArgs e)
        {
            try
            {
                // The list is assigned through the setter so that PropertyChanged fires and bound
                // editors pick up employees added in the employee window.
                LookUpemployees = mycontext.employees.AsNoTracking().Where(x => x.bloque == false).ToList();

            }
            catch (Exception ex)
            {

                throw;
            }
        }

        private void btnewemplyee_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                if (Entity == null)
                {

                    return;
                }

                var vm = new employeeView();


                Window wpp = new Window();
                wpp.Content = vm;
                wpp.Title = "Employees";
                // Closed is hooked before the window is shown, so the operator list is reloaded
                // however that window ends.
                wpp.Closed += Wpp_Closed;
                mydbinit.Showwindow(wpp);


            }
            catch (Exception ex)
            {
            }


        }
    }
}
