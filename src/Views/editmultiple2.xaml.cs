/*
 * Window that, for one product in a document, loads the product and its variants and lets the user
 * copy one quantity from the vqteremise editor into the qtetrans of variant rows. The constructor
 * records the document context (type, id, sites, purchase or add mode). It then takes the product
 * from the argument or from a read-only query, fills the variant data, and may disable the action
 * button for a transfer voucher past its first state. The three Affect methods share one pattern:
 * reject a negative value, write it into matching rows of Mydata, refresh griddynamique, and reset
 * Myqte to zero on exit.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple2.xaml
    /// </summary>
    public partial class editmultiple2 : Window
    {
        public decimal Myqte { get; set; }
        bool isloaded;
        private departmentContext mycontext { get; set; }
        private produitsview Myproduit { get; set; }
        public DateTime Mydateinventaire { get; set; }
        private DateTime? Mydateouverture { get; set; }
        public DateTime Mydocumentdate { get; set; } //Date du document

        public editmultiple2(DateTime docdate,int typeid, long prodid, long docid, bool isachat, bool isadd = false, int siteid = 0,
            DateTime? dateouverture = null, int siterecepteurid = 0, produitsview Myproduct = null)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Mydocumentdate = docdate;
                mycontext = new departmentContext();
                Myproduitid = prodid;
                Myproduit = Myproduct;
                // A product passed in by the caller is reused; otherwise it is read without change
                // tracking, and if no row matches the id the window title is left unchanged.
                if (Myproduit == null)
                    Myproduit = mycontext.produitsviews.AsNoTracking().Where(x => x.produitid == prodid).FirstOrDefault();
                if (Myproduit != null)
                {
                    this.Title = Myproduit.produitlibelle + "     " + Myproduit.reference + "      " + Myproduit.produitcode;
                }
                Mytypeid = typeid;
                Isachat = isachat;
                Isadd = isadd;
                Mydocumentid = docid;
                // A site id of zero or less falls back to the application's current site, e.g.
                // siteid 0 gives mydbinit.mysite.siteid.
                Mysiteid = siteid > 0 ? siteid : mydbinit.mysite.siteid;
                Mysiterecepteurid = siterecepteurid;
                looktype.SelectedIndex = 0;
                Mydateouverture = dateouverture;
                remplir_declinaisons();
                // For type 9 the document id is looked up as a transfer voucher id; a voucher
                // whose state is above 1 cannot be acted on from this window.
                if(mydbinit.modebontransfert>0 && Mytypeid==9)
                {
                    bontransfert Monbt = mycontext.bontransferts.Where(x => x.bontransfertid == Mydocumentid).FirstOrDefault();
                    if (Monbt != null && Monbt.etatbontransfertid > 1) mybutton.IsEnabled = false;
                }
                // Set only when every step above succeeded; an exception leaves isloaded false.
                this.isloaded = true;
                looktype.IsEnabled = !isadd;
                Mydateinventaire = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // mybutton can be null here if InitializeComponent itself threw.
                if (mybutton != null) mybutton.IsEnabled = false;
            }

        }

        private long Myproduitid { get; set; }
        private int Mytypeid { get; set; }
        private long Mydetid { get; set; }
        private long Mydocumentid { get; set; }
        private int Mysiteid { get; set; }
        private int Mysiterecepteurid { get; set; }
        private int modeid { get; set; }
        private bool Isachat { get; set; }
        private bool Isadd { get; set; }
        public ObservableCollection<produit2> LookUpproduit2s { get; set; }
        public ObservableCollection<declinaisondata> Mydata { get; set; }
        public ObservableCollection<taille> LookUptailles { get; set; }
        public ObservableCollection<couleur> LookUpcouleurs { get; set; }
        object lasrrow;

        bool currentcalc;

        public void Affectcouleurdeclinaison(int colid)

        {
            try
            {

                // Zero is accepted, so a value of 0 clears the quantities; the finally block still
                // resets Myqte after this early return.
                if (vqteremise.Value < 0) { DXMessageBox.Show("Valeur non valide"); return; }
                // Every row of the given colour gets the same quantity, across all sizes.
                foreach (declinaisondata Mysel in this.Mydata.Where(x => x.couleurid == colid)) { Mysel.qtetrans = vqteremise.Value; }
                griddynamique.RefreshData();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { Myqte = 0; }

        }





        public void Affecttailledeclinaison(int tailleid)
        {
            try
            {
                if (vqteremise.Value < 0) { DXMessageBox.Show("Valeur non valide"); return; }
                // Every row of the given size gets the same quantity, across all colours.
                foreach (declinaisondata Mysel in this.Mydata.Where(x => x.tailleid == tailleid)) { Mysel.qtetrans = vqteremise.Value; }
                griddynamique.RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { Myqte = 0; }

        }

        public void Affectdeclinaison()
        {
            try
            {

                if (vqteremise.Value < 0) { DXMessageBox.Show("Valeur non valide"); return; }
                var visibleRows = griddynamique.VisibleItems as ObservableCollection<object>;

                // Only rows that pass the grid's current filter are collected, by produit2id, so
                // hidden rows keep their quantities; every Mydata row sharing a listed produit2id
                // is updated.
                var viewObjects = visibleRows.Select(x => (x as declinaisondata).produit2id).ToList();
                if (viewObjects == null || !viewObjects.Any())
                {
                    // With no visible rows nothing is changed and the grid is not refreshed.
                    return;

                }

                foreach (declinaisondata Mysel in this.Mydata.Where(x => viewObjects.Contains(x.produit2id))) { Mysel.qtetrans = vqteremise.Value; }
                griddynamique.RefreshData();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { Myqte = 0; }
        }
    }
}
