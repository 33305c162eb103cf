/*
 * Supplies the product editor's lookup lists: units not marked blocked, product types filtered by
 * the current mode, all suppliers, and a cached list of commission modes. The lookups are built
 * through GetLookUpEntitiesViewModel, each keyed by its own property expression. The commission
 * modes are read straight from mydbinit.mycontext without change tracking.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Data.Filtering.Helpers;
using System.Linq;
using DevExpress.Mvvm.DataModel;
using System.Collections.ObjectModel;

using Galvalia.Common;
using System.ComponentModel.DataAnnotations;
using DevExpress.Xpf.Core;
using System.Data;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm.ViewModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public partial class ProduitViewModel : SingleObjectViewModel<produit, long, IdepartmentContextUnitOfWork>
    {
        public IEntitiesViewModel<unite> LookUpunites { get { return GetLookUpEntitiesViewModel(x => x.LookUpunites, x => x.unites, query => query.Where(x => x.bloque.Equals(false))); } }
        public IEntitiesViewModel<typeproduit> LookUptypeproduits
        {
            get 
            { 
                // Ismp limits the list to type id 1. Otherwise the mpgroupebynomchimique setting
                // excludes id 1, and with neither set every type is shown. Ismp is checked first,
                // so it wins when both are true.
                if (Ismp) return GetLookUpEntitiesViewModel(x => x.LookUptypeproduits, x => x.typeproduits, query => query.Where(x => x.typeproduitid == 1)); 
                if (mydbinit.mpgroupebynomchimique) 
                    return GetLookUpEntitiesViewModel(x => x.LookUptypeproduits, x => x.typeproduits, query => query.Where(x => x.typeproduitid != 1));
                else 
                return GetLookUpEntitiesViewModel(x => x.LookUptypeproduits, x => x.typeproduits); 
            }
        }
        public ObservableCollection<modecommission> Listemodecommissions
        {
            get
            {
                try
                {
                    // An empty cached collection counts as not loaded, so every get queries the
                    // table again until it returns rows.
                    if (_Listemodecommissions == null || _Listemodecommissions.Count == 0)
                    {
                        _Listemodecommissions = new ObservableCollection<modecommission>(mydbinit.mycontext.modecommissions.AsNoTracking());
                    }
                    return _Listemodecommissions;
                }
                catch (Exception)
                {

                }
                // Reached only when the load throws, so callers get null instead of a collection.
                return null;
            }
            set
            {
                _Listemodecommissions = value;
                // Notifies bindings so the view picks up a replaced list.
                this.RaisePropertyChanged(() => this.Listemodecommissions);
            }
        }
        public IEntitiesViewModel<fournisseur> LookUpfournisseurs { get { return GetLookUpEntitiesViewModel(x => x.LookUpfournisseurs, x => x.fournisseurs); } }
    }
}
