/*
 * Edits a site's three exclusion lists, each stored on the site as a semicolon-joined string of
 * other site ids. The constructor loads the candidate sites (not blocked, and not the site
 * itself), reloads the site by id, and turns each stored string into a list of matching candidate
 * objects bound to the three selections. Validating joins the selected ids back into strings,
 * writes all three in a fresh context and closes the window. A failure in the constructor is
 * swallowed, so the window can open with some lists left unfilled or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using System.Printing;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for editsiteView.xaml
    /// </summary>
	public partial class editsiteView : Window, INotifyPropertyChanged
	{

        /// <summary>
        /// Created on first read; only the constructor's queries use it, while the save opens its
        /// own context.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        private departmentContext _context;
		/// <summary>
		/// With a null _site the title line throws, the catch swallows it, and the window opens
		/// with no candidates and null selection lists.
		/// </summary>
		public editsiteView(siteView _ww = null,Galvalia.Model.site _site=null)
		{

            try
            {
               
                
               this.InitializeComponent();
                ww = _ww;
                this.DataContext = this;
                Mysite=_site;  
                // The title uses the name on the object passed in, before it is reloaded.
                this.Title = "Configuration Site // "+Mysite.libelle;

                // Blocked sites and the edited site are left out, so a site can never be offered
                // as an exclusion of itself.
                this.Lookupsites = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.site>(
                    (from r in mycontext.sites where r.bloque == false && r.siteid != Mysite.siteid select r));
                // Reloading by id takes the exclusion strings from the database rather than from
                // the object passed in; if the site no longer exists this yields null and the next
                // line throws.
                Mysite = (from r in mycontext.sites where (r.siteid == Mysite.siteid) select r).FirstOrDefault();


                // Each string holds ids such as "4;12", which Split turns into "4" and "12".
                string exclu1 = Mysite.collectexclus1id;
                string exclu2 = Mysite.collectexclus2id;
                string exclu3 = Mysite.collectexclus3id;

                // Created before parsing so that each selection is an empty list rather than null
                // when its string is empty.
                this.Selectedsite1s = new List<object>();
                this.Selectedsite2s = new List<object>();
                this.Selectedsite3s = new List<object>();

                if (!String.IsNullOrEmpty(exclu1))
                {
                    string[] init1 = exclu1.Split(';');
                    foreach (string item in init1)
                    {
                        // An id whose site is now blocked or removed gives null, and that null is
                        // left out of the selection. A part that is not a number, such as an
                        // empty part from "4;;12", throws and stops loading every later list.
                        Galvalia.Model.site _site1 = this.Lookupsites.Where(x => x.siteid == int.Parse(item)).FirstOrDefault();
                        if (_site1 != null)
                            Selectedsite1s.Add(_site1);
                    }
                }

                // Same parsing and filtering as the first list.
                if (!String.IsNullOrEmpty(exclu2))
                {
                    string[] init2 = exclu2.Split(';');
                    foreach (string item in init2)
                    {
                        Galvalia.Model.site _site2 = this.Lookupsites.Where(x => x.siteid == int.Parse(item)).FirstOrDefault();
                        if (_site2 != null)
                            Selectedsite2s.Add(_site2);
                    }
                }

                // Same parsing and filtering as the first list.
                if (!String.IsNullOrEmpty(exclu3))
                {
                    string[] init3 = exclu3.Split(';');
                    foreach (string item in init3)
                    {
                        Galvalia.Model.site _site3 = this.Lookupsites.Where(x => x.siteid == int.Parse(item)).FirstOrDefault();
                        if (_site3 != null)
                            Selectedsite3s.Add(_site3);
                    }
                }


            }
            catch (Exception )
            {

            }
           
            
		}


        private string description { get; set; }

       
           
        
        

       

        private int modeedit { get; set; }
      
        private bool Isclient { get; set; }
       
        /// <summary>
        /// Hold candidate site objects typed as object; the save casts each back to site to read
        /// its id.
        /// </summary>
        private List<object> selectedsite1s;
        private List<object> selectedsite2s;
        private List<object> selectedsite3s;
        private List<long> items = new List<long>();

        public List<object> Selectedsite1s
        {
            get
            {

                return selectedsite1s;
            }
            set
            {
                selectedsite1s = value;
                this.RaisePropertyChanged("Selectedsite1s");
            }
        }

        public List<object> Selectedsite2s
        {
            get
            {

                return selectedsite2s;
            }
            set
            {
                selectedsite2s = value;
                this.RaisePropertyChanged("Selectedsite2s");
            }
        }

        public List<object> Selectedsite3s
        {
            get
            {

                return selectedsite3s;
            }
            set
            {
                selectedsite3s = value;
                this.RaisePropertyChanged("Selectedsite3s");
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.site> _sites;
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.site> Lookupsites
        {
            set
            {
                if (_sites == value)
                    return;

                _sites = value;
                RaisePropertyChanged("Lookupsites");
            }
            get
            {
                return _sites;
            }
        }
        private siteView ww;
        private Galvalia.Model.site Mysite;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Joins each selection's ids with ";", e.g. sites 4 and 12 give "4;12", and an empty or
        /// null selection gives "", which clears that list when saved.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {

            try
            {
               items = new List<long>();


                string exclu1 = "";
                if (Selectedsite1s != null)
                {
                    foreach (var s in Selectedsite1s)
                    {
                        // The separator goes before every id except the first, so there is no
                        // leading or trailing ";".
                        if (exclu1 != "")
                            exclu1 += ";";

                        // A null entry throws here; the outer catch then skips the save, and the
                        // window stays open.
                        exclu1 += (s as site).siteid.ToString();
                    }
                }

                string exclu2 = "";
                if (Selectedsite2s != null)
                {
                    foreach (var s in Selectedsite2s)
                    {
                        if (exclu2 != "")
                            exclu2 += ";";

                        exclu2 += (s as site).siteid.ToString();
                    }
                }
                string exclu3 = "";
                if (Selectedsite3s != null)
                {
                    foreach (var s in Selectedsite3s)
                    {
                        if (exclu3 != "")
                            exclu3 += ";";

                        exclu3 += (s as site).siteid.ToString();
                    }
                }

                using (var ctx = new departmentContext())
                {
                    try
                    {

                        // The site is read fresh by id; if it is gone nothing is saved, yet the
                        // window still closes.
                        Galvalia.Model.site obj = ctx.sites.Where(x => x.siteid == Mysite.siteid).FirstOrDefault();
                        if (obj != null)
                        {
                            obj.collectexclus1id = exclu1;
                            obj.collectexclus2id = exclu2;
                            obj.collectexclus3id = exclu3;

                            ctx.sites.Attach(obj);
                            // Marking the entity Modified makes SaveChanges write every column of
                            // the site, not only the three lists.
                            ctx.Entry(obj).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            ctx.SaveChanges();

                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }

                // Closes only when no save error occurred; a save error is shown and the window stays open.
                this.Close();




            }
            catch (Exception )
            {


            }

        }


        private void combostatus0_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {


        }


        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
        }

        /// <summary>
        /// Tab is handled by hand: focus moves to the next element and the key is marked handled so
        /// the default Tab handling does not move it again. Shift+Tab also reports Key.Tab, so it
        /// moves forward as well.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Key == Key.Tab)
                {

                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(request);


                    }
                    e.Handled = true;


                }
            }
            catch (Exception )
            {


            }
           
        }
    }
}
