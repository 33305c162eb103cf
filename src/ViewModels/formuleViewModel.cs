/*
 * Shows one produit entity in a DevExpress single-object view model and exposes the
 * nomenclaturedet rows that make up its formula as a queryable for a grid. The view passes its
 * GridControl to the Getgrid2 command, which stores it and refreshes LookUpproduit2s. The property
 * getter rebuilds the same query on every read from a lazily created departmentContext, filtered
 * by the current Entity's produitid. Isenabled is recomputed whenever the entity changes, so
 * controls bound to it stay off while the product is still new.
 */
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    [POCOViewModel]
    public class formuleViewModel : SingleObjectViewModel<produit, long, IdepartmentContextUnitOfWork>
    {
        private DevExpress.Xpf.Grid.GridControl grid2;
        IQueryable<Model.nomenclaturedet> _LookUpproduit2s;
        Model.departmentContext _context;
        protected Model.departmentContext mycontext
        {
            // The context is created on first access and then reused, so the formula queries share
            // one departmentContext that is separate from the unit of work the base class uses.
            get { return _context ?? (_context = new Model.departmentContext()); }
            set { _context = value; }
        }
        private ObservableCollection<produit> _Selected = new ObservableCollection<produit>();
        /// <summary>
        /// Building through ViewModelSource gives the POCO features, such as commands generated
        /// from [Command] methods; a null factory falls back to UnitOfWorkSource's default in the
        /// constructor.
        /// </summary>
        public static formuleViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new formuleViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// The base class is told to load entities from the produits set and to use produitlibelle
        /// as the display title.
        /// </summary>
        public formuleViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(
                unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.produits,
                x => x.produitlibelle)
        {
        }

        [CommandAttribute]
        public void Getgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // A non-GridControl argument leaves grid2 null, but the refresh still runs
                    // because the query does not depend on the grid.
                    grid2 = obj as GridControl;
                    remplir_grid2();

                }
            }
            catch (Exception ex)
            {
            }
        }
        private void remplir_grid2()
        {
            try
            {
                // Without a loaded entity there is no produitid to filter on, so the cached query
                // is left as it was.
                if (Entity == null) { return; }
                // Getformule receives only the detail rows of the current product, together with
                // the whole nomenclatures set.
                _LookUpproduit2s =Model.nomenclaturedet. Getformule(this.mycontext.nomenclaturedets.Where(x => x.produitid == this.Entity.produitid), mycontext.nomenclatures);
                this.RaisePropertyChanged(x => x.LookUpproduit2s);

            }
            catch (Exception ex)
            {
            }
        }
        private bool MYISenabled(object o)
        {
            // True only once the entity has been persisted, the same rule that OnEntityChanged
            // applies to Isenabled.
            return !IsNew();
        }
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Subscribers to this class's own PropertyChanged event are notified first, and then
            // the same name goes through RaisePropertyChanged so listeners of the base
            // notification see it too.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, e);
            this.RaisePropertyChanged(e.PropertyName);
        }
        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public IQueryable<Model.nomenclaturedet> LookUpproduit2s
        {
            get {
                try
                {
                    // Each read rebuilds the query from the current Entity and replaces whatever
                    // the setter stored; with no entity, or when building the query throws, the
                    // result is null.
                    if (Entity == null) { return null; }
                    _LookUpproduit2s =Model.nomenclaturedet. Getformule(this.mycontext.nomenclaturedets.Where(x => x.produitid == this.Entity.produitid), mycontext.nomenclatures);
                }
                catch (Exception ex)
                {

                    
                    return null;
                }
                return _LookUpproduit2s;

            }
            set
            {
                try
                {
                    
                    _LookUpproduit2s = value;
                    this.RaisePropertyChanged(x => x.LookUpproduit2s);
                }
                catch (Exception ex)
                {


                }
                
            }
        }
        public System.Windows.Input.ICommand ViewLoadedCommand { get; private set; }
        public System.Windows.Input.ICommand AddequivalentCommand { get; set; }
        public System.Windows.Input.ICommand SaveequivalentCommand { get; set; }
        public System.Windows.Input.ICommand DeleteequivalentCommand { get; set; }
        bool _isenabled;
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            // For example, opening the view to create a product gives false here, and the next
            // entity change after saving turns it back on.
            Isenabled = !IsNew();
        }
        public bool Isenabled
        {
            get { return _isenabled; }
            set { _isenabled = value; OnPropertyChanged("Isenabled"); }
        }
        produit myCurrentItem;
        public produit MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                myCurrentItem = value;
                OnPropertyChanged("MyCurrentItem");

            }
        }
        public  ObservableCollection<produit> Selected { get; set; }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            

        }

        protected override bool SaveCore()
        {
            try
            {
                base.SaveCore();
            }
            catch (Exception ex) { }
            return base.SaveCore();
        }
    }
}
