/*
 * Adds supplier and client selection to clonageViewModel. cell fills lstfrsclt with id and name
 * pairs taken from either fournisseurs or clients, depending on the combo value. EditValueChanged
 * reruns gridSelectionChanged over griddoc's current selection whenever a checkbox changes.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia.ViewModels

{
    public partial class clonageViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared id and name shape, so suppliers and clients can live in one list.
        /// </summary>
        public class cltfrs
        {
            public long id { get; set; }
            public string nom { get; set; }
        }

        public bool Ischecked
        {
            get { return _Ischecked; }
            // Setting it raises no change notification.
            set { _Ischecked = value; }
        }
        [Command]
        public void EditValueChanged(CheckEdit e)
        {

            // The CheckEdit argument is ignored; the selection is reread from the grid.
            gridSelectionChanged(griddoc.SelectedItems);
             
        }
        [Command]
        public void cell(EditValueChangedEventArgs e)
        {
            try
            {


                using (departmentContext context = new departmentContext())
                {
                    // A null NewValue throws here, before lstfrsclt is replaced, so the catch
                    // leaves the old list in place. Only the exact text Achat selects suppliers;
                    // any other value selects clients.
                    string namfrs = e.NewValue.ToString();
                    comboAVitem = namfrs;
                    lstfrsclt = new ObservableCollection<cltfrs>();
                    if (namfrs == "Achat")
                    {
                        foreach (var item in context.fournisseurs.ToList())
                        {
                            var fre = new cltfrs();
                            fre.id = item.fournisseurid;
                            fre.nom = item.nom;
                            lstfrsclt.Add(fre);
                        }
                    }
                    else
                    {
                        foreach (var item in context.clients.ToList())
                        {
                            var fre = new cltfrs();
                            fre.id = item.clientid;
                            fre.nom = item.nom;
                            lstfrsclt.Add(fre);
                        }
                    }
                    RaisePropertiesChanged("lstfrsclt");
                }
            }
            catch (Exception ex)
            {
            }

        }
    }

}
