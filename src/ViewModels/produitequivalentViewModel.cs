/*
 * Edits equivalence groups of products: products that share a nonzero equivalentid are
 * equivalents, and 0 means ungrouped. One list offers candidates (same typeproduitid, ungrouped,
 * not the current entity), and the other shows the rest of the current group; the view hands each
 * GridControl over through Getgrid1 or Getgrid2, which fill them. Addequivalent writes the group
 * id onto the rows in Selected, and onto Entity if it had none, using raw SQL in a fresh context
 * inside a transaction, while Deleteequivalent resets one member to 0. Both then refill both lists
 * from untracked queries on a separate lazily created context.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels 
{

    [POCOViewModel]
    public class produitequivalentViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.produit, long, IdepartmentContextUnitOfWork>
    {

        /// <summary>
        /// Created on first use by mycontext and used for the read-only lookup queries; writes go
        /// through short-lived contexts instead.
        /// </summary>
        private departmentContext _context;        
        private GridControl grid1;
        private GridControl grid2;

        /// <summary>
        /// Cache behind LookUpproduit2s, also filled by remplir_grid2 from myequivalent.
        /// </summary>
        private IQueryable<Galvalia.Model.produit> _LookUpproduit2s;
        /// <summary>
        /// The other members of the current product's group. The getter re-queries on every read
        /// when Entity.equivalentid &gt; 0; otherwise it returns whatever was cached last. It
        /// returns null when there is no entity or the query throws.
        /// </summary>
        public IQueryable<Galvalia.Model.produit> LookUpproduit2s
        {
            get
            {                
                try
                {
                    if (base.Entity == null)
                    {
                        return null;
                    }
                    if (base.Entity.equivalentid > 0)
                    {
                        // Example: Entity 7 with equivalentid 7, and products 7, 12 and 15 all
                        // carrying 7, yields 12 and 15. The filter uses Entity's load-time
                        // equivalentid, not myequivalent.
                        _LookUpproduit2s = Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.equivalentid == Entity.equivalentid && x.produitid!= Entity.produitid), false, 0);
                    } 
                }
                catch (Exception)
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
                catch (Exception)
                {

                }
            }
        }
        
        
        private IQueryable<Galvalia.Model.produit> _LookUpproduits;
        /// <summary>
        /// Candidates that can join a group: same product type, not the entity itself, and
        /// equivalentid 0. The getter rebuilds the query on every read, so the cached field only
        /// matters to setters.
        /// </summary>
        public IQueryable<Galvalia.Model.produit> LookUpproduits
        {
            get
            {
                try
                {
                    if (base.Entity == null)
                    {
                        return null;
                    }
                    _LookUpproduits = Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == Entity.typeproduitid && x.produitid != Entity.produitid && x.equivalentid==0), false, 0);
                } catch (Exception) 
                {
                    return null;
                                        
                }
                return _LookUpproduits;
            }
            set
            {
                try
                {
                    _LookUpproduits = value;
                    this.RaisePropertyChanged(x => x.LookUpproduits);
                }
                catch (Exception)
                {

                }
            }
        }
               
        /// <summary>
        /// Built through ViewModelSource so the POCO features ([Command] methods,
        /// RaisePropertyChanged) are generated.
        /// </summary>
        public static produitequivalentViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new produitequivalentViewModel(unitOfWorkFactory));
        }        
        
        [Command]
        public void Getgrid1(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // If obj is not a GridControl, grid1 becomes null, but the list is still
                    // filled.
                    grid1 = obj as GridControl;
                    remplir_grid1();
                }
            }
            catch { }
        }

        [Command]
        public void Getgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    grid2 = obj as GridControl;
                    if (Entity != null)
                    {
                        // Refreshes the group id from Entity before filling, so the second grid
                        // shows the loaded product's group.
                        myequivalent = Entity.equivalentid;
                    }

                    remplir_grid2();
                }
            }
            catch { }
        }
        /// <summary>
        /// Group id used by the equivalents grid and by Addequivalent. It is taken from Entity when
        /// grid2 is attached or the entity changes, and set from Entity.produitid when the first group is created, because
        /// Entity keeps its load-time equivalentid after raw SQL updates.
        /// </summary>
        long myequivalent = 0;
      
        private void remplir_grid1()
        {
            try
            {
                // Clears the candidate selection first, so rows picked from the previous list
                // cannot be added again after a refill.
                Selected.Clear();
                _LookUpproduits = Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == Entity.typeproduitid && x.produitid != Entity.produitid && x.equivalentid==0), false, 0);
                this.RaisePropertyChanged(x => x.LookUpproduits);
            } catch (Exception) 
            { }
        }
        private void remplir_grid2()
        {
            try
            {
                // Only the assignment is guarded. When myequivalent is 0, the cache keeps its old
                // value, but the change notice is still raised.
                if(myequivalent>0)
                _LookUpproduit2s = Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.equivalentid == myequivalent && x.produitid != Entity.produitid), false, 0);
                this.RaisePropertyChanged(x => x.LookUpproduit2s);
            }
            catch (Exception)
            { }
        }

        private bool _isenabled = false;
       

        /// <summary>
        /// Can-execute for Add and Delete: disabled while the entity is new and unsaved, because a
        /// new group id is taken from Entity.produitid.
        /// </summary>
        private bool MYISenabled(object o)
        {
            return !base.IsNew();
        }

       
        /// <summary>
        /// A separate event used by Isenabled and MyCurrentItem through OnPropertyChanged, apart
        /// from the POCO RaisePropertyChanged calls.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, e);
        }
        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand AddequivalentCommand { get; set; }
        public ICommand SaveequivalentCommand { get; set; }
        public ICommand DeleteequivalentCommand { get; set; }


        private void Deleteequivalent(object myvals)
        {
           

            try
            {
                // Acts on the focused row of the group list. After the user confirms, the row is
                // looked up again in a fresh group query, and nothing happens if it is no longer a
                // member.
                if (myCurrentItem != null)
                {
                    if (DXMessageBox.Show("Confirmation",
                        Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }

                    Galvalia.Model.produit rr = LookUpproduit2s.Where(x => x.produitid.Equals(myCurrentItem.produitid)).FirstOrDefault();
                    if (rr == null)
                    { return; }

                   
                    // A separate context keeps the write apart from mycontext. A failure rolls
                    // back and is swallowed, and both lists are refilled either way.
                    using (departmentContext decv = new departmentContext())
                    {
                        try
                        {
                            decv.Database.BeginTransaction();
                            // ExecuteSqlRaw turns the {0} placeholder into a database parameter.
                            // Only this row leaves the group; the others, Entity included, keep
                            // the id even if Entity ends up alone.
                            decv.Database.ExecuteSqlRaw("update produits set equivalentid=0 where produitid={0}", rr.produitid);
                            decv.Database.CommitTransaction();

                        }
                        catch (Exception)
                        {
                            decv.Database.RollbackTransaction();

                        }

                    };
                    remplir_grid1();
                    remplir_grid2();
                }
            } 
            catch (Exception) { }
        }

        private void Saveequivalent(object myvals)
        {
            

            
        }

        private void Addequivalent(object myvals)
        {
            try
            {
                if (Selected == null)
                { return; }
                
                // Starts a new group named after the current product. Example: Entity 7 is
                // ungrouped and 12 and 15 are selected, so all three get equivalentid 7. If Entity
                // is already in group 3, the selected rows get 3.
                if (myequivalent==0)
                {
                    myequivalent = Entity.produitid;
                }
                using (departmentContext decv = new departmentContext())
                {
                   
                        
                        try
                        {
                            // One transaction covers the whole loop, so a failure on any row
                            // undoes the rows already updated.
                            decv.Database.BeginTransaction();
                            
                                foreach(Galvalia.Model.produit nbpro in Selected)
                                {
                                    decv.Database.ExecuteSqlRaw("update produits set equivalentid={0} where produitid={1}", myequivalent, nbpro.produitid);

                                }
                                // Entity.equivalentid is the load-time value, so after the first
                                // add it is still 0, and later adds write the same id onto
                                // Entity's row again.
                                if (Entity.equivalentid == 0)
                                {
                                    decv.Database.ExecuteSqlRaw("update produits set equivalentid={0} where produitid={1}", myequivalent, Entity.produitid);

                                }

                            decv.Database.CommitTransaction();

                        }
                        catch (Exception)
                        {
                            decv.Database.RollbackTransaction();

                        }
                    
                };
                // Refilling grid1 also clears Selected, and refilling grid2 picks up the rows just
                // added.
                remplir_grid1();
                remplir_grid2();

            }
            catch (Exception) { }

        }

        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            _isenabled =  !base.IsNew();
            // Resyncs the group id and the enabled flag whenever another product is loaded.
            myequivalent = Entity != null ? Entity.equivalentid : 0;
        }

        private void ExecuteViewLoadedCommand()
        {
            try
            {

                // Clears the remembered row so a delete cannot act on a row from an earlier view.
                myCurrentItem = null;
                _isenabled = !base.IsNew();

            }
            catch (Exception)
            { }
        }

        public bool Isenabled
        {
            get { return  _isenabled; }
            set {
                _isenabled = value;
                OnPropertyChanged("Isenabled");

            }
        }

       
        private Galvalia.Model.produit myCurrentItem = null;
        /// <summary>
        /// Bound to the focused row of the group grid; Deleteequivalent reads the backing field.
        /// </summary>
        public Galvalia.Model.produit MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                myCurrentItem = value;
                OnPropertyChanged("MyCurrentItem");

            }
        }
        private ObservableCollection<Galvalia.Model.produit> _Selected = new ObservableCollection<Galvalia.Model.produit>();
        /// <summary>
        /// Rows picked in the candidate grid. The constructor replaces it with a new empty
        /// collection, and remplir_grid1 clears it.
        /// </summary>
        public ObservableCollection<Galvalia.Model.produit> Selected { get; set; }
       

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);                       
        }


        

        /// <summary>
        /// Gives the base class the produits repository and produitlibelle as the entity's display
        /// selector. The default unit-of-work factory is used when none is passed.
        /// </summary>
        public produitequivalentViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
             base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), 
                 x => x.produits,
                 x => x.produitlibelle) 
        {
            Selected = new ObservableCollection<Galvalia.Model.produit>();

            // Both commands share MYISenabled, so they are unavailable until the product has been
            // saved.
            this.AddequivalentCommand = new RelayCommand(this.Addequivalent, this.MYISenabled);
            this.DeleteequivalentCommand = new RelayCommand(this.Deleteequivalent, this.MYISenabled);            

        }


        /// <summary>
        /// Saves only the edited product itself; group membership is written directly by the
        /// commands.
        /// </summary>
        protected override bool SaveCore()
        {
            return base.SaveCore();
        }


        /// <summary>
        /// Lazily creates one shared context for all lookup queries. The setter lets a caller
        /// supply its own context.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;

            }
            set
            {
                _context = value;
            }
        }

    }

       
}
