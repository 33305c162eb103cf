/*
 * Builds a WPF window for editing one product's entries on a document. The constructor stores the
 * caller's document, type, site and product context, opens its own database context and prefills
 * the fields. When no product is passed, it is loaded from the product view and supplies the title
 * and default prices. Type 99 switches to an inventory mode that shows an assignment date and
 * hides prices. Other types prefill HT, TTC, discount and net TTC, either from the first supplied
 * detail line or from the product's purchase or sale prices. Any exception during these steps is
 * shown in a message box instead of propagating.
 */
using MimeKit;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Dapper;
using FastReport;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Globalization = System.Globalization;
using Image = System.Drawing.Image;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple.xaml
    /// </summary>
    /// 
    public partial class editmultiple : Window
    {
      
        public editmultiple(DateTime docdate, int typeid, long prodid, long docid, bool isachat, bool isadd = false,int siteid=0, DateTime? dateouverture=null,int siterecepteurid=0, produitsview Myproduit = null,bool _iseditcolor=false, ObservableCollection<object> _Listedets = null)
        {
            try
            {
                InitializeComponent();

                // Binding the window to itself lets the XAML reach the properties assigned below.
                DataContext = this;


                iseditcolor = _iseditcolor;
                Mydocumentdate = docdate;

                mycontext = new departmentContext();

                Myproduitid = prodid;
                this.Myproduit = Myproduit;

                // The product is fetched without change tracking. The result goes into the
                // parameter, not the property, and feeds the title and price prefill in this
                // constructor.
                if (Myproduit == null)
                {
                    Myproduit = mycontext.produitsviews.AsNoTracking().Where(x => x.produitid == prodid).FirstOrDefault();
                }
                if (Myproduit != null)
                {
                    Title = Myproduit.produitlibelle + "     " + Myproduit.reference + "      " + Myproduit.produitcode;
                }
               
                Mytypeid = typeid;
                Isachat = isachat;
                Isadd = isadd;
                Mydocumentid = docid;
                
                // A site id of zero or less falls back to the current site held by mydbinit.
                Mysiteid =siteid >0? siteid: mydbinit.mysite.siteid;
                Mysiterecepteurid = siterecepteurid;
                looktype.SelectedIndex = 0;
              
                Mydateouverture = dateouverture;
                // Listedets takes the caller's list only in color-edit mode; otherwise it keeps
                // its existing value, which the price prefill below still reads.
                if(iseditcolor)
                {
                    Listedets = _Listedets;
                }
                // remplir_declinaisons runs only after the document, site and list fields are set,
                // and isloaded is raised only after it returns.
                remplir_declinaisons();
                isloaded = true;
                // The type selector can be changed only when editing, not when adding.
                looktype.IsEnabled = !Isadd;
                Mydateinventaire = DateTime.Now;
                // In transfer mode, a type 9 document whose transfer state id is above 1 gets
                // mybutton disabled; a missing transfer row leaves it enabled.
                if ((mydbinit.modebontransfert > 0) && (Mytypeid == 9))
                {
                    var mytransfert = mycontext.bontransferts.Where(x => x.bontransfertid == Mydocumentid).FirstOrDefault();
                    if (mytransfert != null)
                    {    
                        if ( mytransfert.etatbontransfertid > 1)
                        {
                            mybutton.IsEnabled = false;
                        }
                    }
                }
               
                
                if (typeid == 99)
                {
                    looktype.IsEnabled = false;
                    laffectation.Visibility = Visibility.Visible;
                    // The assignment date comes from the inventory detail row matching both this
                    // document and this product.
                    var det = mycontext.detinventaires.AsNoTracking().Where(x => x.inventaireid == Mydocumentid && x.produitid==Myproduitid).FirstOrDefault();
                    if(det != null)
                    {
                        Mydateinventaire = det.dateaffectaion;
                    }
                    else
                    {
                        // Without such a row the opening date is used; a null dateouverture makes
                        // this cast throw, which the catch below reports.
                        Mydateinventaire =(DateTime) dateouverture;
                    }
                    txtdateaffectation.DateTime = Mydateinventaire;
                    lgprix.Visibility = Visibility.Hidden;
                }
                else
                {
                    laffectation.Visibility = Visibility.Hidden;


                    if (Isadd)
                    {
                        if (Myproduit != null)
                        {
                            // Only the first detail line is read, and through dynamic binding, so
                            // its member names are resolved at run time.
                            dynamic mydet = (Listedets != null && Listedets.Any()) ? Listedets.FirstOrDefault() : null;
                            if (mydet != null)
                            {
                                // Detailvente lines expose prixht and prixttc, while other line
                                // types expose ht and ttc; the remise and net computation is the
                                // same for both.
                                if (mydet is Detailvente)
                                {
                                    txtprixht.Value = mydet.prixht;
                                    txtprixttc.Value = mydet.prixttc;
                                    txtremise.Value = mydet.remise;
                                    // Net unit TTC is the line's total net TTC over its quantity,
                                    // e.g. 190 / 2 = 95; a quantity of zero or less falls back to
                                    // the gross TTC.
                                    txtprixttcnet.Value = Math.Round(mydet.qte > 0 ? mydet.totalttcnet / mydet.qte : txtprixttc.Value, 6);
                                }
                                else
                                {
                                    txtprixht.Value = mydet.ht;
                                    txtprixttc.Value = mydet.ttc;
                                    txtremise.Value = mydet.remise;
                                    txtprixttcnet.Value = Math.Round(mydet.qte > 0 ? mydet.totalttcnet / mydet.qte : txtprixttc.Value, 6);
                                }
                            }
                            else
                            {
                                if(Isachat)
                                {
                                    // Purchase prices store the net TTC, so gross TTC is rebuilt
                                    // by undoing the discount: 90 with 10% gives 90 / 0.9 = 100.
                                    // With no discount, gross TTC is not assigned here and keeps
                                    // its current value.
                                    txtprixttcnet.Value = Myproduit.ttc_achat;
                                    txtremise.Value = Myproduit.remise_achat;
                                    if (txtremise.Value > 0)
                                    {
                                        txtprixttc.Value = Math.Round(Myproduit.ttc_achat / (1 - txtremise.Value / 100), 6);
                                    }
                                    // HT strips the combined dc and fodec percentage, then VAT:
                                    // 100 / (1.01 * 1.19) ≈ 83.201597.
                                    var tempht = txtprixttc.Value / ((1 + (Myproduit.dcachat+Myproduit.fodecachat)/ 100) * (1 + Myproduit.tvaachat / 100));
                                    txtprixht.Value = Math.Round(tempht, 6);
                                }
                                else
                                {
                                    // Sale prices store gross TTC, so net is derived forward, e.g.
                                    // 100 with 5% gives 95, and HT is left unrounded.
                                    txtprixttc.Value = Myproduit.ttc_vente;
                                    txtremise.Value = Myproduit.remiseduau;
                                    var tempht = txtprixttc.Value /((1 + (Myproduit.dcvente + Myproduit.fodecvente) / 100) * (1 + Myproduit.tvavente / 100));
                                    txtprixht.Value = tempht;
                                    txtprixttcnet.Value = Math.Round(txtprixttc.Value * (1 - txtremise.Value / 100), 6);
                                }
                            }
                        }

                    }
                    else
                    {
                        if (Myproduit != null)
                        {
                            // When editing, product prices are used only if no detail line was
                            // supplied; otherwise the price fields are not touched here.
                            var mydet = (Listedets != null && Listedets.Any()) ? Listedets.FirstOrDefault() : null;
                            if (mydet == null)
                            {
                                if (Isachat)
                                {
                                    txtprixttcnet.Value = Myproduit.ttc_achat;
                                    txtremise.Value = Myproduit.remise_achat;
                                    if (txtremise.Value > 0)
                                    {
                                        txtprixttc.Value = Math.Round(Myproduit.ttc_achat / (1 - txtremise.Value / 100), 6);
                                    }
                                    var tempht = txtprixttc.Value / ((1 + (Myproduit.dcachat + Myproduit.fodecachat) / 100) * (1 + Myproduit.tvaachat / 100));
                                    txtprixht.Value = Math.Round(tempht, 6);
                                }
                                else
                                {
                                    txtprixttc.Value = Myproduit.ttc_vente;
                                    txtremise.Value = Myproduit.remiseduau;
                                    var tempht = txtprixttc.Value /((1 + (Myproduit.dcvente + Myproduit.fodecvente) / 100) * (1 + Myproduit.tvavente / 100));
                                    txtprixht.Value = tempht;
                                    txtprixttcnet.Value = Math.Round(txtprixttc.Value * (1 - txtremise.Value / 100), 6);
                                }
                            }
                        }
                    }
                }
               


             

            }
            catch (Exception ex)
            {
                // The error is only displayed, so the window remains constructed with whatever was
                // set before the failure.
                MessageBox.Show(ex.Message);
               
            }

        }







    }
}
