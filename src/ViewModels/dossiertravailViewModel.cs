/*
 * Edit view model for one dossiertravail, built on the DevExpress SingleObjectViewModel. That base
 * loads, tracks and saves the entity through the dossiertravails repository and shows numero as
 * its display name. Create builds it through ViewModelSource, passing the unit-of-work factory,
 * the parameter, docid and mydetccid to the protected constructor. mydetccid is kept until the
 * first save of a new entity, where SaveCore stamps it onto detccid. MyPrint copies the form's My*
 * values onto Entity and hands it to mycalcul for printing.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Properties;
using Microsoft.EntityFrameworkCore;
using System;
using System.Windows;

namespace Galvalia.ViewModels
{
    public class dossiertravailViewModel : SingleObjectViewModel<dossiertravail, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Parent key written to a new entity's detccid in SaveCore; it is zero when the caller
        /// passes none.
        /// </summary>
        public long mydetccid;

        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }

        public string Mynumero { get; set; }
        public string Myemployee { get; set; }
        public string MyProduit { get; set; }
        public string Myclient { get; set; }
        public string Myclienttel { get; set; }
        public string Mymoyen { get; set; }
        public string Mydescription { get; set; }
        public DateTime Mydate { get; set; }
        public DateTime Mydateprevu { get; set; }
        public decimal Myqte { get; set; }
        public System.Windows.WindowState WindowState { get; set; }
        [Command]
        public void Print()
        {
            try
            {

            }
            catch (Exception e)
            {

            }
        }
        [Command]
        public void Getgridtotal(object obj)
        {
            try
            {

            }
            catch (Exception e)
            {

            }
        }
        public static dossiertravailViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long mydetccid = 0)
        {
            return ViewModelSource.Create(() => new dossiertravailViewModel(unitOfWorkFactory, parametre, docid, mydetccid));
        }
        /// <summary>
        /// A null factory falls back to UnitOfWorkSource.GetUnitOfWorkFactory().
        /// </summary>
        protected dossiertravailViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long mydetccid = 0) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.dossiertravails, x => x.numero)
        {
            // This runs before Docid and mydetccid are assigned, so any parameter handling still
            // sees their defaults.
            OnParameterChanged(parametre);
            Docid = docid;
            this.mydetccid = mydetccid;
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Errors raised while the base class switches entities are shown in a message box instead
        /// of propagating.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {

                base.OnEntityChanged();
                if (Entity != null)
                {
                    Repository.HasPrimaryKey(Entity);

                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        protected override bool SaveCore()
        {
            try
            {
                // Only a new entity receives the parent key; an existing one keeps its stored
                // detccid. A failure here is swallowed and the base save still runs.
                if (IsNew())
                {
                    Entity.detccid = mydetccid;
                }

            }
            catch (Exception e)
            {
            }

            return base.SaveCore();
        }

        [Command]
        public void ViewLoaded()
        {
            try
            {


                if (!IsNew())
                {

                    Loadedcommande = true;
                }
            }
            catch (Exception e)
            {


            }
            // Loadedcommande ends up true on every path, whether the entity is new or not.
            Loadedcommande = true;
        }

        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                // A null Entity skips printing entirely. The values are copied into Entity in
                // memory only, and this method never saves them.
                if (Entity != null)
                {
                    Entity.libprod = MyProduit;
                    Entity.libclient = Myclient;
                    Entity.telclient = Myclienttel;
                    Entity.date = Mydate;
                    Entity.dateprevu = Mydateprevu;
                    Entity.qte = Myqte;
                    Entity.suivipar = Myemployee;
                    Entity.moyenlivraison = Mymoyen;
                    Entity.desciption = Mydescription;
                    Entity.numero = Mynumero;
                    mycalcul.PrintMydossiertravail(Entity);

                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }

}
