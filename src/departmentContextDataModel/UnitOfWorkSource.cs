using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataModel.EFCore;
using Galvalia.Model;

namespace Galvalia.departmentContextDataModel
{
    /// <summary>
    /// Where view models get their unit of work factory: each unit of work it makes works over a new
    /// departmentContext (in the designer, over the in-memory design-time unit of work).
    /// </summary>
    public static class UnitOfWorkSource
    {
        public static IUnitOfWorkFactory<IdepartmentContextUnitOfWork> GetUnitOfWorkFactory()
        {
            return GetUnitOfWorkFactory(false);
        }

        public static IUnitOfWorkFactory<IdepartmentContextUnitOfWork> GetUnitOfWorkFactory(bool isInDesignTime)
        {
            if (isInDesignTime)
                return new DbUnitOfWorkFactory<IdepartmentContextUnitOfWork>(() => new departmentContextDesignTimeUnitOfWork());
            return new DbUnitOfWorkFactory<IdepartmentContextUnitOfWork>(() => new departmentContextUnitOfWork(() => new departmentContext()));
        }
    }
}
