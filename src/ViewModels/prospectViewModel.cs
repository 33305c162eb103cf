/*
 * Edits a single prospect through DevExpress's SingleObjectViewModel, keyed by prospectid with
 * libelle as the title. SaveCore checks that libelle is filled in, sets the creation date and code
 * on new rows and rejects duplicate names before the base save; SaveNew and SaveClose build on it.
 * Confirmer turns the prospect into a client in a separate context, marks the prospect confirmed,
 * reloads and opens the client editor in a modal window. Myemployeeid mirrors Entity.employeeid
 * for binding and is filled from the entity in OnEntityChanged.
 */
using System;
using System.Data;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels;

public class prospectViewModel : SingleObjectViewModel<prospect, long, IdepartmentContextUnitOfWork>
{
    public bool Loaded { get; set; }
    /// <summary>
    /// Built through ViewModelSource so the [Command] methods become bindable commands.
    /// </summary>
    public static prospectViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null,  string docid = null)
    {
        return ViewModelSource.Create(() => new prospectViewModel(unitOfWorkFactory, parametre, docid));
    }

    /// <summary>
    /// Reset to !IsNew() whenever the entity changes, so it is false for an unsaved prospect;
    /// SaveCore then runs the exact-name duplicate check.
    /// </summary>
    bool _Mystate = true;
    int? myemployeeid;
   

    public prospectViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null)
        : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
              x => x.prospects,
              x => x.libelle)
    {
        // The init info carries the primary key and unit-of-work policy that decide which prospect
        // loads.
        OnParameterChanged(parametre);
        Docid = docid;
    }
    [Command]
    public void Confirmer(object arg)
    {
        try
        {
            // && binds tighter than ||, so this returns for an unsaved prospect or for one already
            // confirmed.
            if (IsNew() || Entity != null && Entity.confirme == true)
                return;
            if (DXMessageBox.Show("Confirmation", "Voulez vous transformez en Client", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            long myid = 0;
            using (var context = new departmentContext())
            {
                try
                {

                    // If a client already links to this prospect, its id is reused; no client is
                    // created and the confirmed flag is not written in that branch.
                    var vw = context.clients.Where(x => x.prospectid == Entity.prospectid).FirstOrDefault();
                    if (vw != null)
                    {
                        myid = vw.clientid;
                    }
                    else
                    {

                        var myclientid = client.GetCode(context.clients, null, 0);
                        // Add returns an EntityEntry; after SaveChanges, res1.Entity holds the
                        // generated clientid. Contact fields are copied, and adresse goes into
                        // adressefacturation.
                        var res1 = context.clients.Add(new client
                        {
                            clientcode = myclientid,
                            nom = Entity.libelle,
                            prospectid = Entity.prospectid,
                            adressefacturation = Entity.adresse,
                            tel =Entity.tel,
                            tel2 = Entity.tel2,
                            fax = Entity.fax,
                            email = Entity.email,
                            employeeid = Entity.employeeid
                        });
                        context.SaveChanges();
                        if (res1 != null)
                        {
                            myid = res1.Entity.clientid;
                        }
                        // Re-reads the prospect in this context so the flag is written there.
                        // Setting the state to Modified marks every column for update.
                        var pros = context.prospects.Where(x => x.prospectid == Entity.prospectid).FirstOrDefault();
                        if (pros != null)
                        {
                            pros.confirme = true;
                            context.prospects.Attach(pros);
                            context.Entry(pros).State = EntityState.Modified;
                            context.SaveChanges();

                        }
                    }                    

                }


                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);

                }             

            }


            // Reload brings back the confirmed flag written by the separate context above. Any
            // error inside the conversion is shown; if it comes before the client is saved, myid
            // stays 0 and no client window opens.
            Reload();
            // myid is positive only when an existing client was found or a new one was saved.
            if (myid > 0)
            {
                var init = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, PrimaryKey = myid };
                var documentType = string.Format("client {0}", myid);
                var detailViewModel = clientViewModel.Create(null, init, documentType);
                detailViewModel.ParentViewModel = this;
                    // ShowDialog blocks until the maximized client window is closed.
                    Window wv = new Window();
                    wv.DataContext = detailViewModel;
                    Galvalia.Views.clientView detail = new Galvalia.Views.clientView( 2);
                    detail.DataContext = detailViewModel;
                    wv.Content = detail;
                    wv.WindowState = WindowState.Maximized;
                    wv.Title = string.Format("CLient {0}", Entity.libelle);
                    wv.ShowDialog();
            }
          

        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Signals a non-new save with the current entity, then reloads it by key. If Entity is null,
    /// the exception is swallowed.
    /// </summary>
    public void myrefresh()
    {
        try
        {
            OnEntitySaved(Entity.prospectid, Entity, false);
            LoadEntityByKey(Entity.prospectid);

           
        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// Only "prospect" is handled. It closes this editor, removes any tab with id "prospectViewNew"
    /// and opens a blank one under that id. A null arg throws on ToString and is caught.
    /// </summary>
    public void CreateDocument(object arg)
    {
        try
        {
            var documentType = "familleViewNew";
            var init = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual };
            documentType = arg.ToString() + "View";
            switch (arg)
            {
                case "prospect":
                    documentType = "prospectViewNew";
                    MyClose();
                    var detailViewModel1 = Create(null, init, documentType);
                    detailViewModel1.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.RemoveByid(documentType);
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.prospectView { DataContext = detailViewModel1 }, "Nouveau prospect", documentType));
                    break;
            }
        }
        catch (Exception ex)
        {
        }
    }
    [Command]
    public void SaveNew()
    {
        try
        {
            if (SaveCore())
            {
                CreateDocument("prospect");
            }

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public int? Myemployeeid
    {
        get
        {
            return myemployeeid;
        }
        set
        {
            // Equal values are ignored. Other values are written through to Entity.employeeid, so
            // Entity must be set by then.
            if (myemployeeid == value)
            {
                return;
            }
            myemployeeid = value;
            this.RaisePropertyChanged(x => x.Myemployeeid);
            Entity.employeeid  = Myemployeeid ;

        }
    }
    [Command]
    public void SaveClose()
    {
        try
        {
            if (SaveCore())
            {
                MyClose();
            }

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }

    }
    public ICommand RemplirafixerCommand { get; private set; }
    public bool Mystate
    {
        get
        {
            return _Mystate;
        }
        set
        {
            _Mystate = value;
            this.RaisePropertyChanged(vm => vm.Mystate);
        }
    }

    protected override void OnEntityChanged()
    {        
        try
        {
            base.OnEntityChanged();
            // A saved prospect gets Mystate true. Myemployeeid is copied only when the entity has
            // a key, so a new prospect keeps whatever value it held before.
            Mystate = !IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {

                Myemployeeid = Entity.employeeid;
                this.RaisePropertyChanged(vm => vm.Myemployeeid);
               

            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }

    }

    /// <summary>
    /// Employee lookup collection backing the employee selector.
    /// </summary>
    public IEntitiesViewModel<employee> Lookupemployees { get { return GetLookUpEntitiesViewModel(x => x.Lookupemployees, x => x.employees); } }
    protected override void OnParameterChanged(object parameter)
    {
        base.OnParameterChanged(parameter);
       
    }

    protected override void OnEntitySaved(long primaryKey, prospect entity, bool isNewEntity)
    {
      
        base.OnEntitySaved(primaryKey, entity, isNewEntity);
    }
    [Command]
    public void ViewLoaded(object obj)
    {
        Loaded = true;
    }
    [Command]
    public void ViewClose(object obj)
    {
        OnDestroy();
        Close();
    }
    protected override void OnClosing(CloseAllMessage message)
    {
        base.OnClosing(message);
    }

    protected override bool SaveCore()
    {
        try
        {
            if (string.IsNullOrEmpty(Entity.libelle))
            {
                DXMessageBox.Show("Attention", "Désignation obligatoire");
                return false;
            }
            if (IsNew())
            {
                Entity.datecreation = DateTime.Now;
                // The code is computed from an untracked query over existing prospects before the
                // new row is saved.
                Entity.prospectcode = prospect.GetCode(mycontext.prospects.AsNoTracking());
                if (!Mystate)
                {
                    var vw = mydbinit.mycontext.prospects.AsNoTracking().Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    if (vw != null)
                    {
                        DXMessageBox.Show("Attention", "prospect existe déja");
                        return false;
                    }
                }
            }
            else
            {
                var vw = mycontext.prospects.AsNoTracking().Where(x => x.prospectid != Entity.prospectid && x.libelle.ToLower() == Entity.libelle.ToLower()).FirstOrDefault();
                if (vw != null)
                {
                    DXMessageBox.Show("Attention", "Désignation existe déja");
                    return false;
                }
            }
            // base.SaveCore writes through the unit of work; its failure is passed on as false.
            if (base.SaveCore() == false)
            {
                return false;
            }

        }
        catch (Exception ex)
        {
            // Any exception is shown and counted as failure, so SaveNew and SaveClose stop.
            DXMessageBox.Show(ex.Message);
            return false;
        }
        return true;
    }

   

    protected override void RefreshLookUpCollections(bool raisePropertyChanged)
    {
        base.RefreshLookUpCollections(raisePropertyChanged);
    }
    


}
