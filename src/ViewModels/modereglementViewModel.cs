/*
 * Backs a WPF form and grid for modereglement records read and written through Entity Framework
 * Core. The grid list is read untracked from a lazily created departmentContext and ordered by
 * priorite. Choosing a record through MyCurrentItem copies its label, description and colour into
 * the editable My* properties and SelectedColor, while a null choice clears them and switches to
 * new-entry mode through ISNEW. Savemodereglement writes those values back through a short-lived
 * context, either inserting a row or attaching and updating the selected one, then reloads the
 * list and clears the form. Apart from save and delete, which show errors in a message box, the
 * methods swallow exceptions and leave the previous state in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Linq;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.ViewModels
{
    public class modereglementViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Starts as true and changes only through the IsBusy setter.
        /// </summary>
        bool _isBusy = true;
        /// <summary>
        /// This context is used only to read the grid list. It is created on first use of mycontext
        /// and replaced by Refresch, while saves open their own context.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Holds the cached parent view model, filled from ISupportParentViewModel.ParentViewModel
        /// the first time Myparent is read while it is still null.
        /// </summary>
        private dynamic _Myparent;
        protected departmentContext mycontext 
        {
            // The null-coalescing assignment builds the context once and returns the same instance
            // on later reads.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public object Myparent
        {
            get
            {
                // Because the check runs on every read, a parent that is still null is looked up
                // again the next time.
                if (_Myparent == null)
                    _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
                return _Myparent;
            }
            set
            {
                if (value == _Myparent)
                    return;
                _Myparent = value;
                RaisePropertyChanged("Myparent");
            }
        }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public virtual List<String> Listprint { get; set; }
       
        /// <summary>
        /// Starts empty so the grid has a list before the first load. remplir_griddet replaces the
        /// whole instance rather than filling this one.
        /// </summary>
        private ObservableCollection<modereglement> _Listemodereglements = new ObservableCollection<modereglement>();
        public modereglementViewModel()
        {
            try
            {
                // The list is loaded first. Assigning null then runs the reset branch of
                // MyCurrentItem, which sets ISNEW, creates an empty Selectedmodereglement and sets
                // the title to "Nouveau modereglement".
                remplir_griddet();
               MyCurrentItem = null;
            }
            catch (Exception )
            {
            }
        }
        private ObservableCollection<user> _UserAccordee;
        public ObservableCollection<user> UserAccordee
        {
            get { return _UserAccordee; }
            set
            {
                _UserAccordee = value;
                RaisePropertyChanged("UserAccordee");
            }
        }
        public modereglementViewModel(int id)
        {
            try
            {
                
                remplir_griddet();
                // For an id above 0 the record is looked up in the freshly loaded list, and if no
                // row matches, FirstOrDefault yields null and the setter resets to new-entry mode.
                // With an id of 0 or less, MyCurrentItem is never assigned, so
                // Selectedmodereglement stays null and Savemodereglement returns without saving.
                if (id > 0)
                {
                    this.MyCurrentItem = Listemodereglements.Where(x => x.modereglementid == id).FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }
        }
        protected override void OnParameterChanged(object parameter)
        {

            base.OnParameterChanged(parameter);
        }

        
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// These three hold the form's edit values. They raise no notification of their own, so
        /// MyCurrentItem raises their names after changing them.
        /// </summary>
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
        public string Mycouleurcode { get; set; }
        
        private modereglement mySelectedmodereglement;
        public modereglement Selectedmodereglement
        {
            get { return mySelectedmodereglement; }
            set
            {
                // Equal references return early, so reselecting the same object raises nothing.
                if (mySelectedmodereglement == value)
                    return;
                mySelectedmodereglement = value;
                RaisePropertyChanged("Selectedmodereglement");
            }
        }

        Color selectedColor;
        public Color SelectedColor
        { 
            get
            {
                return selectedColor;
            }
            set
            {
                selectedColor = value;
                this.RaisePropertyChanged(x => x.SelectedColor);
            }
        }
        private modereglement myCurrentItem;
        public modereglement MyCurrentItem 
        { 
            get
            {
                return myCurrentItem;
            } 
            set
            {
              
                // This branch runs on every null assignment, even when the current item is already
                // null, so Newmodereglement always clears the fields.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedmodereglement = new modereglement();

                    Mylibelle = "";
                    Mydescription = "";
                    Mycouleurcode = "";
                    
                    Tilemodereglement = "Nouveau modereglement";
                    RaisePropertyChanged("Tilemodereglement");

                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("Mycouleurcode");
                    
                }
                // After a null reset while the current item is already null, this returns before
                // MyCurrentItem is notified, which is why Newmodereglement raises it itself.
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // Selectedmodereglement becomes the same object as the grid row, so a
                        // later save edits that instance directly.
                        Selectedmodereglement = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mydescription = MyCurrentItem.description;
                        Mycouleurcode = MyCurrentItem.couleurcode;
                       
                   
                        // ColorConverter parses the stored code, so "#FFFF0000" gives opaque red,
                        // and an empty code falls back to white. An unparsable string throws, and
                        // the catch then skips the title and notifications below, although ISNEW
                        // and the My* values are already set.
                        if (!String.IsNullOrEmpty(MyCurrentItem.couleurcode))
                        {
                            SelectedColor = (Color)ColorConverter.ConvertFromString(MyCurrentItem.couleurcode);
                        }
                        else
                        {
                            SelectedColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
                        }
                        this.RaisePropertyChanged(x => x.SelectedColor);
                        Tilemodereglement = "Détail modereglement  " + Mylibelle;
                        RaisePropertyChanged("Tilemodereglement");

                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("Mycouleurcode");
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }
        
        [CommandAttribute]
        public void MyClose()
        {
            try
            {
                // Asks DevAVDbViewModel.DefaultMenu to remove the entry with the id
                // "modereglementView".
                DevAVDbViewModel.DefaultMenu.RemoveByid("modereglementView");
            }
            catch (Exception )
            {
            }
        }

        public virtual string TileEdit { get; set; }

        public virtual string Tilemodereglement { get; set; }

        /// <summary>
        /// Chooses insert or update in Savemodereglement. It is set to true by a null MyCurrentItem
        /// and to false when a record is selected.
        /// </summary>
        public virtual bool ISNEW { get; set; }

        [CommandAttribute]
        public void Newmodereglement(object obj)
        {
            try
            {
                // Assigning null triggers the reset branch of MyCurrentItem. The explicit ISNEW
                // and MyCurrentItem notification cover the case where the setter returned early.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x=>x.MyCurrentItem);
                
            }
            catch (Exception)
            {
            }
        }
        [CommandAttribute]
        public void Deletemodereglement(object obj)
        {
            try
            {
                
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [CommandAttribute]
        public void Savemodereglement(object obj)
        {
            try
            {
                // WPF Color.ToString gives "#AARRGGBB", so opaque blue becomes "#FF0000FF". The
                // saved code therefore always comes from SelectedColor, not from what
                // Mycouleurcode held before.
                this.Mycouleurcode = this.SelectedColor.ToString();
                // Without a selected entity or a label, nothing is saved and no message is shown.
                if (Selectedmodereglement == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mycouleurcode))
                    return;
                // A fresh context for each save keeps its change tracking apart from mycontext,
                // which only reads untracked rows.
                using (var ctx = new departmentContext())
                {
                    if (ISNEW)
                    {
                        // The new row gets a priorite one above what mycalcul.Count returns for
                        // the loaded list, so a count of 3 gives priority 4.
                        var itm = new modereglement()
                        {
                           libelle = Mylibelle,
                    description = Mydescription,
                    couleurcode = Mycouleurcode,
                    priorite=mycalcul.Count(Listemodereglements)+1

        };
                        ctx.modereglements.Add(itm);
                        ctx.SaveChanges();
                    }
                    else
                    {
                       
                        // The selected entity is an untracked grid row, so its fields are updated
                        // in place before saving.
                        Selectedmodereglement.libelle=Mylibelle;
                        Selectedmodereglement.description=Mydescription;
                        Selectedmodereglement.couleurcode=Mycouleurcode;
        
                        // Attach starts tracking the detached row in this context. Marking it
                        // Modified makes SaveChanges write all non-key properties as an UPDATE by
                        // its key.
                        ctx.modereglements.Attach(Selectedmodereglement);
                        ctx.Entry(Selectedmodereglement).State = EntityState.Modified;
                        ctx.SaveChanges();

                    }
                }
                // The grid is reloaded after saving, and the form returns to new-entry mode.
                // Errors are shown to the user in a message box.
                remplir_griddet();
                Newmodereglement(null);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        SfDataGrid mygrid;
        [CommandAttribute]
        public void Getgridprint(object obj)
        {
            try
            {
                // The as cast yields null when the argument is not an SfDataGrid, so mygrid can
                // still end up null.
                if (obj != null)
                    mygrid = obj as SfDataGrid;
            }
            catch (Exception )
            {
            }
        }
        
        private void remplir_griddet()
        {
            try
            {
                // AsNoTracking makes each call query the database and return untracked rows, so
                // rows saved through other contexts appear on reload. Assigning the backing field
                // and raising the property name by hand swaps the grid's whole collection, and on
                // error the previous list stays.
                _Listemodereglements = new ObservableCollection<modereglement>(mycontext.modereglements.AsNoTracking().OrderBy(x=>x.priorite));
                RaisePropertyChanged("Listemodereglements");
            }
            catch (Exception )
            {
            }
        }
        [CommandAttribute]
        public void Refresch()
        {
            try
            {

                // A new context is set before reloading, and its setter also raises a mycontext
                // notification.
                mycontext = new departmentContext();
                remplir_griddet();
             
            }
            catch (Exception)
            {
            }
        }
        
        
        /// <summary>
        /// Serves as the grid source, replaced as a whole by remplir_griddet and returned as held.
        /// </summary>
        public ObservableCollection<modereglement> Listemodereglements
        {
            get
            {
                try
                {
                    return _Listemodereglements;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listemodereglements = value;
                RaisePropertyChanged("Listemodereglements");
            }
        }

    }
}
