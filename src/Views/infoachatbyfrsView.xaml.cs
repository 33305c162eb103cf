/*
 * Shows a product's purchase history as one row per supplier, each with the date, price excluding
 * tax and discount from that supplier's most recent qualifying document line. The constructor
 * stores the product and calls remplir_det, which queries the database context and replaces
 * Listedets with the summary. Listedets raises PropertyChanged so the window, used as its own
 * DataContext, can refresh its bindings. Reading Listedets while it is null also triggers
 * remplir_det.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using MaterialDesignThemes.Wpf;
using Microsoft.VisualBasic;
using Syncfusion.Windows.Shared;
using Syncfusion.XlsIO;
using System.Windows.Threading;

using Microsoft.Win32;
using DevExpress.Data;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Input;
using Dapper;
using mvp_xlsexport = Galvalia.Model;
using System.Data.Common;

namespace Galvalia.Views
{
    public partial class infoachatbyfrsView : Window, INotifyPropertyChanged
    {
        public infoachatbyfrsView(Galvalia.Model.produit prod)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                // Myproduit has to be set before remplir_det runs, because the query filters on
                // its produitid.
                Myproduit = prod;

                remplir_det();
                this.Title = $"Infos-Achat/Fournisseur           {Myproduit.produitlibelle}";
            }
            catch (Exception)
            {
            }
        }


        void remplir_det()
        {
            try
            {
                        // Keeps the product's lines whose remise is below 100 and whose modedocid
                        // is 6 or 8, read without change tracking; this goes through the setter,
                        // so _Listedets is no longer null and later reads of Listedets do not
                        // rerun the query.
                        Listedets = mycontext.vdetventeachats.AsNoTracking().Where(x => x.produitid == Myproduit.produitid && x.remise < 100 && (x.modedocid == 6 || x.modedocid == 8)).ToList();

                        //select a fournisseur 
                        var etatgroup = Listedets.Select(x => x.fournisseurid).Distinct().ToList();



                        List<vdetventeachat> lvtentes = new List<vdetventeachat>();
                        foreach (var cc in etatgroup)
                        {
                            // If one supplier has two matching lines, only the one with the later
                            // datedocument is kept; FirstOrDefault cannot return null here, since
                            // each id came from Listedets.
                            var vvente = Listedets.Where(x => x.fournisseurid == cc).OrderByDescending(x => x.datedocument).FirstOrDefault();

                            // The summary row copies only these four fields, so its other
                            // properties keep their defaults.
                            lvtentes.Add(new Galvalia.Model.vdetventeachat()
                            {
                                fournisseurlibelle = vvente.fournisseurlibelle,
                                datedocument = vvente.datedocument,
                                prixht = vvente.prixht,
                                remise = vvente.remise
                            });

                        }

                        // Sorting by date puts the most recently used supplier first; this
                        // assignment raises PropertyChanged for Listedets.
                        Listedets = lvtentes.OrderByDescending(x => x.datedocument).ToList();
            }
            catch (Exception)
            {
            }
        }


        private Galvalia.Model.produit Myproduit { get; set; }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // Copying the event to a local means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        protected departmentContext mycontext
        {
            // The context is created on first use and then reused for every later query.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        private departmentContext _context;

        public List<vdetventeachat> Listedets
        {
            get
            {
                try
                {
                    // If remplir_det throws, its own catch leaves _Listedets null, and this getter
                    // returns null.
                    if (_Listedets == null)
                    {
                        remplir_det();
                    }
                }
                catch (Exception)
                {
                }
                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }
        private List<vdetventeachat> _Listedets;
    }
}
