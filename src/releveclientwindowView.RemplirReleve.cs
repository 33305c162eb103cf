/*
 * Builds a customer's account statement for this window. Remplir_releve sends the selected client,
 * the combomode index and the date range to a web API when mydbinit.UrlwebApi is set, and
 * otherwise hands the work to remplir_sansapi. After a successful call it copies the returned
 * lines and totals into the window's properties, raises change notifications and refreshes
 * gridControl0. calculsoldedepart queries mycontext for invoices, credit notes, tickets, delivery
 * notes, returns, payments and expenses dated before a cutoff, and the combomode selection decides
 * which document kinds it counts.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace Galvalia
{
    public partial class releveclientwindowView : Window , INotifyPropertyChanged
    {

        /// <summary>
        /// Returns the customer's balance carried in before fincalcul. Any failure inside the sum
        /// is passed on to the caller as an exception.
        /// </summary>
        private decimal calculsoldedepart(long cltid , DateTime fincalcul, decimal soldeinitial = 0, DateTime? datesoldeinitial = null)
        {            
            // Index 0 counts both groups, 1 only invoices, 2 only delivery notes, and 3 or more
            // neither. No selection gives -1, which still sets Btickets.
            bool Btickets = (combomode.SelectedIndex <= 1);
            bool Bbons = (combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2);

            decimal soldedepart = 0;
            try
            {
                // In this period mode the method returns 0 before any query, so soldeinitial is
                // ignored as well.
                if (mydbinit.modeperiodereleve == 1){
                    return 0;
                }   
                
                // A stored opening balance counts only if it is nonzero and dated strictly before
                // the cutoff day. For example, with datesoldeinitial on 2 March and fincalcul on 5
                // March, soldeinitial becomes the starting value.
                if (datesoldeinitial != null && soldeinitial != 0){    
                    if (datesoldeinitial.Value.Date < fincalcul.Date){
                        soldedepart = soldeinitial;
                    }                    
                }

                if (Btickets  && mydbinit.cfacturefictif == false)
                {
                    // Casting to decimal? makes a sum over no rows return null, and ?? turns that
                    // into 0.
                    decimal totalfacture1 = mycontext.cfactures.AsNoTracking().Where(x => x.clientid == cltid && x.cfacturedate.Date < fincalcul).Sum(x => (decimal?)x.totalttc) ?? 0;
                    decimal totalfactureavoir1 = mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == cltid && x.cavoirdate.Date < fincalcul).Sum(x => (decimal?)x.totalttc) ?? 0;
                    soldedepart += (totalfacture1 - totalfactureavoir1);
                }

                // Tickets are added whatever combomode is set to. Only rows not marked transfere
                // are included.
                if(mydbinit.ignoreticket == false)
                {
                    decimal totaltickets1 = mycontext.ctickets.AsNoTracking().Where(x => x.clientid == cltid && x.transfere == false && x.cticketdate.Date < fincalcul).Sum(x => (decimal?)x.totalttc) ?? 0;
                    soldedepart += totaltickets1;
                }

                // Delivery notes raise the balance and returns lower it, again only for rows not
                // marked transfere.
                if (Bbons)
                {
                    decimal totalbls1 = mycontext.cbls.AsNoTracking().Where(x => x.clientid == cltid && x.transfere == false && x.cbldate.Date < fincalcul).Sum(x => (decimal?)x.totalttc) ?? 0;
                    decimal totalretours1 = mycontext.cbrs.AsNoTracking().Where(x => x.clientid == cltid && x.transfere == false && x.cbrdate.Date < fincalcul).Sum(x => (decimal?)x.totalttc) ?? 0;
                    soldedepart += (totalbls1 - totalretours1);
                }

                // Payments with status 4 are left out of both this total and the ristourne total
                // below.
                decimal totalreglementfacture1 = mycontext.creglements.AsNoTracking().Where(x => x.clientid == cltid  && x.statusreglementid != 4 && x.date.Date < fincalcul).Sum(x => (decimal?)x.montant) ?? 0;
                decimal totalautredepense1 = mycontext.depenses.AsNoTracking().Where(x => x.clientid == cltid  &&  x.date.Date < fincalcul).Sum(x => (decimal?)x.montant) ?? 0;
                decimal totalautredepense2 = mycontext.creglements.AsNoTracking().Where(x => x.clientid == cltid && x.statusreglementid != 4 && x.date.Date < fincalcul).Sum(x => (decimal?)x.ristourne) ?? 0;


                // Payments lower the balance, while expenses and rebates raise it. For example,
                // invoices 1000, credit notes 100, tickets 50, payments 600, expenses 20 and
                // rebate 10 give 900 + 50 - 600 + 20 + 10 = 380.
                soldedepart += (-totalreglementfacture1 + totalautredepense1);
                soldedepart += totalautredepense2;
            }
            catch (Exception)
            {
                throw;

            }
            return soldedepart;
        }

        /// <summary>
        /// This is async void, so exceptions are caught here and shown to the user.
        /// </summary>
        private async void Remplir_releve(client myclient)
        {           
          
            if(string.IsNullOrEmpty(mydbinit.UrlwebApi))           
            {
                remplir_sansapi(myclient);
                return;
            }
            // The lines are reset before the request, so a failed load leaves an empty collection.
            this.Detreleves = new ObservableCollection<detreleveclient>();
            Resultreleve Resultreleve = null;

            try
            {
                HttpResponseMessage response;
                MainResponseModel Rmodel = new MainResponseModel();

                // Network, status and parsing failures fall through to the null check below, which
                // informs the user.
                try
                {
                     string json = JsonConvert.SerializeObject(new customfilters() {clientid=myclient.clientid , modeid = combomode.SelectedIndex , datedebut = datedebut , datefin = datefin });
                    using (var client = new HttpClient())
                    {
                        var url = mydbinit.UrlwebApi + "/api/client/Getrelevebyclientid";
                        // The filter is sent as a JSON PUT body.
                        response = await client.PutAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                        // Any status other than 200 leaves Resultreleve null.
                        if (response.StatusCode == HttpStatusCode.OK) 
                        {
                            var resultat = await response.Content.ReadAsStringAsync();
                            Rmodel = JsonConvert.DeserializeObject<MainResponseModel>(resultat);
                            // The envelope's Content is turned back into text and parsed a second
                            // time into the statement type.
                            Resultreleve = JsonConvert.DeserializeObject<Resultreleve>(Rmodel.Content.ToString());
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
                if (Resultreleve == null)
                {
                    DXMessageBox.Show("Impossible de charger le relevé du client.");
                    return;
                }
                this.Detreleves = Resultreleve.Detreleves;
                this.Mytotalfacture = Resultreleve.totalfacture;
                this.Mytotalavoir = Resultreleve.totalavoir;
                this.Mytotalbl = Resultreleve.totalbl;
                this.Mytotalretour = Resultreleve.totalbr;
                this.Mytotalreglement = Resultreleve.totalreglement;
                this.Mytotalrestefacture = Resultreleve.restefacture;
                this.Mytotalresteavoir = Resultreleve.resteavoir;
                this.Mytotalrestebl = Resultreleve.restebl;
                this.Mytotalrestebr = Resultreleve.restebr;
                this.Mysoldefinal = Resultreleve.soldefinal;
                this.Myecheance = Resultreleve.totalecheance;
                this.Mytotalnaffect = Resultreleve.totalnaffect;

                // This runs once, after every total has been assigned.
                raisemultipleproperties();
                gridControl0.RefreshData();

                // The title is updated only if the client still exists in the local database. The
                // current balance is shown with three decimals.
                if (mycontext.clients.AsNoTracking().Where(vv => vv.clientid == myclient.clientid).FirstOrDefault() != null)
                {
                    this.Title = "Relevé Client " + myclient.nom + " Solde Actuel = " + Resultreleve.soldeactuel.ToString("# ##0.000");
                }
            }
            catch (Exception q)
            {
                // Errors raised while applying the result, or by the local lookup, end up here.
                DXMessageBox.Show(q.Message);
            }
        }
    }
    }
