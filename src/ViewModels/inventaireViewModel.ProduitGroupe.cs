/*
 * Adds product-grouping state to the inventory view model: a bindable collection of groups, the
 * chosen group type and the chosen group. Choosing a type passes its libelle to RemplirGroupe.
 * Choosing a group tells bindings to re-read LookUpproduits, so the group selection feeds the
 * product lookup.
 */
using System;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;

namespace Galvalia.ViewModels;

public partial class inventaireViewModel : SingleObjectViewModel<inventaire, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
{
    public bool IsGroup { get; set; }
    public int TypefilterIndex { get; set; }
    public ObservableCollection<mygroupeproduit> ProduitGroupe
    {
        get
        {
            try
            {
                return _produitGroupe;
            }
            catch (Exception)
            {
                return null;
            }
        }
        set
        {
            _produitGroupe = value;

            // Assigning a new collection notifies bindings so lists bound to ProduitGroupe swap to
            // it.
            this.RaisePropertyChanged(x => x.ProduitGroupe);
        }
    }



    #region properties

    public mylistGroup SelectedTypeGroupe
    {
        get
        {
            return mySelectedTypeGroupe;
        }
        set
        {

            // An equal value returns early, so reselecting the same type does not run
            // RemplirGroupe again.
            if (mySelectedTypeGroupe == value)
                return;

            mySelectedTypeGroupe = value;

            // A null type is stored but triggers no refill.
            if (mySelectedTypeGroupe != null)
            {
                RemplirGroupe(mySelectedTypeGroupe.libelle);
            }
        }
    }

    public mygroupeproduit SelectedGroupe
    {
        get
        {
            return mySelectedGroupe;
        }
        set
        {

            if (mySelectedGroupe == value)
                return;

            mySelectedGroupe = value;

            // LookUpproduits is re-announced on every group change, after the new group is already
            // stored, so its bindings read it with that group in place.
            this.RaisePropertyChanged(x => x.LookUpproduits);

            this.RaisePropertyChanged(x => x.SelectedGroupe);

        }
    }

    #endregion
}
