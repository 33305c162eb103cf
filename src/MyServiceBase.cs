/*
 * Gives a service access to a departmentContext and disposes that context only when the service
 * created it itself. A context passed in by the caller stays owned by the caller and outlives this
 * object.
 */
using System;

namespace Galvalia
{
    public class MyServiceBase : IDisposable
    {
        private bool disposed = false;

        private bool _isContextInternal;
        /// <summary>
        /// Every constructor sets this, so it is never null.
        /// </summary>
        private Model.departmentContext _myDbContext;

        public MyServiceBase()
        {
            _myDbContext = new Model.departmentContext();
            _isContextInternal = true;
        }

        public MyServiceBase(Model.departmentContext dbContext)
        {
            // caller should not pass an empty (null) dbContext
            if (dbContext == null)
            {
                throw new ArgumentNullException();
            }

            _myDbContext = dbContext;
            _isContextInternal = false;
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only destroy DbContext if created internally.
                // do not destroy external dbCont dispoed by another context
                if (_isContextInternal)
                {
                    // The disposing argument is not read, so a finalizer run follows the same
                    // path.
                    _myDbContext.Dispose();
                }
                disposed = true;
            }
        }

        ~MyServiceBase()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Returns the same instance whether owned or not, even after disposal.
        /// </summary>
        public Model.departmentContext MyDbContext
        {
            get
            {
                return _myDbContext;
            }
        }
    } // end class
}
