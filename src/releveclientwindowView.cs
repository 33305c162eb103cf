/*
 * Builds a receivables statement for the selected client and sends it to the "etatcreance" report.
 * It loads three kinds of documents that still carry an open amount: invoices, credit notes and
 * unpaid settlements. Each is mapped to a common lignecreance row, and the rows are joined into
 * one collection. That collection goes into a MyMasterObjectSource together with a summed client
 * balance and a period caption built by getdaterangestringforimpayees from datedebut and datefin.
 * Any exception raised while loading or reporting is caught and discarded, so a failure shows
 * nothing.
 */
namespace Galvalia
{
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Windows;

    public partial class releveclientwindowView : Window
    {
        private void btprint3_Click(object sender, RoutedEventArgs e) //les croyances impayées du client 
        {

            try
            {
                // Without a selected client the method exits before any query runs.
                if (Selectedclient == null) return;

                string daterangestring = getdaterangestringforimpayees();
                // Only invoices whose netapayer exceeds 0.1 are kept, so residues of 0.1 or less
                // count as settled. The rows are read without change tracking and sorted in memory
                // by the date part only, so same-day invoices keep no defined time order.
                List<cfacture> cfactures = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.netapayer > 0.1m)).OrderBy(x => x.cfacturedate.Date).ToList();
               
                List<cavoir> cavoirs = cavoir.GetfactureInfo(mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.netapayer > 0.1m)).OrderBy(x => x.cavoirdate.Date).ToList();
               
                // Settlements count only with status 4 and more than 0.1 still open after
                // acompteimpaye. For example, montantnet 500 and acompteimpaye 499.95 leave 0.05,
                // so that settlement is excluded. The rest are sorted by due date.
                List<creglement> creglements = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.statusreglementid == 4 && (x.montantnet - x.acompteimpaye) > 0.1m && x.clientid == Selectedclient.clientid)).OrderBy(x => x.echeance).ToList();
               
                // This copy of the settlements is used only to test whether any exist, which
                // decides paramint below.
                ObservableCollection<creglement> bindingouput = new ObservableCollection<creglement>(creglements);
                MyMasterObjectSource results = new MyMasterObjectSource();
            

               

                var factures = from fac in cfactures
                               select new lignecreance
                               {
                                  // Rows without an employee show "ADMIN" as commercial, and a
                                  // client without clientcategorie2 gets an empty zone. For
                                  // invoices the due date is the invoice date itself.
                                  commercial = fac.employee?.name??"ADMIN",
                                   clientlibelle = fac.client!.nom!,
                                   clientville=fac.client?.ville, 
                                   clientzone= fac.client!.clientcategorie2 != null ? fac.client.clientcategorie2.libelle : "",
                                   
                                   piecetype = "Facture",
                                   typend = fac.typefacture?.libelle ?? "",
                                   piecenumero = fac.cfacturenumero.ToString(),
                                   date = fac.cfacturedate,
                                   echeance = fac.cfacturedate,
                                   montant = fac.totalttc,
                                   montantpaye = fac.acompte,
                                   montantht=fac.totalnetht,
                                   resteapayer = fac.netapayer,
                                   etatlibelle = "Nom Payé",
                                   soldeclient=fac.client!.solde
                               };
                var avoirs = from av in cavoirs
                             select new lignecreance
                             {
                                 commercial = av.employee?.name ?? "ADMIN",
                                 clientlibelle = av.client.nom,
                                  clientville = av.client?.ville,
                                  clientzone = av.client!.clientcategorie2 != null ? av.client.clientcategorie2.libelle : "",
                                  piecetype = "Avoir",
                                 typend = av.typefacture?.libelle ?? "",
                                 piecenumero = av.cavoirnumero.ToString(),
                                 date = av.cavoirdate,
                                 echeance = av.cavoirdate,
                                 montant = av.totalttc,
                                 montantpaye = av.acompte,
                                 montantht=av.totalnetht,
                                 resteapayer = av.netapayer,
                                 etatlibelle = "Avoir",
                                soldeclient=av.client.solde
                             };

                // For unpaid settlements, both montant and montantht take montantnet. resteapayer
                // comes from the stored resteimpaye rather than from the difference used in the
                // filter.
                var impayes = from reg in creglements

                             select new lignecreance
                              {
                                  commercial = reg.employee?.name ?? "ADMIN",
                                   clientlibelle = reg.client.nom,
                                   clientville = reg.client?.ville,
                                   clientzone = reg.client!.clientcategorie2 != null ? reg.client.clientcategorie2.libelle : "",
                                   piecetype = "Impayé",
                                  typend = reg.modereglement.libelle,
                                  piecenumero = reg.numero,
                                  date = reg.date,
                                  echeance = reg.echeance,
                                  montant = reg.montantnet,
                                  montantpaye = reg.acompteimpaye,
                                  montantht=reg.montantnet,
                                  resteapayer = reg.resteimpaye,
                                  etatlibelle = "Impayé",
                                  soldeclient=reg.client.solde
                              };

                // Rows stay grouped by kind: invoices, then credit notes, then settlements. Each
                // block keeps its own sort, and there is no overall sort.
                var combinedResults = factures.Concat(avoirs).Concat(impayes);
                ObservableCollection<lignecreance> combinedResults2 = new ObservableCollection<lignecreance>(combinedResults.ToList());

                // Rows are grouped by client name and the solde of the first row in each group is
                // taken, so each client's balance is counted once. For example, three rows of one
                // client with solde 1200 add 1200, not 3600.
                decimal soldeGlobalClients = combinedResults2.GroupBy(x=>x.clientlibelle).Select(g => new { Key = g.Key, First = g.FirstOrDefault() }).ToList().Select(x => new fi<string, decimal>(x.Key, x.First.soldeclient)).Sum(x => x.SoldeClient);
                
                results.lignecreances = combinedResults2;
                results.paramdecimal = soldeGlobalClients;
                results.lignecreances = combinedResults2;
                if (bindingouput != null && bindingouput.Any())
                {
                    // paramint is set to 77 only when at least one unpaid settlement was loaded;
                    // otherwise it keeps its default value.
                    results.paramint = 77;
                }
                // The report receives an empty employee collection rather than null.
                ObservableCollection<employee> myemployees = new ObservableCollection<employee>();
                results.employees = myemployees;
                results.paramstring = daterangestring;
                mycalcul.ShowReport(results, "etatcreance");
            }
            catch(Exception)
            {
            }
            return;
        }
        /// <summary>
        /// Builds the period caption from datedebut and datefin in the short date format. A missing
        /// bound is replaced by a dotted placeholder, so with no dates the caption reads "Periode
        /// DU : ................. AU : .................".
        /// </summary>
        private string getdaterangestringforimpayees()
        {
            StringBuilder caption2 = new StringBuilder("Periode "); ;
            caption2.Append($"{(datedebut == null ? "DU : ................." : "DU : " + datedebut.Value.ToShortDateString())}");
            caption2.Append($"{(datefin == null ? " AU : ................." : " AU : " + datefin.Value.ToShortDateString())}");
            return caption2.ToString();
        }
       
    }
}
