/*
 * A dialog window lets the user pick a rayon, a niveau and an etage from three lists loaded
 * through a database context. It then looks up the emplacement that matches all three and hands
 * its id back to the caller. The window is its own DataContext, so bindings target its list
 * properties and its three object-typed selection properties, and each of these raises
 * PropertyChanged when it changes. One lazily created departmentContext serves both the list loads
 * and the final lookup. A caller reads Myemplacementid after ShowDialog returns true. Cancelling
 * returns false and leaves the id null.
 */
using Galvalia.Model;
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for choixemplacementView.xaml
    /// </summary>
    public partial class choixemplacementView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The context is created on the first read of mycontext and reused for the rest of the
        /// window's life. Assigning mycontext replaces it and raises PropertyChanged.
        /// </summary>
        private departmentContext _context = null;
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public choixemplacementView()
        {
            try
            {
                InitializeComponent();
                // The window is made its own DataContext before the lists are filled. As a result,
                // each list setter's notification reaches bindings on this instance.
                this.DataContext = this;
                this.Title = "Choix Emplacement";


                remplir_detrayon();
                remplir_detniveau();
                remplir_detetage();
            }
            catch (Exception ex)
            {

            }
        }
        private System.Collections.Generic.List<rayonemplacement> _Listedetrayons = null;
        /// <summary>
        /// A binding may read the list while it is still null, either before the constructor filled
        /// it or after a failed load. In that case the getter runs the query again. It can still
        /// return null, because remplir_detrayon swallows any exception.
        /// </summary>
        public System.Collections.Generic.List<rayonemplacement> Listedetrayons
        {
            get
            {
                try
                {
                    if (_Listedetrayons == null)
                        remplir_detrayon();
                }
                catch (Exception ex)
                {
                }
                return _Listedetrayons;
            }
            set
            {

                // The comparison is by reference. Assigning a freshly queried list therefore
                // always raises the notification, even when its contents are identical.
                if (_Listedetrayons != value)
                {
                    _Listedetrayons = value;
                    RaisePropertyChanged("Listedetrayons");

                }

            }
        }
        private System.Collections.Generic.List<niveauemplacement> _Listedetniveaus = null;
        public System.Collections.Generic.List<niveauemplacement> Listedetniveaus
        {
            get
            {
                try
                {
                    if (_Listedetniveaus == null)
                        remplir_detniveau();
                }
                catch (Exception ex)
                {
                }
                return _Listedetniveaus;
            }
            set
            {

                if (_Listedetniveaus != value)
                {
                    _Listedetniveaus = value;
                    RaisePropertyChanged("Listedetniveaus");

                }

            }
        }
        void remplir_detrayon()
        {
            try
            {
                // AsNoTracking returns entities that the context's change tracker does not keep.
                // The query runs synchronously on the calling thread.
                this.Listedetrayons = mycontext.rayonemplacements.AsNoTracking().ToList();


            }
            catch (Exception ex)
            {

            }
        }

        void remplir_detetage()
        {
            try
            {
                this.Listedetetages = mycontext.etageemplacements.AsNoTracking().ToList();


            }
            catch (Exception ex)
            {

            }
        }
        private System.Collections.Generic.List<etageemplacement> _Listedetetages = null;
        public System.Collections.Generic.List<etageemplacement> Listedetetages
        {
            get
            {
                try
                {
                    if (_Listedetetages == null)
                        remplir_detetage();
                }
                catch (Exception ex)
                {
                }
                return _Listedetetages;
            }
            set
            {

                if (_Listedetetages != value)
                {
                    _Listedetetages = value;
                    RaisePropertyChanged("Listedetetages");

                }

            }
        }
        void remplir_detniveau()
        {
            try
            {
                this.Listedetniveaus = mycontext.niveauemplacements.AsNoTracking().ToList();


            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The value is typed as object and cast in btadd_Click. The bound selection must be a
        /// rayonemplacement; otherwise the cast throws, and btadd_Click's catch shows the exception
        /// message.
        /// </summary>
        private object _Myrayonid;
        public object Myrayonid
        {
            get { return _Myrayonid; }
            set
            {
                if (_Myrayonid != value)
                {
                    _Myrayonid = value; RaisePropertyChanged("Myrayonid");


                }
            }
        }
        private object _Myniveauid;
        public object Myniveauid
        {
            get { return _Myniveauid; }
            set
            {
                if (_Myniveauid != value)
                {
                    _Myniveauid = value; RaisePropertyChanged("Myniveauid");


                }
            }
        }
        private object _Myetageid;
        public object Myetageid
        {
            get { return _Myetageid; }
            set
            {
                if (_Myetageid != value)
                {
                    _Myetageid = value; RaisePropertyChanged("Myetageid");


                }
            }
        }
        /// <summary>
        /// The value stays null unless btadd_Click finds a matching emplacement. It is set just
        /// before DialogResult becomes true.
        /// </summary>
        public int? Myemplacementid { get; set; }
        #region"boutton"

        /// <summary>
        /// The three selections are checked in the order rayon, niveau, etage. The method stops
        /// with a prompt at the first one that is missing, and otherwise turns each selection into
        /// its id. For example, ids 2, 1 and 3 select the first emplacement whose rayon, niveau and
        /// etage keys equal 2, 1 and 3.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int idrr = 0;
                if (Myrayonid == null)
                {
                    DXMessageBox.Show("Veuillez selectionner Rayon");
                    return;
                }
                else
                    idrr = ((rayonemplacement)Myrayonid).rayonemplacementid;

                int idnn = 0;
                if (Myniveauid == null)
                {
                    DXMessageBox.Show("Veuillez selectionner Niveau");
                    return;
                }
                else
                    idnn = ((niveauemplacement)Myniveauid).niveauemplacementid;

                int idee = 0;
                if (Myetageid == null)
                {
                    DXMessageBox.Show("Veuillez selectionner Etage");
                    return;
                }
                else
                    idee = ((etageemplacement)Myetageid).etageemplacementid;


                // This lookup runs against the same context instance that loaded the lists.
                var item = mycontext.emplacements.Where(x => x.rayonemplacementid == idrr && x.niveauemplacementid == idnn && x.etageemplacementid == idee).FirstOrDefault();
                // If no emplacement matches the combination, no message appears. The window stays
                // open and Myemplacementid is unchanged.
                if (item != null)
                {
                    this.Myemplacementid = item.emplacementid;
                    // Setting DialogResult to true makes ShowDialog return true to the caller.
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // A failed cast or query error is reported in a message box titled "Error", and
                // the window stays open.
                DXMessageBox.Show(ex.Message, "Error");
            }
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult to false makes ShowDialog return false. This tells the
                // caller that no emplacement was chosen.
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            { }
        }
        #endregion

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
