/*
 * Moves the selected detail row one place down in the bound list and saves the new row order to
 * the matching detail table. MoveRowDown shifts the item inside Listedets and then calls Rorder.
 * Rorder numbers every row of Listedets in its current list order, updates the ordre column in one
 * transaction, and then calls remplir_griddet. After that, the grid selection and focus are set to
 * the moved row's new index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.DataAnnotations;
using Microsoft.EntityFrameworkCore;


namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        public virtual DateTime? dlc { get; set; }
        public virtual DateTime? dateproduction { get; set; }
        public string Mylot
        {
            get
            {
                return mylot;
            }

            set
            {
                if (mylot != value)
                {

                    mylot = value;
                }
                // Change notification is sent on every assignment, even when the stored value
                // stays the same.
                RaisePropertyChanged("Mylot");
            }
        }
        

        [Command]
        public void MoveRowDown(object obj)
        {
            try
            {

            if (MyCurrentItem == null)
                return;

            // Listedets is used through dynamic, so IndexOf and Move are resolved at run time
            // against whatever collection it holds.
            dynamic listtmp = Listedets;
            var idx = listtmp.IndexOf(MyCurrentItem);

            // An index of -1 means the current item is not in the list, and the last index has no
            // row below it. Both cases leave the list unchanged.
            if (idx < 0 || idx >= Listedets.Count - 1)
            {
                return; // can't move row down if it's the last one
            }



            dynamic NewIndex = idx + 1;
            listtmp.Move(idx, idx + 1);


            // The new list order is saved before the grid selection is touched.
            Rorder(MyCurrentItem);
            griddet.UnselectAll();

              // The new list index is used directly as the focused row handle and as the argument
              // to SelectItem.
              dynamic focInd = griddet.View;
            focInd.FocusedRowHandle = NewIndex;
            griddet.SelectItem(NewIndex);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Rorder(object arr)
            {
            try
            {

                if (!Listedets.Any())
                    return;

                string mytable = "";
                string mykey = "";
                // Mytypeid chooses the detail table and its key column. An id outside 0 to 6
                // leaves both names empty.
                switch (Mytypeid)
                {

                    case 0:
                        {
                            //devis

                            mytable = "detcdeviss";
                            mykey = "detcdevisid";
                            break;
                        }
                    case 1:
                        {
                            //commande
                            mytable = "detccs";
                            mykey = "detccid";
                            break;
                        }
                    case 2:
                        {
                            //BL
                            mytable = "detcbls";
                            mykey = "detcblid";
                            break;
                        }
                    case 3:
                        {
                            //Facture
                            mytable = "detcfactures";
                            mykey = "detcfactureid";
                            break;
                        }
                    case 5:
                        {
                            //BR

                            mytable = "detcbrs";
                            mykey = "detcbrid";
                            break;
                        }
                     case 6:
                        {
                            //avoir 

                            mytable = "detcavoirs";
                            mykey = "detcavoirid";
                            break;
                        }
                    case 4:
                        {
                            //tickets
                            mytable = "detctickets";
                            mykey = "detcticketid";
                            break;
                        }
                }

                using (departmentContext cnd = new departmentContext())
                {
                    try
                    {
                        // Rows are numbered from the list count downward. With 3 rows, the first
                        // gets ordre 3, the second 2 and the last 1.
                        int maxO = Listedets.Count;
                        cnd.Database.BeginTransaction();
                        foreach (var ite in Listedets)
                        {
                            // Table and column names are built into the SQL text. The order value
                            // and key go in the {0} and {1} placeholders, which EF Core sends as
                            // parameters.
                            cnd.Database.ExecuteSqlRaw("update " + mytable + " set ordre={0} where " + mykey + "={1} ", maxO, getmyvaluelong(ite, mykey));
                            maxO = maxO - 1;
                        }

                        cnd.Database.CommitTransaction();
                    }
                    catch (Exception x)
                    {
                        // A failed update rolls back the whole renumbering without showing the
                        // error, and the grid is still refilled afterward.
                        cnd.Database.RollbackTransaction();
                    }
                }


                remplir_griddet();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        public virtual string TileEdit { get; set; }


        public DelegateCommand<object> SavedetCommand { get; private set; }
        public bool Nochange { get; set; }

    }
}
