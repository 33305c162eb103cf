/*
 * Shows one user's links split by their isenabled flag and lets the user edit one link's
 * background and foreground colours. Picking a row through MyCurrentItem copies it into
 * Selecteduserlink and turns its stored colour strings into the two brush properties.
 * SavedUserLink writes the brushes back as strings and saves the link in a short-lived context
 * inside a transaction. It then raises change notifications so that both lookup lists query the
 * database again.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System.Linq;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using Galvalia.Views;
using Galvalia.departmentContextDataModel;

#endregion

namespace Galvalia.ViewModels
{
    public class userLinkViewModel : ViewModelBase
    {
        /// <summary>
        /// A value of 0 makes both lookup lists return null instead of running a query.
        /// </summary>
        private int myuserid { get; set; }
        #region Constructor

        private departmentContext _context;


        /// <summary>
        /// Created on first use and then kept for the life of the view model. The constructor check
        /// and both lookup lists read through it, while SavedUserLink opens its own context.
        /// </summary>
        protected departmentContext mycontext => _context ?? (_context = new departmentContext());


        #endregion Constructor

        private Brush selectedBrush;

        public Brush SelectedBrush
        {
            get { return selectedBrush; }
            set
            {
                selectedBrush = value;
                this.RaisePropertyChanged("SelectedBrush");
            }
        }
        private Brush _selectedBrushforeground;

        public Brush SelectedBrushforeground
        {
            get { return _selectedBrushforeground; }
            set
            {
                _selectedBrushforeground = value;
                this.RaisePropertyChanged("SelectedBrushforeground");
            }
        }

       

        /// <summary>
        /// Each read runs a new query and builds a new collection. Raising PropertyChanged for this
        /// name is therefore what makes a bound list reload. This list holds enabled links and the
        /// one below holds disabled ones.
        /// </summary>
        public ObservableCollection<userlink> LookUpuserlinkAccordee => myuserid == 0 ? null :
              new ObservableCollection<userlink>(mycontext.userlinks.Where(x => x.userid == myuserid && x.isenabled == true));

        public ObservableCollection<userlink> LookUpuserlinkNonAccordee => myuserid == 0 ? null :
              new ObservableCollection<userlink>(mycontext.userlinks.Where(x => x.userid == myuserid && x.isenabled == false));



        private userlink _selecteduserlink;
        public virtual userlink Selecteduserlink
        {
            get { return _selecteduserlink; }
            set
            {
                if (_selecteduserlink == value)
                    return;
                _selecteduserlink = value;
                this.RaisePropertyChanged("Selecteduserlink");
            }
        }
        private userlink myCurrentItem;
        public userlink MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // The link being edited is replaced by an empty userlink before the equality
                // check. Because of this, even setting null when the item is already null clears
                // it.
                Selecteduserlink = new userlink();
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    Selecteduserlink = myCurrentItem;
                    this.RaisePropertyChanged("Selecteduserlink");
                    // The stored strings are parsed by BrushConverter, for example "#FF808080" or
                    // a named colour such as "Gray". A string the converter cannot parse throws
                    // out of this setter.
                    SelectedBrush = (Brush)new BrushConverter().ConvertFrom(myCurrentItem.backcolor);
                    this.RaisePropertyChanged("SelectedBrush");
                    SelectedBrushforeground = (Brush)new BrushConverter().ConvertFrom(myCurrentItem.forecolor);
                    this.RaisePropertyChanged("SelectedBrushforeground");
                }
            }
        }
        public userLinkViewModel(int userid)
        {
            try
            {
                // Set before the query, because the Any check and both lookup lists filter on it.
                // Any failure in the constructor is shown in a message box instead of being
                // thrown.
                myuserid = userid;
                if (mycontext.userlinks.Where(x=>x.userid == myuserid).Any() == false)
                {
                    Miseajour();
                }
                // Assigned to the field, so no change notification is raised for the initial gray
                // background.
                selectedBrush = Brushes.Gray;
                SelectedBrushforeground = Brushes.White;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Miseajour()
        {
         

        }
       
        [Command]
        public void SavedUserLink()
        {
            try
            {
                if (Selecteduserlink == null)
                    return;

                // For a SolidColorBrush, ToString gives "#AARRGGBB", which is the form that
                // BrushConverter reads back in MyCurrentItem.
                Selecteduserlink.backcolor = SelectedBrush.ToString();
                Selecteduserlink.forecolor = SelectedBrushforeground.ToString();

                this.RaisePropertyChanged("Selecteduserlink");
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // The link comes from another context. Attaching it and marking it
                        // Modified makes SaveChanges write every column without loading the row
                        // first.
                        context.userlinks.Attach(Selecteduserlink);
                        context.Entry(Selecteduserlink).State = EntityState.Modified;
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                        // Raised only after the commit, so the lists query again and show the
                        // saved state. Clearing MyCurrentItem then also resets Selecteduserlink.
                        this.RaisePropertyChanged("LookUpuserlinkAccordee");
                        this.RaisePropertyChanged("LookUpuserlinkNonAccordee");
                        MyCurrentItem = null;
                      
                    }
                    catch (Exception ex)
                    {
                        // After rollback the exception is rethrown, so the outer handler shows the
                        // message.
                        context.Database.RollbackTransaction();
                        throw;

                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
