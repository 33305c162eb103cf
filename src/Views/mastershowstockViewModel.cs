using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public class mastershowstockViewModel : DevExpress.Mvvm.ViewModelBase
    {

        private departmentContext _context;
        /// <summary>
        /// Gets or sets the _context.
        /// </summary>
        /// <value>
        /// The _context.
        /// </value>
        protected departmentContext mycontext
        {
            // The context is created lazily on first use and kept for the lifetime of this view
            // model.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        System.Windows.Window window;
       
        /// <summary>
        /// The list starts empty, so the bound view shows no rows until getparams runs.
        /// </summary>
        private ObservableCollection<stock> _Listestocks = new ObservableCollection<stock>();

        /// <summary>
        /// Initializes a new instance of the <see cref="mastershowstockViewModel" /> class.
        /// </summary>
        /// <param name="mywindows">The mywindows.</param>
        public mastershowstockViewModel(Window mywindows)
        {
            try
            {
                window = mywindows;
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Closes the window.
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
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Getparamses the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    foreach (var kvp in parameter)
                    {
                        if (kvp.Key == "typeid")
                        {
                            // These casts need exactly a boxed int or long. A mismatch throws, and
                            // the catch below swallows it, so Listestocks is not reloaded.
                            Mytypeid = (int)kvp.Value;

                        }
                        if (kvp.Key == "Mylibelle")
                        {
                            Mylibelle =(kvp.Value).ToString();

                        }
                        if (kvp.Key == "documentid")
                        {
                            Mydocumentid = (long)kvp.Value;

                        }
                        // The value is taken only when it is a boxed long. Any other type leaves
                        // Myproduit2id null, which then makes the query below match stock rows
                        // whose produit2id is null.
                        if (kvp.Key == "produit2id" & kvp.Value!=null & kvp.Value is long)
                        {
                            Myproduit2id = (long?)kvp.Value;

                        }

                    }
                    RaisePropertyChanged("Listestocks");
                    // Stock rows are filtered by produitid equal to documentid, together with
                    // produit2id. AsNoTracking keeps the context from tracking these display-only
                    // rows.
                    Listestocks = new ObservableCollection<stock>(stock.GetstockInfo2(mycontext.stocks.AsNoTracking().Where(x => x.produitid == Mydocumentid && x.produit2id == Myproduit2id)));
                    RaisePropertyChanged("Listestocks");

                }

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Gets or sets the mytypeid.
        /// </summary>
        /// <value>
        /// The mytypeid.
        /// </value>
        public int Mytypeid { get; set; }

        /// <summary>
        /// Gets or sets the mydocumentid.
        /// </summary>
        /// <value>
        /// The mydocumentid.
        /// </value>
        public long Mydocumentid { get; set; }
        /// <summary>
        /// Gets or sets the myproduit2id.
        /// </summary>
        /// <value>
        /// The myproduit2id.
        /// </value>
        public long? Myproduit2id { get; set; }
        /// <summary>
        /// Gets or sets the mylibelle.
        /// </summary>
        /// <value>
        /// The mylibelle.
        /// </value>
        public string Mylibelle { get; set; }
        /// <summary>
        /// Called when [parameter changed].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        

        /// <summary>
        /// Gets or sets the listestocks.
        /// </summary>
        /// <value>
        /// The listestocks.
        /// </value>
        public ObservableCollection<stock> Listestocks
        {
            get
            {
                try
                {
                    return _Listestocks;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _Listestocks = value;

                RaisePropertyChanged("Listestocks");
            }
        }

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        /// <value>
        /// The current item.
        /// </value>
        public virtual object MyCurrentItem { get; set; }

        public virtual bool Isblachat { get; set; }

        /// <summary>
        /// Mycloses the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        [Command]
        public void MyClose(object obj)
        {


        }

      

        /// <summary>
        /// Customs the method.
        /// </summary>
        /// <param name="Data">The data.</param>
        private void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                {
                    return;
                }

                if (Data == "MyTitle")
                {

                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
