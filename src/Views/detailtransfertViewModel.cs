/*
 * Drives a detail grid for one document: a parameter dictionary supplies the document type and id,
 * the type picks a view class name, and that name selects a saved master view through a lazily
 * created department context. OnParameterChanged runs this chain in order: it reads the
 * parameters, sets Classename, reads Lookupviews once, chooses a default or else a standard view
 * id, and then calls remplir_gridreglementdet. The grid itself arrives separately through the
 * loadgrid command, which keeps the first grid it gets and puts a document number column in front.
 * Errors in both paths are caught and shown in a message box rather than thrown.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;

using Syncfusion.UI.Xaml.Grid;
using System.Windows.Threading;


using System.Windows.Media;
using Color = System.Windows.Media.Color;
using DevExpress.Mvvm.DataAnnotations;

namespace Galvalia.Views
{
    public partial class detailtransfertViewModel : DevExpress.Mvvm.ViewModelBase
    {


        /// <summary>
        /// Document type read from the "typeid" parameter; only 0, 1 and 2 set Classename.
        /// </summary>
        public int Mytypeid { get; set; }
        private Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Created on first read and reused afterwards, so every Lookupviews query shares one
        /// context unless the setter replaces it.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                if (_context == null) _context = new Galvalia.Model.departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        Window window;
        /// <summary>
        /// Closes the window only when one has been stored; any exception from Close is swallowed
        /// so the caller never sees it.
        /// </summary>
        public void CloseWindow()
        {
            try
            {

                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception) { }




        }




        /// <summary>
        /// Name of the view class whose saved master views are listed; set from Mytypeid in
        /// OnParameterChanged.
        /// </summary>
        public string Classename { get; set; }
       


        private int _Myviewid;
        /// <summary>
        /// Id of the chosen master view; stays 0 when neither a default nor a standard view is
        /// found.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");

            }
        }

        private masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");

            }
        }

        private List<masterview> _view = null;

        /// <summary>
        /// An empty or null Classename yields null without querying; any exception from the query
        /// also yields null instead of propagating.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(Classename))
                    {

                        _view = null;
                    }
                    else
                    {
                        _view = mydbinit.GetListMasterview(Classename, mycontext);

                    }
                    return _view;

                }
                catch (Exception) { }


                return null;

            }
            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");


            }
        }

        private object myCurrentItem;
        public long Mydocumentid;
        private SfDataGrid mygrid;
        /// <summary>
        /// The setter compares with dynamic ==, resolved at run time on the actual types, and
        /// raises no change notice when the new item counts as equal.
        /// </summary>
        public dynamic MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if ((dynamic)myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }





        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);


            try
            {
             

                // Only a Dictionary<string, object> is read; any other parameter goes straight to
                // the type switch with Mytypeid unchanged.
                if (parameter != null && parameter is Dictionary<string, object>)
                {
                    Dictionary<string, object> values = parameter as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        if (pair.Key == "typeid")
                        {
                            // Unboxing needs exactly an int here, and a long for documentid below;
                            // any other boxed type throws, skips the rest of the setup and ends in
                            // the message box.
                            Mytypeid =(int)pair.Value;
                        }
                        if (pair.Key == "documentid")
                        {
                            Mydocumentid = (long)pair.Value;
                            

                        }
                    }

                }
                // Type 0 is an order, 1 a delivery note and 2 an invoice. Any other value leaves
                // Classename as it was, so Lookupviews returns null and no view is chosen below.
                switch (Mytypeid)
                {
                    case 0:
                        Classename = "detailccommandeView";
                        break;
                    case 1:
                        Classename = "detailcblView";
                        break;
                    case 2:
                        Classename = "detailcfactureView";
                        break;
                 
                }
              
                RaisePropertyChanged("Classename");
                // Each read of Lookupviews queries the context again, so it is read once here. A
                // view marked isdefault wins; a standard view is used only when no default exists.
                var views = Lookupviews;
                // For example, views [standard A, default B] give B's id, while views [standard A]
                // alone give A's id.
                var mainview= views?.Where(x => x.isdefault == true).FirstOrDefault();
                if (mainview != null)
                {
                    Myviewid = mainview.masterviewid;

                }
                else
                {
               

                    var vew = views?.Where(x => x.standard == true).FirstOrDefault();
                    if (vew != null)
                    {
                        Myviewid = vew.masterviewid;
                        RaisePropertyChanged("Myviewid");
                        

                    }
                }

   
               
         
             
               // Called last, after Mytypeid, Mydocumentid and Myviewid have all been set.
               remplir_gridreglementdet();
             


            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }


        bool refrechcolumns = true;
        private List<object> _Listedets = new List<object>();
        public List<object> Listedets
        {
            get
            {
                try
                {

                    return _Listedets;
                }
                catch (Exception) { }

                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }




        /// <summary>
        /// Grid used for the details; assigned once by loadgrid.
        /// </summary>
        public SfDataGrid griddet { get; set; }



        [DevExpress.Mvvm.DataAnnotations.Command]
        public void loadgrid(object obj)
        {
            try {
      

                // Only the first non-null grid is kept; later calls do nothing once griddet is
                // set.
                if (obj != null && griddet == null)
                {
                 
                      

                        // A non-grid argument throws here and is reported in the message box.
                        griddet = (SfDataGrid)obj;
                  
                   

                  
                    if (griddet != null)
                    {

                        // Looking up by MappingName keeps the Numero column from being added twice
                        // if the grid already defines it.
                        var vexists = griddet.Columns.Where(x => x.MappingName == "docnumero").FirstOrDefault();
                        if (vexists == null)
                        {
                            var gtitle = new GridTextColumn() { HeaderText = "Numero", MappingName = "docnumero" };
                            griddet.Columns.Insert(0, gtitle);
                        }

                  


                    }

  

                }
            }

          
        

          

            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }



        }



        public bool MyfirstSorting
        {
            get;
            set;

        }


    }
}
