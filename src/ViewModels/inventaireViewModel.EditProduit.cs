/*
 * Adds grid commands to the inventory view model for editing the selected row. Editrow opens a
 * modal editmultiple dialog for the current item's product and reloads the grid with remplirgrid
 * once that dialog closes. EditProduit opens the current product's detail view in a new tab
 * through the default menu. MytypeGroupeid raises a change notification only when its value
 * actually changes.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.departmentContextDataModel;
using System.Linq.Expressions;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Mvvm.UI;
using Galvalia.Views;
using System.Windows.Controls;

namespace Galvalia.ViewModels
    {
    public partial class inventaireViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.inventaire,long, IdepartmentContextUnitOfWork>
        {
        
        [CommandAttribute]
        public void Editrow(object obj)
        {
            try
            {
                // Editing is allowed only when mydbinit.Istaillecouleur is true, a row is selected
                // and the inventory Entity is not yet validated; otherwise the command returns
                // with no effect.
                if (mydbinit.Istaillecouleur==false) return;
                if (MyCurrentItem == null) return;
                if (Entity.validee == true) return;
                var ed = new editmultiple(Entity.dateouverture, 99, MyCurrentItem.produitid, Entity.inventaireid, true, true, Mysiteid,Entity.dateouverture,0);
                // The handler must be attached before ShowDialog, which blocks until the window
                // closes; attaching it afterwards would miss the Closed event and the grid would
                // not refresh.
                ed.Closed += Editmultiple_Closed;
                ed.ShowDialog();
            }
            catch (Exception ex)
            {

                throw;
            }
        }

        private void Editmultiple_Closed(object sender, EventArgs e)
        {
            try
            {
                remplirgrid();
            }
            catch (Exception EX)
            {

                throw;
            }
        }

        [CommandAttribute]
        public void EditProduit(object obj)
        {
            try
            {
                // Without a selected row there is no product id to open, so nothing happens.
                if (MyCurrentItem == null) return;

                // The primary key selects which product the detail view model loads.
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.None,
                    PrimaryKey = MyCurrentItem.produitid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                var Mytitle = string.Format("Produit {0}", MyCurrentItem.produitid);
                ProduitViewModel vm = ProduitViewModel.Create(null, info, Mytitle, null, 1, false);
                // The tab header shows the product's label, while Mytitle, built from the product
                // id, is passed as the last argument.
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem((new produitView(0){ DataContext = vm }), string.Format("Produit {0}", MyCurrentItem.produit.produitlibelle), Mytitle));




            }
            catch (Exception ex)
            {
                
            }
        }
        public int? MytypeGroupeid
        {
            get
            {
                return mytypeGroupeid;
            }
            set
            {
                // Returning early on an equal value, including null to null, avoids a redundant
                // PropertyChanged notification.
                if (mytypeGroupeid == value) return;
                mytypeGroupeid = value;
                this.RaisePropertyChanged((Expression<Func<inventaireViewModel, int?>>)(x => x.MytypeGroupeid));
            }
        }
    }
    }
