/*
 * Sets up a WPF window showing the extra fields of one document. It stores the view model, a type
 * code and a document id, loads lookup lists from a new database context, and copies the view
 * model's Entity values into the editors. It then shows or hides groups of labels depending on the
 * type code. The lookup editors get their id fields before and after binding, so the values read
 * later from Entity are the ones that end up shown. An exception anywhere in the constructor is
 * caught by the outer block, so the window can open only partly filled.
 */
using DevExpress.Data;
using Galvalia.Model;
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Windows;

namespace Galvalia.Views
{
    public partial class complementcfacture : Window
    {
        /// <summary>
        /// The type code picks which fields are visible: 0 shows the delay, count and revision
        /// fields, 3 shows the withholding fields, and codes 0 and 3 both set the language.
        /// </summary>
        public complementcfacture(object _Myviewmodel,int _typeid,long docid)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Myviewmodel = _Myviewmodel;
                Mytypeid = _typeid;
                Mydocumentid = docid;
                // Sets the company-wide rate as the default; for type 3 it is replaced by the
                // entity's own rate further down.
                txttauxrs.Value = mydbinit.mysociete.tauxrs;


                mycontext = new departmentContext();
                // ToList runs each query once, so the combos work on in-memory lists and not on
                // the live context.
                Lookupdevises = mycontext.devises.ToList();
                Lookupmodalitereglements = mycontext.modalitereglements.ToList();
                Lookupagencebs = mycontext.agencebs.ToList();
                Lookupvehicules = mycontext.vehicules.ToList();
                Lookupchauffeurs = mycontext.employees.ToList();

                txtdescription.Text = Myviewmodel.Entity.description;
                txtchauffeurlibelle.Text = Myviewmodel.Entity.chauffeurlibelle;
                txtvehiculelibelle.Text = Myviewmodel.Entity.vehiculelibelle;
                txtnuminterne.Text = Myviewmodel.Entity.numerointerne;
                Mychauffeurid = Myviewmodel.Entity.chauffeurid;
                // If reading the payment-terms id throws, Mymodaliteid keeps its earlier value and
                // the constructor goes on.
                try
                {
                    Mymodaliteid = Myviewmodel.Entity.modalitereglementid;
                }
                catch (Exception ex)
                {
                    
                }
                
                txtmodalite.ItemsSource = Lookupmodalitereglements;
                txtmodalite.EditValue = Mymodaliteid;
                txtmodalite.ValueMember = "modalitereglementid";
                txtmodalite.DisplayMember = "libelle";
                txtbanque.ItemsSource = Lookupagencebs;
                // Mybanqueid is only read from the entity near the end, so this first binding may
                // show an earlier value until it is set again there.
                txtbanque.EditValue = Mybanqueid;
                txtbanque.ValueMember = "agencebid";
                txtbanque.DisplayMember = "libelle";

                

                lookdevise.ItemsSource = Lookupdevises;
                lookdevise.EditValue = Mydeviseid;
                lookdevise.ValueMember = "deviseid";
                lookdevise.DisplayMember = "libelle";
                lookvehicule.ItemsSource = Lookupvehicules;
                lookvehicule.EditValue = Myvehiculeid;
                lookvehicule.ValueMember = "vehiculeid";
                lookvehicule.DisplayMember = "libelle";
                lookchauffeur.ItemsSource = Lookupchauffeurs;
                lookchauffeur.EditValue = Mychauffeurid;
                lookchauffeur.ValueMember = "employeeid";                
                lookchauffeur.DisplayMember = "name";

                txttrajet.Text = Myviewmodel.Entity.trajet;
                Myvehiculeid = Myviewmodel.Entity.vehiculeid;
                // Sets EditValue again now that the vehicle id has been read; the value bound
                // above came before this assignment.
                lookvehicule.EditValue = Myvehiculeid;
                
                try
                {
                    Mydeviseid = Myviewmodel.Entity.deviseid;
                    lookdevise.EditValue = Mydeviseid;
   
                }
                catch (Exception ex)
                {

                }



                if (Mytypeid == 0)
                {
                    txtdelaioption.EditValue = Myviewmodel.Entity.delaioption;
                    txtdelailivraison.EditValue = Myviewmodel.Entity.delailivraison;
                    txtnb.EditValue = Myviewmodel.Entity.nb;
                    txtobjrevision.EditValue = Myviewmodel.Entity.objetrevision;
                }
                else
                {
                   lbdelaioption.Visibility = Visibility.Hidden;
                   lbdelailivraison.Visibility = Visibility.Hidden;
                   lbnb.Visibility= Visibility.Hidden;
                   lbobjrevision.Visibility = Visibility.Hidden;
                }
                if (Mytypeid == 0 || Mytypeid == 3)
                {
                    // Any language id of 1 or more selects the second entry: langueid 2 gives
                    // index 1, and 0 gives index 0.
                    combolangue.SelectedIndex =  Myviewmodel.Entity.langueid >= 1 ? 1 : 0;
                }
                if (Mytypeid == 3)
                {
                    txttauxrs.Value = Myviewmodel.Entity.tauxrs;
                    txtretenuevalide.IsChecked = Myviewmodel.Entity.retenuevalide;
                    txtcommandevise.IsChecked = Myviewmodel.Entity.commandevise;
                }
                else
                {
                    lbtauxrs.Visibility = Visibility.Hidden;
                    lbretenuevalide.Visibility = Visibility.Hidden;
                    lbcommandevise.Visibility= Visibility.Hidden;
                }


                // Every code above 6 (for example 7) also hides the currency and payment-terms
                // labels, on top of the hiding done above.
                if (Mytypeid > 6)
                {
                    lbdevise.Visibility = Visibility.Hidden;
                    lbmodalite.Visibility= Visibility.Hidden;
                }

                try
                {
                    // Reading the bank agency id last and setting txtbanque.EditValue again makes
                    // the bank combo show the entity's agency.
                    Mybanqueid = Myviewmodel.Entity.agencebid;
                    txtbanque.EditValue = Mybanqueid;
                }
                catch (Exception ex)
                {
                 
                }
            }catch(Exception ex)
            {
                
            }
           
        }
    }
}
