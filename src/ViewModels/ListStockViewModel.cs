/*
 * Lists stock rows in a DevExpress collection view model, loading stocks through the unit of work
 * and shaping each row with Model.stock.GetstockInfo. A saved masterview layout chosen through
 * Myviewid decides which grid columns to show: the constructor picks the default layout, else the
 * standard one. Getvisiblecolumn turns that layout's visible details into Syncfusion columns. The
 * view hands its grid to Getgrid. The first call only records the grid. Later calls refresh, and
 * from then on each Myviewid change also sends a "Myviewrefrech" message. A lazily created
 * departmentContext serves the layout lookups and GetstockInfo.
 */
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.ViewModel;
using System.Collections.Generic;
using System.Linq;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Common;
using System.Runtime.CompilerServices;


namespace Galvalia.ViewModels
{
    public class ListStockViewModel : CollectionViewModel<stock, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Created on first read of mycontext and reused for every later lookup on this instance.
        /// </summary>
        private departmentContext _context;
        private int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        private List<GridColumn> _visiblecolumns;
        public static ListStockViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {

            return ViewModelSource.Create(() => new ListStockViewModel(unitOfWorkFactory));
        }
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
        }

        bool refrechcolumns = true;
        /// <summary>
        /// Stays true until Getgrid first runs, so the constructor's Myviewid assignment sends no
        /// refresh message.
        /// </summary>
        bool _is_first = true;

        protected ListStockViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                x => x.stocks,
                query => Model.stock.GetstockInfo(query))
        {
            // Lookupviews returns null when loading fails, hence the null-conditional; if neither
            // a default nor a standard view exists, Myviewid keeps 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
        }
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                // Both flags must allow it: _is_first becomes false only after the first Getgrid,
                // so only later view changes broadcast the message.
                if (_is_first == false && refrechcolumns == true)
                {
                    Messenger.Default.Send("Myviewrefrech");

                }

            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Each read reloads the "ListStockView" layouts from mycontext instead of returning the
        /// stored field, so callers should not read it in tight loops.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {

                try
                {


                    _view = mydbinit.GetListMasterview("ListStockView", mycontext);
                    return _view;


                }
                catch (Exception ex)
                {


                }

                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Setting it raises no change notification, so bindings pick up a new list only when they
        /// read it again.
        /// </summary>
        public List<GridColumn> VisibleColumns
        {
            get { return _visiblecolumns; }
            set
            {
                _visiblecolumns = value;

            }
        }
        /// <summary>
        /// Uses the layout selected by the current Myviewid and returns an empty list when that
        /// layout is missing or the load throws.
        /// </summary>
        private List<GridColumn> Getvisiblecolumn()
        {
            List<GridColumn> dd = new List<GridColumn>();

            try
            {
                var vue = mydbinit.GetMasterview("ListStockView", Myviewid, mycontext);

                if (vue != null)
                {

                    // List order sets column order, so details are sorted by ordree after hidden
                    // ones are dropped.
                    foreach (var item in vue.Mymasterviewdet.Where(x => x.visible == true).OrderBy(x => x.ordree).ToList())
                    {
                        // Decimal columns show 3 decimals with "." and a space group separator,
                        // right-aligned; 1234.5 displays as "1 234.500".
                        if (item.coltype == "System.Decimal")
                        {
                            dd.Add(new GridNumericColumn()
                            {
                                HeaderText = item.caption,
                                MappingName = item.libelle,
                                NumberDecimalDigits = 3,NumberDecimalSeparator=".",NumberGroupSeparator=" ",
                                TextAlignment = System.Windows.TextAlignment.Right
                            });

                        }
                        else
                        {

                            // Every other coltype falls back to a plain text column bound by
                            // libelle.
                            dd.Add(new GridTextColumn()
                            {
                                HeaderText = item.caption,
                                MappingName = item.libelle,
                            });
                        }
                    }

                }
            }
            catch (Exception ex)
            {

            }
            return dd;
        }

        public SfDataGrid grid_detail { get; set; }
        /// <summary>
        /// Called with the view's grid each time it is supplied; any exception is shown in a
        /// message box instead of propagating.
        /// </summary>
        [Command]
        public void Getgrid(SfDataGrid grid)
        {
            try
            {

                grid_detail = grid;
                if (_is_first == false)
                {
                    Refresh();
                   
                }
                // Cleared after the check so that only the first call skips Refresh.
                _is_first = false;
            }
            catch (Exception ss)
            {

                MessageBox.Show(ss.Message);
            }
        }

        [Command]
        public void CloseStock()
        {
            // Signals the default caisse view model with "CloseStock" before this view closes.
            caisseViewModel.DefaultCaisse.RefreshCaisse("CloseStock");
            Close();
        }
        /// <summary>
        /// Value fields are qtestock times a price, each rounded to 6 places first: qtestock 2.5
        /// and pamp 4.1234567 give 2.5 × 4.123457 = 10.3086425 for valeurstockht; valeurstockttc is
        /// only rounded.
        /// </summary>
        public IQueryable<Model.stock> GetstockInfo(IQueryable<Model.stock> query)
        {
            // The produit on each row is matched from this product query by produitid, while the
            // prices in the products come from x.produit.
            var myprod = Model.produit.GetProduitInfo(mycontext.produits, false);
            return query.Select(x => new Model.stock
            {
                stockid = x.stockid,
                produitid = x.produitid,
                produit = myprod.Where(p => p.produitid == x.produitid).FirstOrDefault(),
                siteid = x.siteid,
                site = x.site,
                pamp = x.pamp,
                qtestock = x.qtestock,
                stockvirtuel=x.stockvirtuel,
                stockreserve=x.stockreserve,
                valeurstockht = Math.Round(x.qtestock, 6) * Math.Round(x.pamp, 6),
                valeurstockttc = Math.Round(x.valeurstockttc, 6),
                valeurachatht = Math.Round(x.qtestock, 6) * Math.Round(x.produit.ht_achat, 6),
                valeurachatttc = Math.Round(x.qtestock, 6) * Math.Round(x.produit.ttc_achat, 6),
                valeurventeht = Math.Round(x.qtestock, 6) * Math.Round(x.produit.ht_vente,6),
                valeurventettc = Math.Round(x.qtestock, 6) * Math.Round(x.produit.ttc_vente,6)

            });
        }
    }
}
