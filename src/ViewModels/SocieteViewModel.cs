/*
 * Edits one societe record through a unit of work, with raison given to the base as its display
 * member and a devise list for lookups. After a successful save, the edited entity is stored in
 * mydbinit.mysociete. ISROOT copies mydbinit.isroot when the view model is built and again when
 * the view loads. A command opens a departement collection document with this view model as its
 * parent.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System;
using System.Linq.Expressions;
using System.Windows;



namespace Galvalia.ViewModels
{
    public class SocieteViewModel : Common.SingleObjectViewModel<Model.societe, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Build instances through this factory rather than the protected constructor, so that
        /// ViewModelSource can add its generated commands and property notifications.
        /// </summary>
        public static SocieteViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new SocieteViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// A null factory falls back to the default from UnitOfWorkSource.GetUnitOfWorkFactory().
        /// </summary>
        protected SocieteViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.societes, x => x.raison)
        {
           
            // The init parameter is applied first, and Docid is set after it.
            OnParameterChanged(parametre);
            Docid = docid;
            ISROOT = mydbinit.isroot;
            this.RaisePropertyChanged(x => x.ISROOT);
        }

        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            // Update runs after the base handling, so it sees the newly loaded Entity.
            Update();
        }





        [DevExpress.Mvvm.DataAnnotations.Command]
        public void ViewLoaded()
        {
            try
            {
                ISROOT = mydbinit.isroot;
                this.RaisePropertyChanged(x => x.ISROOT);
            }
            catch (Exception ex)
            {


            }

        }

        private bool Loadedprimes { get; set; }
        private bool Loadedlot { get; set; }
        private bool Loadednomenclature { get; set; }
        private bool ISROOT { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {


            }
            catch (Exception ex)
            {


            }




        }

        devise selecteddevise;
        public devise Selecteddevise
        {
            get
            {
                return selecteddevise;
            }
            set
            {
                // An equal value returns early, which avoids raising a redundant change
                // notification.
                if (selecteddevise == value) return;
                selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);
            }
        }

        protected override bool SaveCore()
        {
            bool res = false;
            try
            {
                res = base.SaveCore();


                // mydbinit.mysociete is replaced only when the base save reports success.
                if (res)
                {
                    mydbinit.mysociete = this.Entity;

                }
            }
            catch (Exception ex)
            {
                // A failed save shows its message and returns false, so the shared societe stays
                // unchanged.
                MessageBox.Show(ex.Message);
            }

            return res;
        }



        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Model.devise> Lookupdevises
        {
            // The lookup reads from the devises collection, and the null argument adds no extra
            // filter.
            get { return GetLookUpEntitiesViewModel<SocieteViewModel, Model.devise, int>(_=> _.Lookupdevises, x => x.devises, null); }
        }

       
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void CreateDocument(object arg)
        {
            try
            {
                string DocName = arg as string;

                if (DocName != null)
                {
                    // Only the exact string "departement" opens a document; other strings and
                    // non-string arguments do nothing.
                    if (DocName == "departement")
                    {
                        var document = DocumentManagerService.CreateDocument("departementCollectionView", null, this);
                        document.Title = "Depatements";
                        // The document's view is destroyed when it closes, so each call creates a
                        // new one.
                        document.DestroyOnClose = true;
                        document.Show();

                    }

                }
            }
            catch (Exception ex)
            {


            }
        }

       

       

      
        

    }




}
