/*
 * Loads and displays the payment lines of a client payment window and keeps the window's client,
 * rate and type state in step with them. remplirgriddet builds Listedets from creglements, either
 * empty for a new payment or from the current payment's group when editing, then refreshes the
 * allocation and detail grids and picks the selected row. Setting Myclientid reads the client
 * once, copies its employee, name, balance and due amount, picks the withholding rate and rewrites
 * the title. Setting Mytypeid refreshes the detail grid.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using FastReport;

namespace Galvalia.Views
{
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
        public void remplirgriddet()
        {
            try
            {
                Listedets = new ObservableCollection<rreglement>();
                if (Isadd)
                {
                    // The always-false filter still runs the query through creglement.getinfo, so
                    // a new payment starts with an empty list of the same row type.
                    Listedets = new ObservableCollection<rreglement>(creglement.getinfo(mycontext.creglements.AsNoTracking().Where(x => false).OrderBy(x => x.creglementid)));
                }
                else
                {
                    // Takes the payment itself plus every payment sharing its positive multipleid;
                    // for Myid 12 and Mymultipleid 5 this returns row 12 and all rows with
                    // multipleid 5, while multipleid 0 matches nothing extra.
                    Listedets = new ObservableCollection<rreglement>(creglement.getinfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Myid || (x.multipleid > 0 && x.multipleid == this.Mymultipleid )).OrderBy(x => x.creglementid)));
                    
                }
                rempliraffectation();
                remplir_gridreglementdet(1);
                // On the first load of an existing payment the row with id Myid is selected; in
                // every other case the last row is.
                if (Isadd == false && isfirstloaded == true )
                {
                    griddet.SelectedItem = Listedets.Where(x => x.id == Myid).FirstOrDefault();
                }
                else
                {
                    griddet.SelectedItem = Listedets.LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Any failure is only shown to the user, leaving Listedets with whatever was last
                // assigned.
                MessageBox.Show(ex.Message);
            }
        }
        public bool Isadd { get; set; }        

        public bool Isedit
        {
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                RaisePropertyChanged("Isedit");

            } get { return _Isedit; }
        }

        public string txtsolde { get; set; }
        public string txtecheance { get; set; }

        public decimal Mytauxrs0
        {
            set
            {
                _Mytauxrs0 = value;
                RaisePropertyChanged("Mytauxrs0");

            } get { return _Mytauxrs0; }
        }
        
        public long Myclientid
        { set {
                // The guard stops a repeated value from querying the database and rewriting the
                // title again.
                if (myclientid == value)
                    return;

                myclientid = value;

                RaisePropertyChanged("Myclientid");
                if ( Myclientid > 0)
                {
                    var client = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                    if (client != null)
                    {
                        Myemployeeid = client.employeeid;
                        RaisePropertyChanged("Myemployeeid");
                        Mysoldeclt = client.solde;
                    }
                    // With no matching client the name, balance texts, rate and title keep their
                    // previous values.
                    if (client == null)
                        return;
                    Myraison0 = client.nom;
                    // Spaces in the pattern group thousands, so 1234567.5 shows as "1 234
                    // 567.500".
                    txtsolde = client.solde.ToString("### ### ##0.000");
                    txtecheance = client.echeance.ToString("### ### ##0.000");
                    // A new payment uses the client's rate when it is positive and the company
                    // rate otherwise, so a client rate of 0 falls back to mysociete.tauxrs; an
                    // edited payment keeps its stored rate.
                    Mytauxrs0 = Isadd ? (client.tauxrs > 0 ? client.tauxrs : mydbinit.mysociete.tauxrs) : Myentity.tauxrs;
                    remplir_gridreglementdet(1);
                    this.Title = Isadd ? string.Format("Nouveau Reglement CLient  Solde {0} Echeance {1}", txtsolde , txtecheance ) : string.Format("Reglement CLient {0} Solde {1} Echeance {2}", Myid , txtsolde, txtecheance);
                }
                else
                {
                    this.Title = Isadd ? string.Format("Nouveau Reglement CLient") : string.Format("Reglement CLient {0}", Myid);
                }
            }
            get { return myclientid; } }
        private string raison { get; set; }

        public int Mytypeid
        {
            set
            {
                if (mytypeid == value)
                    return;
                if (mytypeid != value )
                {                    
                    // Any real change of type sets firstin before the detail grid is rebuilt.
                    firstin = true;
                }
                else
                {
                    firstin = false;
                }
                mytypeid = value;

                RaisePropertyChanged("Mytypeid");
                this.Mytypeid = Mytypeid;
                remplir_gridreglementdet(1);
            }
            get {
                return mytypeid;
            }
        }
    }
}
