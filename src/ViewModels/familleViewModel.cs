/*
 * Backs a maintenance screen for product families and their subfamilies. It loads groups and
 * families into bindable lists, tracks a current family and a current subfamily, and copies each
 * into separate edit properties that the Save commands write back. Choosing a family through
 * MyCurrentItem sets Selectedfamille, which reloads that family's subfamilies, and every subfamily
 * reload resets the subfamily form to new-entry mode. List loads and product-usage checks go
 * through one long-lived context, while each save or delete opens its own short-lived context and
 * then reloads the lists. After a save, a parent ProduitViewModel, if there is one, is told the id
 * of the new row.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// There are two parallel edit sets: the unsuffixed properties serve the family form and the
    /// ones ending in 2 serve the subfamily form. ISNEW and ISNEW2 choose insert or update in the
    /// matching Save command.
    /// </summary>
    public class familleViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first use and kept until Refresch replaces it. It serves the list loads and
        /// the product-usage checks made before deletes; saves and deletes use their own contexts.
        /// </summary>
        protected departmentContext mycontext {
            get {
                return _context ?? (_context = new departmentContext());

            }
            set {
                _context = value; RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Starts true, and the setter raises a change only when the value actually differs.
        /// </summary>
        public bool IsBusy {
            get {
                return _isBusy;
            }
            set {
                if (value == _isBusy)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        bool _isBusy = true;
        /// <summary>
        /// Each reload replaces this collection rather than clearing it, and views pick up the new
        /// instance through the property-changed notification.
        /// </summary>
        private ObservableCollection<sousfamille> _ListeSousfamilles=new ObservableCollection<sousfamille>();
        private ObservableCollection<groupe> _Listegroupes = new ObservableCollection<groupe>();
        private ObservableCollection<famille> _Listefamilles = new ObservableCollection<famille>();
        public virtual List<string> Listprint { get; set; }
        private departmentContext _context;

        /// <summary>
        /// Loads groups and families, then sets the current family to null, which puts the family
        /// form into new-entry mode with empty fields.
        /// </summary>
        public familleViewModel() {
            try
            {
                remplir_griddet();
                this.MyCurrentItem = null;
            }
            catch (Exception ex){}
        }
        /// <summary>
        /// With an id of 0 or less the form stays as loaded, without the new-entry reset. With a
        /// positive id the matching family becomes current, and an unknown id yields null, which
        /// triggers the same reset as the parameterless constructor.
        /// </summary>
        public familleViewModel(int id)
        {
            try
            {
                remplir_griddet();

                if (id > 0)
                {
                    MyCurrentItem = Listefamilles.Where(x => x.familleid == id).FirstOrDefault();

                }
            }
            catch (Exception ex) { }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
       
        private void Inpc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
           
        }
        /// <summary>
        /// Edit copies of the current family's fields. They are plain properties, so MyCurrentItem
        /// raises their notifications by name after filling them.
        /// </summary>
        public string Mylibelle { get; set; }
        public string Mylibellecourt { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }

        public string Mylibelle2 { get; set; }
        public string Mylibellecourt2 { get; set; }
        public string Mydescription2 { get; set; }
        public bool isbloque2 { get; set; }
      
        public famille Selectedfamille {
            get {
                return mySelectedfamille;
            }
            set {
                // Equality here is by reference unless famille overloads it. The family list is
                // reloaded with fresh instances, so picking the same row after a reload still
                // counts as a change.
                if (mySelectedfamille == value) return;
                mySelectedfamille = value;
                RaisePropertyChanged("Selectedfamille");
                // Each change reloads the subfamily list, using the chosen family's id, or 0 when
                // none is chosen, which empties the list.
                if (Selectedfamille != null) { remplir_sousfamille(mySelectedfamille.familleid); }
                else {
                    remplir_sousfamille(0);
                }
            }
        }
        public sousfamille SelectedSousfamille
        {
            get
            {
                return mySelectedSousfamille;
            }
            set
            {
                if (mySelectedSousfamille == value) return;
                mySelectedSousfamille = value;
                RaisePropertyChanged("SelectedSousfamille");
             
            }
        }
        /// <summary>
        /// Mirrors MyCurrentItem for subfamilies. The null branch runs even when the item is
        /// already null, so assigning null always clears the subfamily form.
        /// </summary>
        public sousfamille MyCurrentItem2 {
            get
            {
                return this.myCurrentItem2;
            }
            set
            {
                if (value == null)
                {
                    ISNEW2 = true;
                    // A blank object is set here so that SaveSousfamille's null check passes in
                    // new-entry mode.
                    SelectedSousfamille = new sousfamille();
                    Mylibelle2 = "";
                   Mydescription2 = "";
                    Mylibellecourt2 = "";
                    isbloque2 = false;
                    RaisePropertyChanged("isbloque2");
                        TileSousfamille = "Nouveau Sous Famille";
                   
                    RaisePropertyChanged("TileSousfamille");
                    RaisePropertyChanged("Mylibelle2");
                    RaisePropertyChanged("Mylibellecourt2");
                    RaisePropertyChanged("Mydescription2");

                }
                if (myCurrentItem2 == value) return;
                this.myCurrentItem2 = value;
                RaisePropertyChanged("MyCurrentItem2");
                if (myCurrentItem2 != null)
                {
                    try
                    {
                        ISNEW2 = false;
                        SelectedSousfamille = MyCurrentItem2;
                        Mylibelle2 = MyCurrentItem2.sousfamillelibelle;
                        Mydescription2 = myCurrentItem2.description;
                        Mylibellecourt2 = MyCurrentItem2.libellecourt;
                        isbloque2 = MyCurrentItem2.bloque;
                        RaisePropertyChanged("isbloque2");
                        TileSousfamille = "Détail Sous Famille  " + Mylibelle2;
                        RaisePropertyChanged("TileSousfamille");
                        RaisePropertyChanged("Mylibellecourt2");
                        RaisePropertyChanged("Mylibelle2");
                        RaisePropertyChanged("Mydescription2");


                    }
                    catch (Exception ex) { }

                }
            }
        }
        /// <summary>
        /// Central switch for the family form: null means a new entry, and a row means that row is
        /// being edited.
        /// </summary>
        public famille MyCurrentItem { get
            {
                return this.myCurrentItem;
            }

            set
            {
                if (value == null)
                {
                    ISNEW = true;
                    // This assignment also runs the Selectedfamille setter, which reloads
                    // subfamilies for the blank family's id and so resets the subfamily form as
                    // well.
                    Selectedfamille = new famille();
                    Mylibelle = "";
                    Mydescription = "";
                    Mylibellecourt = "";
                    // 0 stands for no group, and Savefamille turns it back into a null groupeid.
                    Mygroupeid = 0;
                    isbloque = false;
                    RaisePropertyChanged("isbloque");
                        Tilefamille = "Nouveau Famille";
                   
                    RaisePropertyChanged("Tilefamille");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibellecourt");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("Mygroupeid");


                }
                // The reset above also reaches this check. If the field was already null the
                // setter stops here; otherwise the field is cleared and the change is raised.
                if (myCurrentItem == value) return;
                this.myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // This triggers the subfamily reload for this family before the edit
                        // fields are filled.
                        Selectedfamille = MyCurrentItem;
                       
                            Mylibelle = MyCurrentItem.famillelibelle;
                        Mydescription = myCurrentItem.description;
                        Mylibellecourt = MyCurrentItem.libellecourt;
                        isbloque = MyCurrentItem.bloque;
                        RaisePropertyChanged("isbloque");
                        // A family without a group shows as 0, which matches the "no group" value
                        // used elsewhere.
                        if (Selectedfamille.groupeid.HasValue)
                        {
                            Mygroupeid = Selectedfamille.groupeid.Value;
                        }
                        else { Mygroupeid = 0; }
                       
                            Tilefamille = "Détail Famille  " + Mylibelle;
                        RaisePropertyChanged("Tilefamille");
                        RaisePropertyChanged("Mylibellecourt");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("Mygroupeid");


                    }
                    catch (Exception ex) { }

                }
            }
        }

        [CommandAttribute]
        public void MyClose()
        {
            try
            {
                // Removes this screen's entry, keyed by the text familleView, from the static
                // default menu. Any exception is ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("familleView");
            }
            catch (Exception ex)
            {
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilefamille { get; set; }
        public virtual bool ISNEW { get; set; }
        public virtual bool ISNEW2 { get; set; }
        public virtual string TileSousfamille { get; set; }
        [CommandAttribute]
        public void Newfamille(object obj)
        {
            try
            {
                // The null assignment runs the reset in the MyCurrentItem setter even when no
                // family was current, and that reset already sets ISNEW.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex) { }
        }
        [CommandAttribute]
        public void NewSousfamille(object obj)
        {
            try
            {
                // Every subfamily reload also calls this, so a list change always leaves the
                // subfamily form in new-entry mode.
                MyCurrentItem2 = null;
                ISNEW2 = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem2);
            }
            catch (Exception ex) { }
        }
        [CommandAttribute]
        public void Deletefamille(object obj)
        {
            try
            {if (myCurrentItem == null) { return; }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) { return; }
                if (mycontext.produits.Where(x => x.familleid == MyCurrentItem.familleid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Famille utilisée");
                    return;
                }
                // The row is looked up again by id in a fresh context, so the detached list
                // instance is not needed. If the row is already gone, it is skipped without error.
                using (departmentContext _context = new departmentContext())
                {
                    var s = _context.familles.Where(x => x.familleid == myCurrentItem.familleid).FirstOrDefault();
                    if(s != null) { _context.familles.Remove(s);
                        _context.SaveChanges();
                    }
                }
                // Reloading and then clearing the current family leaves the grid without the
                // deleted row and the form ready for a new entry.
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                // Failures from the usage check or the delete are shown to the user here.
                MessageBox.Show(ex.Message,"",MessageBoxButton.OK,MessageBoxImage.Error);
            }
        }
        [CommandAttribute]
        public void DeleteSousfamille(object obj)
        {
            try
            {
                if (myCurrentItem2 == null) { return; }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) { return; }
                // Same guard as for families, but checked against the products' sousfamilleid.
                if (mycontext.produits.Where(x => x.sousfamilleid == MyCurrentItem2.sousfamilleid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Sous Famille utilisée");
                    return;
                }
                using (departmentContext _context = new departmentContext())
                {
                    var s = _context.sousfamilles.Where(x => x.sousfamilleid == myCurrentItem2.sousfamilleid).FirstOrDefault();
                    if (s != null)
                    {
                        _context.sousfamilles.Remove(s);
                        _context.SaveChanges();
                    }
                }
                // The argument is read before the reload runs. The reload itself calls
                // NewSousfamille, so the next line repeats a reset that has already happened.
                remplir_sousfamille(myCurrentItem2.familleid);
                MyCurrentItem2 = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [CommandAttribute]
        public void Savefamille(object obj)
        {
            try
            {
                // A Mygroupeid of 0 or less leaves the group null. For example, 3 stores groupeid
                // 3, while 0 stores no group.
                int? MyIdgroupe = new int?();
                
                if (Mygroupeid > 0) { MyIdgroupe = Mygroupeid; }
                // A missing selection, an empty label or an empty short label ends the save
                // silently, with no message.
                if(Selectedfamille == null) { return; }
                if(String.IsNullOrEmpty(Mylibelle)) { return; }
                if (String.IsNullOrEmpty(Mylibellecourt)) { return; }
                using (departmentContext _context = new departmentContext())
                {
                    if (ISNEW)
                    {
                        // The database assigns the new family its id, and the code finds it again
                        // afterwards only by matching its label in the reloaded list.
                        _context.familles.Add(new famille { famillelibelle = Mylibelle, description = Mydescription, libellecourt = Mylibellecourt, bloque = isbloque, groupeid = MyIdgroupe});
                        _context.SaveChanges();
                    }
                    else
                    {

                        // Selectedfamille is a detached instance from the no-tracking list. Its
                        // fields are overwritten, then it is attached to the fresh context and
                        // marked Modified, so every column is written, not only the changed ones.
                        Selectedfamille.famillelibelle = Mylibelle;
                        Selectedfamille.description = Mydescription;
                        Selectedfamille.libellecourt = Mylibellecourt;
                        Selectedfamille.bloque = isbloque;
                        Selectedfamille.groupeid = MyIdgroupe;
                        _context.familles.Attach(Selectedfamille);
                        _context.Entry(Selectedfamille).State = EntityState.Modified;
                        _context.SaveChanges();
                    }
                }
                // Read before the reload: the grid then makes its first row current, which sets
                // ISNEW and Mylibelle from it.
                bool isnew = ISNEW; string libelle = Mylibelle;
                remplir_griddet();
                // The parent is used only when it is a ProduitViewModel. The call goes through
                // dynamic, so a missing MyPropertyChanged method surfaces as a runtime error that
                // the catch below shows.
                var s = this.ParentViewModel as ProduitViewModel;
                if (s is ProduitViewModel)
                {
                    int Idobj = 0;
                    // Idobj stays 0 for updates and when no label matches. If several families
                    // share a label, the first one in list order is taken.
                    if (isnew)
                    {
                        var t = Listefamilles.Where(x => x.famillelibelle == libelle).FirstOrDefault();
                        if (t != null) { Idobj = t.familleid; }
                    }
                    ((dynamic)s).MyPropertyChanged("famille", Idobj);                
                }
                    // Leaves the family form in new-entry mode after every successful save.
                    Newfamille(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [CommandAttribute]
        public void SaveSousfamille(object obj)
        {
            try
            {
                // A subfamily needs a current family: new rows take Selectedfamille's id, and the
                // reload below uses MyCurrentItem's id.
                if (MyCurrentItem == null) { return; }
                if (SelectedSousfamille == null) { return; }
                if (String.IsNullOrEmpty(Mylibelle2)) { return; }
                if (String.IsNullOrEmpty(Mylibellecourt2)) { return; }
                
                using (departmentContext _context = new departmentContext())
                {
                    if (ISNEW2)
                    {
                        _context.sousfamilles.Add(new sousfamille { sousfamillelibelle = Mylibelle2, familleid=Selectedfamille.familleid ,description = Mydescription2, libellecourt = Mylibellecourt2, bloque = isbloque2 });
                        _context.SaveChanges();
                    }
                    else
                    {

                        // Only the descriptive fields change, and the parent family of an existing
                        // subfamily is left as it is. As in Savefamille, attaching the object and
                        // marking it Modified writes the whole row.
                        SelectedSousfamille.sousfamillelibelle = Mylibelle2;
                        SelectedSousfamille.description = Mydescription2;
                        SelectedSousfamille.libellecourt = Mylibellecourt2;
                        SelectedSousfamille.bloque = isbloque2;
                        _context.sousfamilles.Attach(SelectedSousfamille);
                        _context.Entry(SelectedSousfamille).State = EntityState.Modified;
                        _context.SaveChanges();
                    }
                }
                // The reload uses the current family's id. Read before it: it calls NewSousfamille,
                // which clears Mylibelle2, and the grid then makes its first row current, which
                // sets ISNEW2 and Mylibelle2 from it.
                bool isnew2 = ISNEW2; string libelle2 = Mylibelle2;
                remplir_sousfamille(MyCurrentItem.familleid);
                var s = this.ParentViewModel as ProduitViewModel;
                if (s is ProduitViewModel)
                {
                    int Idobj = 0;
                    if (isnew2)
                    {
                        // Same label lookup as for families, limited to the current family's
                        // subfamilies. 0 is sent when nothing matches or when the row was an
                        // update.
                        var t = ListeSousfamilles.Where(x => x.sousfamillelibelle == libelle2).FirstOrDefault();
                        if (t != null) { Idobj = t.sousfamilleid; }
                    }
                    ((dynamic)s).MyPropertyChanged("sousfamille", Idobj);
                }
                NewSousfamille(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [CommandAttribute]
        public void Getgridprint(object obj)
        {
            try
            {
                // A parameter that is not an SfDataGrid becomes null through the cast and clears
                // the stored grid, while a null parameter leaves the grid unchanged.
                if(obj != null)
                {
                    mygrid =   obj as SfDataGrid;

                }


            }
            catch (Exception ex)
            {

            }
        }
        private void remplir_sousfamille(int familleid)
        {
            try
            {
                // Ids of 0 or less produce an empty list without querying.
                if (familleid > 0)
                {
                    // This query goes through the long-lived context without AsNoTracking, unlike
                    // the family and group loads.
                    _ListeSousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.Where(x=>x.familleid == familleid));
                }
                else
                {
                    _ListeSousfamilles = new ObservableCollection<sousfamille>();

                }
                RaisePropertyChanged("ListeSousfamilles");
                NewSousfamille(null);
            }
            catch (Exception Ex) { }
           
            
           

        }
        private void remplir_griddet()
        {
            try
            {
                // AsNoTracking returns fresh, untracked instances on each load, and the save
                // commands attach these to their own contexts.
                _Listegroupes = new ObservableCollection<groupe>(mycontext.groupes.AsNoTracking());
                RaisePropertyChanged("Listegroupes");
                _Listefamilles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                RaisePropertyChanged("Listefamilles");
            }
            catch (Exception Ex) { }

        }
       
        [CommandAttribute]
        public void Refresch()
        {
            try
            {
                // A new context drops whatever the old one tracked, so the reload reads current
                // database rows. The subfamily list is not reloaded here.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception Ex)
            { }
            
            
        }
        /// <summary>
        /// Group id chosen in the form, where 0 means none. It is a plain property, so
        /// MyCurrentItem raises its notification by name.
        /// </summary>
        public int Mygroupeid { get; set; }
        /// <summary>
        /// Each getter returns its backing field, and each setter replaces the field and notifies,
        /// the same pattern the reload methods follow.
        /// </summary>
        public ObservableCollection<sousfamille> ListeSousfamilles
        {

            get
            {
                try
                {
                    return _ListeSousfamilles;
                }
                catch (Exception Ex)
                { }

                return null;
            }
            set
            {
                _ListeSousfamilles = value;
                RaisePropertyChanged("ListeSousfamilles");

            }
        }
        public ObservableCollection<groupe> Listegroupes
        {

            get
            {
                try
                {
                    return _Listegroupes;
                }
                catch (Exception Ex)
                { }

                return null;
            }
            set
            {
                _Listegroupes = value;
                RaisePropertyChanged("Listegroupes");

            }
        }
        public ObservableCollection<famille> Listefamilles
        {

            get
            {
                try
                {
                    return _Listefamilles;
                }
                catch (Exception Ex)
                { }

                return null;
            }
            set
            {
                _Listefamilles = value;
                RaisePropertyChanged("Listefamilles");

            }
        }
        /// <summary>
        /// Backing fields for the selection properties, which their setters compare by reference.
        /// </summary>
        private famille mySelectedfamille;
        private sousfamille mySelectedSousfamille;
     
        private sousfamille myCurrentItem2;

        private famille myCurrentItem;
        /// <summary>
        /// The grid that Getgridprint receives as its command parameter.
        /// </summary>
        private SfDataGrid mygrid;
    }
}
