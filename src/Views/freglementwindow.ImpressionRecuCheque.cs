/*
 * Prints the documents tied to the payment shown in this window and prepares the first payment-row
 * inputs. Printrecu and Printcheque follow the same path: they do nothing in add mode or without a
 * current entity, reload the payment through freglement.GetfichesuivedetInfo, convert its net
 * amount to words, and hand a MyMasterObjectSource holding that single payment to
 * mycalcul.ShowReport. Printcheque runs inside mycalcul.imprimeravecsociete, whose callback
 * supplies the company object the templates read. The print buttons call these methods or
 * mycalcul.PrintMyFretenue, and most handlers swallow exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Net.Http.Json;
using FastReport;
using DevExpress.Xpf.Core;
using Galvalia.Views;
using Galvalia.Common;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour freglementwindow.xaml
    /// </summary>
    public partial class freglementwindow
    {

        private void initrow0()
        {
            try
            {
                // A fresh freglement is built only to copy its default mode, bank and status ids,
                // so row 0 starts from the entity's own defaults.
                var newrow = new freglement();
                Mymode0id = newrow.modereglementid;
                Mybanque0id = newrow.agencebid;
                Mystatus0id = newrow.statusreglementid;
                Myecheance0 = DateTime.Now;
                Mydescription0 = "";
                Mynumero0 = "";
                Mymontantrs0 = 0;
                Mybanque0 = "";
                // The amount is prefilled with the client balance only for a new, unsaved payment
                // (Isadd and Myid 0); editing an existing one starts at zero.
                if (Isadd && Myid == 0)
                {
                    Mymontant0 = Mysoldeclt;
                }
                else
                {
                    Mymontant0 = 0;
                }
            }
            catch (Exception)
            {

            }
        }

        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from addrow0 is swallowed, so a failed add leaves the window
                // unchanged without a message.
                addrow0();
            }
            catch (Exception)
            {

            }
        }

        public void Printrecu()
        {
            try
            {

                if (Isadd == true)//mode ajout on ne fait pas               
                    return;
                if (Myentity == null)//on ne fait pas pas de ligne
                    return;
               // The query runs with AsNoTracking, so the rows read here are not tracked by
               // mycontext.
               var myregls = freglement.GetfichesuivedetInfo( mycontext.freglements.AsNoTracking().Where(x=>x.freglementid==Myentity.freglementid)).ToList();
                // The net amount is rounded to three decimals before conversion, e.g. 12.34567
                // becomes 12.346, so the words match a three-decimal figure.
                var mymontant = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myregls.FirstOrDefault().montantnet,3));
                Report report = new FastReport.Report();

                var frmmaster = new MyMasterObjectSource();

                ObservableCollection<freglement> myfbl = new ObservableCollection<freglement>();
                myfbl.Add(myregls.FirstOrDefault());
                frmmaster.freglements = myfbl;
                frmmaster.paramstring  = mymontant;
                // The receipt uses the fixed template name recufreglement; the amount in words
                // travels in paramstring.
                mycalcul.ShowReport(frmmaster, "recufreglement");
              

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Printcheque()
        {
            try
            {

                if (Isadd == true)//mode ajout on ne fait pas               
                    return;
                if (Myentity == null)//on ne fait pas pas de ligne
                    return;
                var myregls = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.freglementid == Myentity.freglementid)).FirstOrDefault();
                // With no matching payment the method returns quietly, before anything is
                // converted or printed.
                if (myregls == null)
                    return;
                var mymontant = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(myregls.montantnet, 3));
                // The figure is wrapped in # marks and formatted with grouped digits and exactly
                // three decimals.
                var mymtactivite = "#" + decimal.Round(myregls.montantnet, 3).ToString("# ### ###.000")+ "#";
                // The rounded value is written back so the report's numeric field agrees with the
                // words and the framed figure.
                myregls.montantnet = decimal.Round(myregls.montantnet, 3);

                Report report = new FastReport.Report();

                    // This writes the amount in words and the framed figure into the description
                    // and activite fields of mysociete, so the bill of exchange template reads
                    // them from the company object; they are put back after printing.
                mycalcul.imprimeravecsociete(mymycomp =>
                {
                mymycomp.description = mymontant;
                mymycomp.activite = mymtactivite;
                
                // A non-empty adresse2 replaces the address on the company object given to the
                // callback; otherwise the main address stays.
                if (!string.IsNullOrEmpty(mydbinit.mysociete.adresse2))
                {
                    mymycomp.adresse = mydbinit.mysociete.adresse2;
                }

              
                // Mode id 2 takes the cheque branch, whose template name comes from the payment's
                // bank agency; every other mode prints the traite template.
                if (myregls.modereglementid ==2)
                {
                   // modéle cheque

                    var agence = mycontext.agencebs.AsNoTracking().Where(x => x.agencebid == myregls.agencebid).FirstOrDefault();

                   

                    if (agence!=null)
                    {
                        var frmmaster = new MyMasterObjectSource();

                        ObservableCollection<freglement> myfbl = new ObservableCollection<freglement>();
                        myfbl.Add(myregls);
                        frmmaster.paramstring = mymontant;
                        frmmaster.paramstring2 = mymtactivite;
                        frmmaster.freglements = myfbl;

                        // With no agency found or no chequemodel set on it, nothing is printed and
                        // no message appears.
                        if (!string.IsNullOrEmpty(agence.chequemodel))
                        {
                            
                            mycalcul.ShowReport(frmmaster, agence.chequemodel);
                        }
                    }

                }
                else
                {
                   // mode traite

                    var frmmaster = new MyMasterObjectSource();

                    ObservableCollection<freglement> myfbl = new ObservableCollection<freglement>();
                    myfbl.Add(myregls);
                    frmmaster.freglements = myfbl;
                    // The traite template gets the callback's company object, carrying the amount
                    // in words and the framed figure.
                    frmmaster.mysociete = mymycomp;
                   
                    // When modeprinttraite is 1 the user picks a print variant, and paramint is
                    // set only if the dialog is confirmed.
                    if (mydbinit.modeprinttraite == 1)
                    {
                        var vwc = new choixprintView();
                        if (vwc.ShowDialog() == true)
                        {
                      
                                frmmaster.paramint = vwc.choixprintid;
                       

                        }
                    }
                    
                    // The traite prints even when the choice dialog is cancelled, with paramint
                    // left as it was.
                    mycalcul.ShowReport(frmmaster, "traite");


                }
                });


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The receipt button prints through Printrecu, which already reports its own
                // errors.
                Printrecu();
            }
            catch { }
        }

        private void griddet_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
           
          
        }
        

 
        private void GroupBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focusing this group box clears the current detail row and hides the assignment
                // group and the add and delete buttons.
                griddet.CurrentItem = null;
                grpaffect.Visibility = Visibility.Hidden;
                btadd.Visibility = Visibility.Hidden;
                btdelete.Visibility = Visibility.Hidden;

            }
            catch (Exception ex)
            {

            }
        }

   

        private void chrs_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void chrs_Unchecked(object sender, RoutedEventArgs e)
        {
          
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printcheque shows its own error messages; anything escaping it is dropped here.
                Printcheque();
            }
            catch (Exception ex)
            {
               
               
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
           try
            {
                if (Isadd == true)//mode ajout on ne fait pas               
                    return;
                if (Myentity == null)//on ne fait pas pas de ligne
                    return;
                // The withholding document prints only when typeid is 0 and montantrs is above
                // zero, e.g. 15.000 prints while 0 does not.
                if ( Myentity.typeid != 0 || Myentity.montantrs <= 0)// pas rs
                    return;
                // Printing of the withholding is handed to mycalcul with the tracked current
                // entity, not a reloaded copy.
                mycalcul.PrintMyFretenue(Myentity);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btclose_Click_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
