/*
 * Loads the components of the selected order line and the order's header data, converts the line
 * totals to per-unit prices, and passes all of it to the calculation object to print the product's
 * composition.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        [Command]
        public void Printcomposition()
        {
            try
            {
                // Nothing is printed while a record is being added or when no product is selected.
                if (ISADD || SelectedProduct == null)
                {
                    return;
                }
                var iddetcdevis = (long)Selecteddet.detcdevisid;
                // Components must match both the product and this order line, and they are ordered
                // by priority.
                var mycompo = new ObservableCollection<composantcdevis>(composantcdevis.GetInfo(mycontext.composantcdevis.AsNoTracking().Where(x => x.produitid == Myproduitid && x.detcdevisid == iddetcdevis).OrderBy(x => x.priorite)));

                // Line totals become unit prices, for example a net of 120 over a quantity of 4
                // gives 30.
                var netht = Mynetht / Myqte;
                var nettc = Mynetttc / Myqte;

                var devisobj = new ObservableCollection<cdevis>(
                    cdevis.GetdevisInfo(mycontext.cdeviss.AsNoTracking()
                                                                .Where(x => x.cdevisid == Mydocumentid))
                                                                );

                mycalcul.Printcompositioncdevis(SelectedProduct, mycompo, Mytypeid, netht, nettc,  SelectedProduct.cout_revient, devisobj, iddetcdevis, Mydocumentid);
            }
            catch (Exception)
            { 
            }
        }

    }
}
