/*
 * Lists societe records through the base collection view model, which reads the societes set of an
 * IdepartmentContextUnitOfWork. Create wraps construction in a DevExpress POCO proxy.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
    public class SocieteCollectionViewModel : CollectionViewModel<Galvalia.Model.societe, int, IdepartmentContextUnitOfWork>
    {
        public static SocieteCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new SocieteCollectionViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Passing no factory falls back to the one from UnitOfWorkSource.
        /// </summary>
        protected SocieteCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.societes)
        {
        }
    }
}
