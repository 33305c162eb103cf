using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The payments of one supplier credit note (favoir): the supplier payments in which the note was
    /// used, read only. favoirViewModel.EditOrder(4) opens it with the note's favoirid.
    /// </summary>
    public class reglementfavoirdetViewModel : SingleObjectViewModel<Galvalia.Model.favoir, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        List<Galvalia.Model.freglement>? _LookUpreglementdets;

        public static reglementfavoirdetViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new reglementfavoirdetViewModel(unitOfWorkFactory));
        }

        protected reglementfavoirdetViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
            base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.favoirs, x => x.favoirnumero)
        {
        }

        /// <summary>The note's key arrives after the view is bound, so the list is read again then.</summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            this.RaisePropertyChanged(x => x.LookUpreglementdets);
        }

        /// <summary>
        /// The payments that used this note (typeid 0, documentavid = favoirid): on the payment itself
        /// when it names one document, or on its detail rows when it names several; montantav is then
        /// the rows' part of this note, not the payment's total of credit notes.
        /// </summary>
        public List<Galvalia.Model.freglement>? LookUpreglementdets
        {
            get
            {
                try
                {
                    var id = Entity.favoirid;
                    var dets = mycontext.freglementdets.AsNoTracking().Where(d => d.typeid == 0 && d.documentavid == id);
                    this._LookUpreglementdets = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking()
                        .Where(x => (x.typeid == 0 && x.documentavid == id) || dets.Any(d => d.freglementid == x.freglementid))).ToList();
                    foreach (var item in this._LookUpreglementdets.Where(x => x.documentavid != id))
                        item.montantav = dets.Where(d => d.freglementid == item.freglementid).Sum(d => d.montantav);
                }
                catch (Exception)
                {
                }
                return this._LookUpreglementdets;
            }
        }
    }
}
