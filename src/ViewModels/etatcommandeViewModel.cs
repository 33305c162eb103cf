/*
 * A WPF view model that lists etatcommande rows and edits one at a time. It loads the rows
 * untracked and ordered by priorite into Listeetatcommandes. It also exposes the row being edited
 * through MyCurrentItem, whose setter copies its fields into the editable My* properties,
 * SelectedColor and a UserAccordee checklist. Assigning null to MyCurrentItem switches the form
 * into new mode with blank fields. The save and delete commands each open their own short-lived
 * departmentContext, then reload the list and return the form to new mode.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System.Linq;

using System.Collections.ObjectModel;

using Syncfusion.Windows.Shared;
using Syncfusion.XlsIO;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using System.IO.Compression;
using System.Windows.Controls;
using System.Management;
using FastReport;
using System.IO.Ports;
using DevExpress.Mvvm;
using System.Linq.Expressions;
using Dapper;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.UI.Native;
using System.Windows.Media;
using System.ServiceProcess;

namespace Galvalia.ViewModels
{
    public class etatcommandeViewModel : ViewModelBase
    {
        /// <summary>
        /// Creates a departmentContext lazily on first read. It serves the list and lookup queries
        /// only, while saves and deletes use their own contexts. Refresch replaces it.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        #region Constructors

        /// <summary>
        /// Loads the list, then assigns null so the setter prepares a blank new-mode form with a
        /// placeholder entity and the user checklist. Any exception is swallowed.
        /// </summary>
        public etatcommandeViewModel()
        {
            try
            {
                remplir_griddet(); MyCurrentItem = null;

            }
            catch (Exception ex) { }
        }

        Model.departmentContext _context;
        object _Myparent;
        public object Myparent
        {
            // Falls back to ParentViewModel on the first read while nothing has been assigned, and
            // caches that value.
            get { if (_Myparent == null) _Myparent = ParentViewModel; return _Myparent; }
            set { if (_Myparent == value) return; _Myparent = value; RaisePropertyChanged("Myparent"); }
        }
        ObservableCollection< user> _UserAccordee;
        public ObservableCollection<user> UserAccordee
        {
            get { return _UserAccordee; } set { _UserAccordee = value; RaisePropertyChanged("UserAccordee"); }
        }
        /// <summary>
        /// Starts as true. The setter raises a change only when the value actually differs.
        /// </summary>
        bool _isBusy=true;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                if (value == _isBusy)
                    return;

                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Looks the id up in the freshly loaded list rather than in the database. An unknown id
        /// makes FirstOrDefault return null, which puts the form into new mode. An id of zero or
        /// less never calls the setter, so the editable fields stay uninitialised.
        /// </summary>
        public etatcommandeViewModel(int id)
        {
            try
            {
                remplir_griddet();

                if (id > 0)
                {
                    etatcommande bvm = Listeetatcommandes.Where(x => x.etatcommandeid == id).FirstOrDefault();
                    MyCurrentItem = bvm;
                }
            }
            catch (Exception ex) { }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        void Inpc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        #endregion
        public String Mylibelle { get; set; }
        public String Myuserlist { get; set; }
        public String Mydescription { get; set; }
        public String Mycouleurcode { get; set; }

        etatcommande mySelectedetatcommande;

        /// <summary>
        /// In edit mode this is the entity that Saveetatcommande writes back. In new mode it is a
        /// blank placeholder that is only checked for null.
        /// </summary>
        public etatcommande Selectedetatcommande
        {
            get
            {
                return mySelectedetatcommande;
            }
            set
            {
                if (mySelectedetatcommande == value)
                    return;
                mySelectedetatcommande = value;
                RaisePropertyChanged("Selectedetatcommande");
            }
        }
        Color selectedColor;
        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                selectedColor = value;
                this.RaisePropertyChanged(x => x.SelectedColor);
            }
        }
        etatcommande myCurrentItem;
        public etatcommande MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {

                // This branch runs on every null assignment, even when the item is already null,
                // so the fields reset each time. The equality check below then returns early if
                // the item was already null.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedetatcommande = new etatcommande();

                    Mylibelle = "";

                    Mydescription = "";
                    Myuserlist = "";
                    Mycouleurcode = "";
                    Tileetatcommande = "Nouveau etatcommande";
                    RaisePropertyChanged("Tileetatcommande");
                    RaisePropertyChanged("Mylibelle");

                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("Myuserlist");

                    RaisePropertyChanged("Mycouleurcode");

                    // Loads every user except the one with login "Admin", untracked. The isaccorde
                    // ticks therefore live only in memory until Save serialises them.
                    UserAccordee = new ObservableCollection< user>(mycontext.users.AsNoTracking().Where(x => x.login != "Admin"));

                    RaisePropertyChanged("UserAccordee");
                }

                // Reassigning the same non-null item skips the copy and checklist rebuild below.
                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");

                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        Selectedetatcommande = MyCurrentItem;

                        Mylibelle = MyCurrentItem.libelle;
                        Mydescription = MyCurrentItem.description;
                        Myuserlist = MyCurrentItem.userlist;
                        Mycouleurcode = MyCurrentItem.couleurcode;
                        // Parses the stored code with the WPF ColorConverter and falls back to
                        // white when it is empty. An unparsable code throws, and the catch
                        // silently stops the copy, so the later notifications are not raised.
                        if (!string.IsNullOrEmpty(MyCurrentItem.couleurcode))
                        {
                            SelectedColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(MyCurrentItem.couleurcode);
                        }
                        else
                        {
                            SelectedColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF");
                        }
                        this.RaisePropertyChanged(x => x.SelectedColor);
                        Tileetatcommande = "Détail etatcommande  " + Mylibelle;
                        RaisePropertyChanged("Tileetatcommande");
                        RaisePropertyChanged("Mylibelle");

                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("Myuserlist");

                        RaisePropertyChanged("Mycouleurcode");

                        UserAccordee = new ObservableCollection< user>(mycontext.users.AsNoTracking().Where(x => x.login != "Admin"));
                        if (!string.IsNullOrEmpty(Myuserlist))
                        {
                            // Example: userlist "3;7" splits into "3" and "7", so users 3 and 7
                            // are ticked. The match is on exact strings, so "07" would not tick
                            // user 7.
                            var listu = Myuserlist.Split(';');
                            foreach (var user in UserAccordee)
                            {
                                if (listu.Contains(user.userid.ToString()))
                                {
                                    user.isaccorde = true;
                                }
                            }
                        }
                        RaisePropertyChanged("UserAccordee");
                    }
                    catch (Exception ex) { }
                }
            }
        }

        [Command]
        public void MyClose()
        {
            try
            {
                // Asks DevAVDbViewModel.DefaultMenu to drop the entry whose id is
                // "etatcommandeView".
                DevAVDbViewModel.DefaultMenu.RemoveByid("etatcommandeView");
            }
            catch (Exception ex) { }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tileetatcommande { get; set; }

        public virtual bool ISNEW { get; set; }

        [Command]
        public void Newetatcommande(object obj)
        {
            try
            {
                // The setter does not raise MyCurrentItem when the item is already null, so it is
                // raised explicitly to refresh bindings.
                MyCurrentItem = null;
                ISNEW = true;

                this.RaisePropertyChanged(x => x.MyCurrentItem);



            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void Deleteetatcommande(object obj)
        {
            try
            {
                // Deletion is refused when any ccommandes or fcommandes row still references this
                // etatcommandeid.
                if (myCurrentItem == null)
                    return;
                if (mycontext.ccommandes.AsNoTracking().Where(x => x.etatcommandeid == myCurrentItem.etatcommandeid).FirstOrDefault() != null || mycontext.fcommandes.AsNoTracking().Where(x => x.etatcommandeid == myCurrentItem.etatcommandeid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Ligne utilisé !");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The row is re-read by id in a fresh context so that context tracks it,
                    // because the loaded list is untracked. Afterwards the list is reloaded and
                    // the form reset.
                    using (var pcontext = new Model.departmentContext())
                    {

                        var pb = pcontext.etatcommandes.Where(x => x.etatcommandeid == myCurrentItem.etatcommandeid).FirstOrDefault();
                        if (pb != null)
                        {
                            pcontext.etatcommandes.Remove(pb);


                            pcontext.SaveChanges();
                        }
                    }
                    remplir_griddet();
                    MyCurrentItem = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        [Command]
        public void Saveetatcommande(object obj)
        {
            try
            {
                // Color.ToString yields the #AARRGGBB form, so opaque white becomes "#FFFFFFFF".
                Mycouleurcode = this.SelectedColor.ToString();
                if (Selectedetatcommande == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mycouleurcode))
                {

                    return;
                }
                // Rebuilds userlist from the ticked users in checklist order. Ticking users 3 and
                // 7 gives "3;7", and ticking none gives "".
                Myuserlist = "";
                foreach (user net in UserAccordee)
                {
                    if (net.isaccorde)
                    {
                        if (Myuserlist == "")
                        {
                            Myuserlist = Myuserlist + net.userid.ToString();
                        }
                        else Myuserlist = Myuserlist + ';' + net.userid.ToString();
                    }
                }
                using (var pcontext = new Model.departmentContext())
                {
                    if (ISNEW)
                    {
                        // A new row gets a priorite one greater than mycalcul.Count returns for
                        // the loaded list.
                        pcontext.etatcommandes.Add(new etatcommande { libelle = Mylibelle, description = Mydescription, userlist = Myuserlist, couleurcode = Mycouleurcode,priorite= mycalcul.Count(Listeetatcommandes) + 1 });
                        pcontext.SaveChanges();
                    }
                    else
                    {
                        Selectedetatcommande.libelle = Mylibelle;

                        Selectedetatcommande.description = Mydescription;
                        Selectedetatcommande.userlist = Myuserlist;
                        Selectedetatcommande.couleurcode = Mycouleurcode;
                        // Selectedetatcommande came from an untracked query, so it is attached to
                        // this context and marked Modified. That makes SaveChanges issue an update
                        // of all its columns.
                        pcontext.etatcommandes.Attach(Selectedetatcommande);
                        pcontext.Entry(Selectedetatcommande).State = EntityState.Modified;
                        pcontext.SaveChanges();
                    }
                }

                // After a successful save the grid is reloaded and the form reset to a blank new
                // item.
                remplir_griddet();
                Newetatcommande(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                // Reloads after an error so the grid shows what the database actually holds.
                remplir_griddet();
            }
        }


        /// <summary>
        /// Set by Getgridprint. Because of the as cast, a non-null argument that is not an
        /// SfDataGrid sets it to null.
        /// </summary>
        SfDataGrid mygrid;
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as SfDataGrid;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void remplir_griddet()
        {
            try
            {
                // Replaces the backing collection, then raises the change by name. If the query
                // fails, the previous list stays in place.
                _Listeetatcommandes = new ObservableCollection<etatcommande>(mycontext.etatcommandes.AsNoTracking().OrderBy(x => x.priorite));
                RaisePropertyChanged("Listeetatcommandes");
            }
            catch (Exception ex)
            {

            }
        }
        public virtual List<string> Listprint { get; set; }


        [Command]
        public void Refresch()
        {
            try
            {
                // Swaps in a new context through the setter, so the reload below queries a fresh
                // instance.
                mycontext = new Model.departmentContext();
                remplir_griddet();
                
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Starts as an empty collection so bindings never see null before the first load.
        /// </summary>
        ObservableCollection<etatcommande> _Listeetatcommandes = new ObservableCollection<etatcommande>();
        public ObservableCollection<etatcommande> Listeetatcommandes
        {
            get
            {
                try
                {
                    return _Listeetatcommandes;
                }
                catch (Exception ex)
                {

                }

                return null;
            }
            set
            {
                _Listeetatcommandes = value;
                RaisePropertyChanged("Listeetatcommandes");
            }
        }
    }
}
