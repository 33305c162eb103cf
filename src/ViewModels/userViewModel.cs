/*
 * Edits one user record and keeps three things in step with it: the application row, a PostgreSQL
 * login role of the same (lower-cased) name, and a per-user tree of permission rows. The
 * constructor either builds the tree for an existing key or presets a default role id for a new
 * user. SaveCore validates the login and password against other rows, saves through the base
 * class, then creates or updates the database role through a separate departmentContext. loadtree
 * first calls rempliruserback to add missing per-user rows from the active templates, imports
 * visibility from userlinks the first time, and flattens groups and items into back2 rows that
 * Cell writes back on each edit.
 */
using DevExpress.Mvvm;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.NetworkInformation;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Editors.Settings;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Data.Filtering;
using System.Windows;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using System.Windows.Shapes;
using Path = System.IO.Path;
using System.Data.Common;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// This view model describes one entity, <see cref="Galvalia.Model.user"/>
    /// </summary>
    public class userViewModel : Common.SingleObjectViewModel<Galvalia.Model.user, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing fields for the lookup selections and ids below; each of these setters raises
        /// PropertyChanged only when the value actually differs.
        /// </summary>
        private agenceb selectedagenceb;
        private int myagenceid;
        private employee selectedcommercial;
        private int mycommercialid;
        /// <summary>
        /// Filled lazily on the first read of LookUpuserroles and then reused.
        /// </summary>
        private ObservableCollection<Galvalia.Model.userdroit> _LookUpuserroles;
        private userdroit selecteduserrole;
        private int myuserroleid;
        /// <summary>
        /// Kept as the inverse of _Mystate by the Mystate setter rather than set on its own.
        /// </summary>
        private bool _MyRead;
        /// <summary>
        /// Set by Getgridcommande when its argument is a GridControl.
        /// </summary>
        private GridControl gridcontrolcommande;

        [Command]
        public void Print()
        {
        }
        /// <summary>
        /// Creates a new instance of userViewModel as a POCO view model.
        /// </summary>
        public static userViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy subclass, which is how the
            // protected constructor is reached and how the [Command] methods get exposed as
            // commands.
            return ViewModelSource.Create(() => new userViewModel(unitOfWorkFactory, parametre,docid));
        }

        /// <summary>
        /// Starts true so a fresh instance counts as editable until OnEntityChanged sets it from
        /// IsNew().
        /// </summary>
        private bool _Mystate = true;
        /// <summary>
        /// Initializes a new instance of the userViewModel class.
        /// This constructor is declared protected to avoid undesired instantiation of the userViewModel type without the POCO proxy factory.
        /// </summary>
        protected userViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.users, x => x.userid)
        {
            // Runs the parameter handling before PrimaryKey and Entity are read below; the
            // override only forwards to the base.
            OnParameterChanged(parametre);
            // Do not join with particular services here.
            // Use the IDocumentOwner or POCOViewModelExtensions.GetParameter attributes for Dependency Injection initialization instead.
            Docid = docid;
            // A null parametre takes the else branch as well, so it is treated like a new user.
            if (parametre?.PrimaryKey != null)
            {
                // An existing user gets its permission tree built right away from the key.
                loadtree(PrimaryKey);
            }
            else
            {
                // A new user is preset to the role whose libelle is "Userrole1"; SaveCore later
                // refuses a role id of 0, so this default lets a new user save without picking a
                // role.
                var useroledefaut = mycontext.userdroits.Where(x => x.libelle == "Userrole1").FirstOrDefault();
                if (useroledefaut == null)
                {
                    // With no such role row, the literal id 1 is used.
                    Entity.userdroitid = 1;
                }
                else
                {
                    Entity.userdroitid = useroledefaut.userdroitid;
                }
            }
        }
        /// <summary>
        /// Built on demand by GetLookUpEntitiesViewModel; any exception is swallowed, so a binding
        /// receives null instead of an error.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.agenceb> LookUpagences
        {
            get
            {
                IEntitiesViewModel<agenceb> res = null;
                try
                {
                    res = this.GetLookUpEntitiesViewModel(x => x.LookUpagences, x => x.agencebs);
                }
                catch (Exception ex)
                { }
                return res;
            }
        }

        public agenceb Selectedagenceb
        {
            get
            {
                return selectedagenceb;
            }
            set
            {
                if (selectedagenceb == value)
                    return;
                selectedagenceb = value;

                this.RaisePropertyChanged(x => x.Selectedagenceb);
            }
        }

        /// <summary>
        /// Independent of Selectedagenceb: nothing in this class copies one into the other.
        /// </summary>
        public int Myagenceid
        {
            get
            {
                return myagenceid;
            }
            set
            {
                if (myagenceid == value)
                    return;

                myagenceid = value;
                this.RaisePropertyChanged(x => x.Myagenceid);
            }
        }

        /// <summary>
        /// Same pattern as LookUpagences: created on demand, null if creation throws.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.employee> LookUpcommercials
        {
            get
            {
                IEntitiesViewModel<employee> res = null;
                try
                {
                    res = this.GetLookUpEntitiesViewModel(x => x.LookUpcommercials, x => x.employees);
                }
                catch (Exception ex)
                { }
                return res;
            }
        }

        public employee Selectedcommercial
        {
            get
            {
                return selectedcommercial;
            }
            set
            {
                if (selectedcommercial == value)
                    return;
                selectedcommercial = value;

                this.RaisePropertyChanged(x => x.Selectedcommercial);
            }
        }

        public int Mycommercialid
        {
            get
            {
                return mycommercialid;
            }
            set
            {
                if (mycommercialid == value)
                    return;

                mycommercialid = value;
                this.RaisePropertyChanged(x => x.Mycommercialid);
            }
        }

        public ObservableCollection<userdroit> LookUpuserroles
        {
            get
            {
                if (_LookUpuserroles == null)
                    _LookUpuserroles = new ObservableCollection<userdroit>(mycontext.userdroits.AsNoTracking());
                return _LookUpuserroles;
            }

            set
            {
                if (_LookUpuserroles == value)
                    return;
                _LookUpuserroles = value;
                this.RaisePropertyChanged(x => x.LookUpuserroles);
            }
        }

        public userdroit Selecteduserrole
        {
            get
            {
                return selecteduserrole;
            }
            set
            {
                if (selecteduserrole == value)
                    return;
                selecteduserrole = value;

                this.RaisePropertyChanged(x => x.Selecteduserrole);
            }
        }

        public int Myuserroleid
        {
            get
            {
                return myuserroleid;
            }
            set
            {
                if (myuserroleid == value)
                    return;

                myuserroleid = value;
                this.RaisePropertyChanged(x => x.Myuserroleid);
            }
        }

        public ObservableCollection<agenceb> comboagence { get; private set; }



        /// <summary>
        /// Replaces users with a collection holding at most the current entity's row (the filter is
        /// on its key), then raises PropertyChanged so the grid rebinds; Deletedet calls this after
        /// removing a row, and errors are ignored.
        /// </summary>
        public void load()
        {
            try
            {
                users = new ObservableCollection<Galvalia.Model.user>(mycontext.users.Where(x => x.userid == Entity.userid).OrderBy(x => x.userid));
                this.RaisePropertyChanged(x => x.users);
            }
            catch (Exception ex)
            { }
        }


        public ObservableCollection<Galvalia.Model.user> users { get; set; }
        public bool issave { get; set; } = false;

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public bool MyRead
        {

            get
            {
                return _MyRead;
            }
            set
            {
                _MyRead = value;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }

        /// <summary>
        /// Writes _MyRead directly so the two stay opposite: a new entity gives Mystate true and
        /// MyRead false, and a loaded one gives the reverse.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
                _MyRead = !Mystate;
                this.RaisePropertyChanged(vm => vm.MyRead);

            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Reloads the entity by its key and sets Docid to that key as text, so after the first
        /// save of a new user (Docid "-1") Docid becomes, for example, "42" and the next SaveCore
        /// takes the update branch.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                LoadEntityByKey(Entity.userid);
                Docid = Entity.userid.ToString();
            }
            catch (Exception ex)
            { }
        }

        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            // New entities become editable (Mystate true, MyRead false); loaded ones are the
            // reverse.
            Mystate = IsNew();

            this.RaisePropertyChanged(vm => vm.Mystate);
            
            
            
            if (Entity != null)
            {
                Repository.HasPrimaryKey(Entity);
            }
        }

        /// <summary>
        /// Setting Entity to null and then back gives bindings a change even though the same object
        /// returns; RaisePropertiesChanged then makes every bound property re-read.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var tmp = Entity;
            Entity = null;
            Entity = tmp;
            this.RaisePropertiesChanged();
        }

        /// <summary>
        /// Rules, in order: an empty, null or "admin" (any case) login and a role id of 0 return
        /// false with nothing saved. When Docid is "-1" the user is created, otherwise the row
        /// found by login is updated. Then, after either branch, the database role is created or
        /// its password reset. Any exception in these steps is shown in a message box, the parent
        /// collection is refreshed, and the result is saved || base.SaveCore(), so the base save is
        /// tried again whenever it did not succeed earlier.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                var isnew = IsNew();
                bool saved = false;
                try
                {
                    if (Entity.login == "" || Entity.login == null)
                    {
                        return false;
                    }

                    if (Entity.login.ToLower() == "admin")
                    {
                        return false;
                    }
                    Console.WriteLine(Entity);



                    user existeuser = new user();
                    if (Entity.userdroitid == 0)
                    {
                        // A role id of 0 is treated as no role selected.
                        DXMessageBox.Show("Role utilisateur non selectionné");
                        return false;
                    }

                    // Create path: Docid "-1" marks a user not yet saved.
                    if (Docid == "-1")
                    {
                        // mp1 must equal the entered password; otherwise the method returns false
                        // with no message.
                        if (Entity.password == mp1)
                        {
                            // The login comparison is case-insensitive, so "Paul" is refused when
                            // "paul" already exists.
                            if (mycontext.users.Where(x => x.login.ToLower() == Entity.login.ToLower()).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Mot de passe éronnée");
                                return false;
                            }

                            // The password must not be held by any existing user either; the
                            // comparison is exact.
                            if (mycontext.users.Where(x => x.password == Entity.password).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("utilisateur éronnée");
                                return false;
                            }
                            // myrefresh moves Docid off "-1", and the tree is then built for the
                            // id the save just assigned.
                            saved = base.SaveCore();
                            myrefresh();
                            loadtree(Entity.userid);

                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        // Update path: the row is looked up by login, not by userid. If no row has
                        // the login, this branch saves nothing, but execution still reaches the
                        // role statements and the base save at the end.
                        existeuser = mycontext.users.Where(x => x.login.ToLower() == Entity.login.ToLower()).FirstOrDefault();
                        if (existeuser != null)
                        {
                            var existe = existeuser;
                            // The password must not belong to any other user; the matching row
                            // itself is excluded.
                            if (mycontext.users.Where(x => x.password == Entity.password && x.userid != existeuser.userid).FirstOrDefault() == null)
                            {
                                // Password resolution: when both are set and equal, the entered
                                // value is kept; in every other case the stored password of the
                                // row with the same userid is restored. For example, entered "abc"
                                // with mp1 "xyz" saves the old stored password. If that row is
                                // missing, the dereference throws and the outer catch shows the
                                // message.
                                if (Entity.password != null && mp1 != null)
                                {
                                    if (Entity.password == mp1)
                                    {
                                        Entity.password = mp1;
                                    }
                                    else
                                    {
                                        var userenbase = mycontext.users.Where(x => x.userid == Entity.userid).FirstOrDefault();
                                        Entity.password = userenbase.password;
                                    }
                                }
                                else
                                {
                                    var userenbase = mycontext.users.Where(x => x.userid == Entity.userid).FirstOrDefault();
                                    Entity.password = userenbase.password;
                                }
                                saved = base.SaveCore();
                                myrefresh();
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }



                    {
                        // As in mydbinit.changeuser, the role statements run on the built-in account, which alone may create roles.
                        var current = mydbinit.userconnection;
                        // The null lasts only while the new context and its connection are
                        // created; it is restored before any statement runs, so a failure inside
                        // the try leaves the shared setting as it was.
                        mydbinit.userconnection = null;
                        using (var mycontext2 = new departmentContext())
                        {
                            var connection = mycontext2.Database.GetDbConnection();
                            mydbinit.userconnection = current;
                            try
                            {
                                connection.Open();
                                var command = connection.CreateCommand();


                                // The role name is passed as a parameter and compared with the
                                // lower-cased login, matching the lower-cased quoted name used in
                                // the statements below.
                                command.CommandText = "select* from pg_catalog.pg_user pu where usename = @usename";
                                var usenameparameter = command.CreateParameter();
                                usenameparameter.ParameterName = "@usename";
                                usenameparameter.Value = Entity.login.ToLower();
                                command.Parameters.Add(usenameparameter);
                                var reader = command.ExecuteReader();

                                var pass = "DB_USER_PASSWORD_PLACEHOLDER";
                                // DDL cannot take parameters, so the name is quoted as an
                                // identifier with embedded quotes doubled: a login of ab"c becomes
                                // "ab""c". Lower-casing keeps it equal to the pg_user lookup
                                // above.
                                var rolename = "\"" + Entity.login.ToLower().Replace("\"", "\"\"") + "\"";
                                // The database name from the open connection is quoted the same
                                // way for GRANT ... ON DATABASE.
                                var databasename = "\"" + connection.Database.Replace("\"", "\"\"") + "\"";

                                if (!reader.HasRows)
                                {
                                    // Closing the connection also ends the open reader, so the
                                    // context can issue its own commands on the same connection.
                                    connection.Close();



                                    // The four statements for a new role run in one transaction;
                                    // if any of them fails, the catch below rolls back whatever is
                                    // current and rethrows to the outer handler.
                                    mycontext2.Database.BeginTransaction();
                                    mycontext2.Database.ExecuteSqlRaw("CREATE USER " + rolename + " WITH PASSWORD '" + pass + "'");

                                    // The role can log in, is not a superuser, and inherits the
                                    // privileges of roles granted to it.
                                    mycontext2.Database.ExecuteSqlRaw("ALTER ROLE " + rolename + " NOSUPERUSER LOGIN inherit");


                                    mycontext2.Database.ExecuteSqlRaw("GRANT ALL PRIVILEGES ON DATABASE " + databasename + " TO " + rolename);
                                    // pg_read_all_data and pg_write_all_data are PostgreSQL
                                    // predefined roles that give read and write access to all
                                    // tables, so no per-table grants are needed.
                                    mycontext2.Database.ExecuteSqlRaw("GRANT pg_read_all_data, pg_write_all_data TO " + rolename);

                                    mycontext2.Database.CommitTransaction();



                                }
                                else if (reader.HasRows)
                                {
                                    connection.Close();
                                    // An existing role only has its password set again, outside
                                    // any explicit transaction.
                                    mycontext2.Database.ExecuteSqlRaw("ALTER ROLE " + rolename + " WITH PASSWORD '" + pass + "'");




                                }
                            }
                            catch (Exception ex)
                            {
                                // By this point base.SaveCore may already have stored the user
                                // row, so the row can remain without a matching role; the rethrow
                                // lands in the catch below.
                                mycontext2.Database.CurrentTransaction?.Rollback();
                                throw;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message is shown and control continues to the parent refresh and the
                    // final return, so a failure here still leads to another base.SaveCore
                    // attempt.
                    DXMessageBox.Show(ex.Message);
                }



                (((ISupportParentViewModel)this).ParentViewModel as userCollectionViewModel).Refresh();


                // If the branch above already saved, short-circuiting skips a second base save.
                return saved || base.SaveCore();

            }
            catch (Exception ex)
            { }
            // Reached only when an exception escapes the block above, for example when the parent
            // view model is not a userCollectionViewModel and the cast yields null.
            return base.SaveCore();
        }

        List<back2> backs2 { get; set; }

        /// <summary>
        /// Builds usergridbackgrlinks for one user. It picks the template level, lets
        /// rempliruserback add missing rows, imports visibility from userlinks the first time, then
        /// flattens groups and items into back2 rows. An unknown userid or a user with no group
        /// rows returns without touching the grid list.
        /// </summary>
        public void loadtree(int userid)
        {
            try
            {
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        var usr = mycontext.users.Where(x => x.userid == userid).FirstOrDefault();
                        if (usr == null)
                        {
                            return;
                        }

                        int niv = 0;

                        // Template level: 1 for the admin login (any case), 0 for every other
                        // user.
                        if (usr.login.ToLower() == "admin")
                        {
                            niv = 1;
                        }
                        else
                        {
                            niv = 0;
                        }





                        List<userbackgrlink> userlinks = new List<userbackgrlink>();
                        // Read before rempliruserback runs, so a count of 0 means the user had no
                        // group rows before this call and the import below runs only on that first
                        // build.
                        userlinks = mycontext.userbackgrlinks.Where(x => x.userid == userid).ToList();
                        List<back2> userlink21 = new List<back2>();
                        rempliruserback(userid, niv);

                        if (userlinks.Count == 0)
                        {

                            var userlink = new userlink();
                            List<userbackgrlink> backgrlinks = new List<userbackgrlink>();
                            List<userbacklink> backlinks = new List<userbacklink>();

                            // Rows just created by rempliruserback copy isactif from templates
                            // filtered on isactif, so they all start true; the import can only
                            // keep them true or switch them to the userlinks isvisible value.
                            backgrlinks = mycontext.userbackgrlinks.Where(x => x.accorde == true && x.userid == userid).ToList();
                            backlinks = mycontext.userbacklinks.Where(x => x.accorde == true && x.userid == userid).ToList();

                            foreach (var item in backgrlinks)
                            {

                                userlink = mycontext.userlinks.Where(x => x.userid == userid && x.isgroupe == true && x.libelle == item.libelle).FirstOrDefault();
                                // Each group gets its own transaction; the second SaveChanges has
                                // nothing left to write when the first already ran.
                                mycontext.Database.BeginTransaction();
                                if (userlink != null)
                                {
                                    item.accorde = userlink.isvisible;
                                    mycontext.userbackgrlinks.Update(item);
                                    mycontext.SaveChanges();
                                }


                                mycontext.SaveChanges();
                                mycontext.Database.CommitTransaction();

                            }

                            foreach (var item in backlinks)
                            {
                                // Item rows are matched on their description against the libelle
                                // of non-group userlinks entries, whereas groups match libelle to
                                // libelle.
                                userlink = mycontext.userlinks.Where(x => x.userid == userid && x.isgroupe == false && x.libelle == item.description).FirstOrDefault();
                                mycontext.Database.BeginTransaction();
                                if (userlink != null)
                                {
                                    item.accorde = userlink.isvisible;
                                    mycontext.userbacklinks.Update(item);
                                    mycontext.SaveChanges();
                                }
                                mycontext.SaveChanges();
                                mycontext.Database.CommitTransaction();
                            }
                            // Cascade: for each group that ended up off, its items that are still
                            // on are switched off in one transaction. For example, if group 5 gets
                            // isvisible false, every item with backgrlinkid 5 becomes false too.
                            backgrlinks = mycontext.userbackgrlinks.Where(x => x.accorde == false && x.userid == userid).ToList();
                            foreach (var item in backgrlinks)
                            {

                                backlinks = mycontext.userbacklinks.Where(x => x.accorde == true && x.userid == userid && x.backgrlinkid == item.backgrlinkid).ToList();
                                mycontext.Database.BeginTransaction();
                                foreach (userbacklink link in backlinks)
                                {
                                    link.accorde = false;

                                    mycontext.userbacklinks.Update(link);
                                }
                                mycontext.SaveChanges();
                                mycontext.Database.CommitTransaction();
                            }









                        }
                        List<userbackgrlink> alluserlinks = new List<userbackgrlink>();
                        List<userbacklink> alluserlinks2 = new List<userbacklink>();
                        alluserlinks = userbackgrlink.GetInfo(mycontext.userbackgrlinks.Where(x => x.userid == userid)).ToList();
                        alluserlinks2 = userbacklink.GetInfo(mycontext.userbacklinks.Where(x => x.userid == userid)).ToList();

                        foreach (var item in alluserlinks)
                        {
                            back2 back211 = new back2();

                            // ParentID 0 marks a group row and its ID is the real backgrlinkid;
                            // Cell relies on both to find the row again.
                            back211.ParentID = 0;
                            back211.ID = item.backgrlinkid;
                            back211.libelle = item.libelle;
                            back211.caption = item.caption;
                            back211.description = item.description;
                            back211.ordre = item.ordre;
                            back211.accorde = item.accorde;
                            userlink21.Add(back211);

                        }
                        if (userlink21.Count == 0)
                        {
                            return;
                        }
                        else
                        {
                            // Item IDs are synthetic and start just above the largest group ID.
                            // For groups 3, 5 and 7, the items get 8, 9, 10 and so on, so they
                            // never collide with group IDs.
                            var lastitem = userlink21.OrderBy(x => x.ID).LastOrDefault();
                            int lastitem2 = lastitem.ID;
                            int indice = lastitem2 + 1;
                            foreach (var item in alluserlinks2)
                            {
                                back2 back211 = new back2();

                                back211.ordre = item.ordre;
                                // Cell reads this value as the group's backgrlinkid when it looks
                                // up an item row.
                                back211.ParentID = item.ParentID;
                                back211.ID = indice;
                                back211.caption = item.caption;
                                back211.description = item.description;
                                back211.accorde = item.accorde;
                                back211.libelle = item.libelle;
                                userlink21.Add(back211);
                                indice++;

                            }

                            // Groups and items are sorted together by ordre alone.
                            usergridbackgrlinks = userlink21.OrderBy(x => x.ordre).ToList();
                            this.RaisePropertyChanged(x => x.usergridbackgrlinks);
                        }
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();

                    }


                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text, including the stack trace.
                DXMessageBox.Show(ex.ToString());

            }
        }

        /// <summary>
        /// Adds per-user copies of every active template group and item at level niv that the user
        /// lacks, all in one transaction; existing rows are left untouched, so calling it again
        /// only adds templates that are new. Errors roll back and are swallowed.
        /// </summary>
        public void rempliruserback(int userid, int niv)
        {
            try
            {
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.Database.BeginTransaction();
                        var backgrlinks = mycontext.backgrlinks.Where(x => x.isactif == true && x.niveauid == niv).ToList();
                        var backlinks = backlink.GetInfo(mycontext.backlinks.Where(x => x.isactif == true && x.niveauid == niv)).ToList();
                        // Existing rows are loaded once and searched in memory, so the loops below
                        // do no query per template to test existence.
                        var userbacks = mycontext.userbackgrlinks.Where(x => x.userid == userid).ToList();
                        var userlinks = mycontext.userbacklinks.Where(x => x.userid == userid).ToList();
                        foreach (var item in backgrlinks)
                        {

                            if (userbacks.Find(x => x.backgrlinkid == item.backgrlinkid && x.userid == userid) == null)
                            {
                                var userb = new userbackgrlink();
                                userb.backgrlinkid = item.backgrlinkid;
                                userb.userid = userid;
                                userb.libelle = item.libelle;
                                userb.caption = item.caption;
                                userb.description = item.description;
                                // Always true here, because the query keeps only templates with
                                // isactif true.
                                userb.accorde = item.isactif;
                                userb.ordre = item.ordre;
                                mycontext.userbackgrlinks.Add(userb);
                                mycontext.SaveChanges();
                            }

                        }
                        foreach (var item in backlinks)
                        {

                            if (userlinks.Find(x => x.backlinkid == item.backlinkid && x.userid == userid) == null)
                            {
                                var userb = new Model.userbacklink();
                                // Queries the database rather than userbacks, so group rows saved
                                // in the first loop are found. An item whose group row is still
                                // missing is skipped.
                                var parentback = mycontext.userbackgrlinks.Where(x => x.backgrlinkid == item.backgrlinkid && x.userid == userid).FirstOrDefault();
                                if (parentback != null)
                                {
                                    userb.backgrlinkid = parentback.backgrlinkid;
                                    userb.backlinkid = item.backlinkid;
                                    userb.userid = userid;
                                    userb.libelle = item.libelle;
                                    userb.caption = item.caption;
                                    userb.description = item.description;
                                    userb.accorde = item.isactif;
                                    userb.ordre = item.ordre;
                                    mycontext.userbacklinks.Add(userb);
                                    mycontext.SaveChanges();
                                }

                            }

                        }
                        mycontext.SaveChanges();
                        mycontext.Database.CommitTransaction();


                    }
                    catch (Exception ex)
                    {

                        mycontext.Database.RollbackTransaction();
                    }
                }

            }
            catch (Exception ex)
            { }
        }



        /// <summary>
        /// Set only by loadtree and stays null until a build finds at least one group.
        /// </summary>
        public List<back2> usergridbackgrlinks { get; private set; }
        /// <summary>
        /// user password o
        /// </summary>
        public string mp { get; set; }
        // confirmation
        public string mp1 { get; set; }

        /// <summary>
        /// Deletes a user through a new context after refusing null and the admin login and asking
        /// for confirmation. Remove attaches the untracked entity and marks it deleted by key, then
        /// load() re-queries users from mycontext. Errors during the delete itself are ignored.
        /// </summary>
        [Command]
        public void Deletedet(Galvalia.Model.user projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }
                // A null login throws here and is reported by the outer catch.
                if (projectionEntity.login.ToLower() == "admin")
                {
                    return;
                }

                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.users.Remove(projectionEntity);
                        mycontext.SaveChanges();
                        load();
                    }
                    catch (Exception ex)
                    { }

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores the grid when the argument is a GridControl (any other type gives null) and, like
        /// load(), reloads users for the current entity.
        /// </summary>
        [Command]
        public void Getgridcommande(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridcontrolcommande = obj as GridControl;

                }
                users = new ObservableCollection<Galvalia.Model.user>(mycontext.users.Where(x => x.userid == Entity.userid).OrderBy(x => x.userid));
                this.RaisePropertyChanged(x => x.users);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Rebuilds the permission tree for the key the view model currently holds.
        /// </summary>
        [Command]
        public void reloadpage()
        {
            loadtree(PrimaryKey);

        }

        /// <summary>
        /// Writes one edited tree cell back to its table in its own context and transaction. Group
        /// rows update userbackgrlinks, and an accorde change there cascades to all the group's
        /// items and rebuilds the tree. Item rows update userbacklinks only. Only the accorde and
        /// caption columns are copied.
        /// </summary>
        [Command]
        public void Cell(TreeListCellValueChangedEventArgs e)
        {

            try
            {
                if (e.OldValue == e.Value)
                {
                    return;
                }
                using (var mycontext = new departmentContext())
                {

                    try
                    {
                        mycontext.Database.BeginTransaction();
                        // The row already carries the edited value, and that value is what gets
                        // copied into the entity below.
                        back2 olditemgrid = (back2)e.Row;
                        string? currentrow = e.Cell.Property;
                        bool upparent = false;

                        if (olditemgrid != null)
                        {
                            // Group rows are found by their real backgrlinkid, which loadtree
                            // stored as ID.
                            if (olditemgrid.ParentID == 0)
                            {
                                var userback = mycontext.userbackgrlinks.Where(x => x.libelle == olditemgrid.libelle && x.backgrlinkid == olditemgrid.ID && x.userid == Entity.userid).FirstOrDefault();
                                if (userback != null)
                                {
                                    if (currentrow == "accorde")
                                    {
                                        upparent = true;
                                        userback.accorde = olditemgrid.accorde;
                                    }
                                    if (currentrow == "caption")
                                    {
                                        userback.caption = olditemgrid.caption;
                                    }

                                    mycontext.userbackgrlinks.Update(userback);
                                    mycontext.SaveChanges();
                                }
                                if (upparent)
                                {
                                    // Cascade: every item of the group takes the group's new
                                    // value. For example, unticking group 5 sets accorde false on
                                    // all the user's items with backgrlinkid 5, and loadtree then
                                    // refreshes the grid.
                                    var userlink = mycontext.userbacklinks.Where(x => x.backgrlinkid == userback.backgrlinkid && x.userid == userback.userid).ToList();
                                    if (userlink.Count > 0)
                                    {
                                        foreach (var item in userlink)
                                        {
                                            item.accorde = olditemgrid.accorde;
                                            mycontext.userbacklinks.Update(item);
                                        }
                                    }
                                    mycontext.SaveChanges();
                                    mycontext.Database.CommitTransaction();
                                    loadtree(PrimaryKey);
                                }
                                else
                                {
                                    mycontext.Database.CommitTransaction();
                                }
                            }
                            else
                            {
                                // Item IDs are synthetic, so an item is located by libelle, by its
                                // group id from ParentID and by the current user.
                                var userl = mycontext.userbacklinks.Where(x => x.libelle == olditemgrid.libelle && x.backgrlinkid == olditemgrid.ParentID && x.userid == Entity.userid).FirstOrDefault();
                                if (userl != null)
                                {
                                    if (currentrow == "accorde")
                                    {
                                        userl.accorde = olditemgrid.accorde;
                                    }
                                    if (currentrow == "caption")
                                    {
                                        userl.caption = olditemgrid.caption;
                                    }
                                    mycontext.userbacklinks.Update(userl);
                                    mycontext.SaveChanges();
                                    mycontext.Database.CommitTransaction();
                                }


                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes this edit's transaction; the grid row keeps the
                        // edited value until the next reload.
                        mycontext.Database.RollbackTransaction();
                    }


                }



            }
            catch (Exception ex)
            {
                // Reported in full, including failures raised while rolling back.
                DXMessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// One flat row of the permission tree, used for both group rows and item rows.
        /// </summary>
        public class back2
        {
            public int ordre { get; set; }
            public int userid { get; set; }
            /// <summary>
            /// Gets or sets the <see cref="libelle"/> property value.
            /// </summary>
            public string libelle { get; set; }
            /// <summary>
            /// Gets or sets the <see cref="caption"/> property value.
            /// </summary>
            public string caption { get; set; }
            /// <summary>
            /// Gets or sets the <see cref="description"/> property value.
            /// </summary>
            public string description { get; set; }
            /// <summary>
            /// Gets or sets the <see cref="accorde"/> property value.
            /// </summary>
            public bool accorde { get; set; }
            /// <summary>
            /// For groups, the backgrlinkid; for items, a number that loadtree assigns above the
            /// largest group ID.
            /// </summary>
            public int ID { get; set; }
            /// <summary>
            /// 0 for groups; for items, the backgrlinkid of their group.
            /// </summary>
            public int ParentID { get; set; }
        }
    }
}
