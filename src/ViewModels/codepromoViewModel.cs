/*
 * Edits one promo-code record (codepromo) through DevExpress's SingleObjectViewModel, mirroring
 * its fields into bindable properties whose setters write each change back into Entity.
 * OnEntityChanged copies the entity's values into those properties and calls EditOrder. Once
 * ViewLoaded has run and the record is not new, EditOrder shows the detail section for non-public
 * promos and fills it a single time through remplir_grid2. remplir_grid2 reads the promo's
 * detcodepromo rows and sorts their ids into four selections: sous-familles, familles, groupes and
 * sites. Valider rewrites the detail rows of one such category in a transaction, and SaveCore
 * checks the label and the period before saving.
 */
#nullable enable

namespace Galvalia.ViewModels
{
    using Galvalia.Common;
    using Galvalia.departmentContextDataModel;
    using Galvalia.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Net.Http;
    using DevExpress.Mvvm.DataModel;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.POCO;
    using System.Resources;
    using System.Net.NetworkInformation;
    using Microsoft.EntityFrameworkCore;
    using DevExpress.Mvvm.ViewModel;

    /// <summary>
    /// The base class loads and saves a single codepromo keyed by an int through the department
    /// unit of work. Entity, IsNew, Repository and SaveCore come from it.
    /// </summary>
    public class codepromoViewModel : SingleObjectViewModel<codepromo, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing field for mycontext. That context is shared by the lookup getters,
        /// remplir_grid2, LookUpdetcodepromo and SaveCore's uniqueness queries, while each Valider
        /// run opens and disposes its own context.
        /// </summary>
        private departmentContext _context;

        /// <summary>
        /// Creates a departmentContext on first read and reuses it afterwards. Assigning null makes
        /// the next read create a fresh one.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }




        private bool _showDetails;
        /// <summary>
        /// The setter raises no change notification, so EditOrder raises ShowDetails itself right
        /// after assigning it.
        /// </summary>
        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                _showDetails = value;
            }
        }
        public bool IsEnabledCondition { get; set; }

        private codepromo Mycodepromo { get; set; }


        /// <summary>
        /// The four selection lists hold boxed int ids. Valider enumerates them with foreach (int
        /// item ...), so each element must be a boxed int, or the cast throws InvalidCastException.
        /// remplir_grid2 fills them through Convert.ToInt32, which keeps them in that form.
        /// </summary>
        private List<object> selectedsites = new List<object>();
        private List<object> selectedfamilles = new List<object>();
        private List<object> selectedgroupes = new List<object>();
        private List<object> selectedsousfamilles = new List<object>();

        /// <summary>
        /// Backing fields for the mirrored properties below. Each setter compares against its field
        /// first and returns early on an equal value, so Entity is written only on a real change.
        /// </summary>
        private bool _promopublic;
        private bool _promoactif;
        private int _Mytypeid;
        private decimal _Myremise;
        private decimal _Myremise2;
        private decimal _Myremise3;
        private decimal _Myremise4;
        private DateTime? _datedebut;
        private DateTime? _datefin;
        /// <summary>
        /// Backing fields for the lookup collections. Their getters build a new collection on every
        /// read instead of returning the stored field.
        /// </summary>
        private ObservableCollection<site> _sites;
        private ObservableCollection<sousfamille> _sousfamilles = new();
        private ObservableCollection<famille> _familles = new();
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new();
        private ObservableCollection<produit> _Selected = new();
        private fournisseur _SelectedFournisseur;
        private ObservableCollection<groupe> _groupes;


        /// <summary>
        /// The base receives the unit-of-work factory, the codepromos collection selector and
        /// libelle as the display property. When no factory is passed, UnitOfWorkSource supplies
        /// one.
        /// </summary>
        protected codepromoViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork>? unitOfWorkFactory = null, ViewModelInitInfo? parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
                  x => x.codepromos,
                   (codepromo x) => x.libelle)
        {

            try
            {
                // Passes the init info to the base before the type list is built.
                OnParameterChanged(parametre);




                // Choices for Mytypeid. The ids are not consecutive: 0 to 4, then 34. The Mytypeid
                // setter copies any value of 0 or above to Entity.typeid, so id 0 reaches the
                // entity too.
                this.Litetypes = new List<typeprod>
              {
              new typeprod {typeprodid=0,libelle="Unique"},
              new typeprod {typeprodid=1,libelle="Variable"},
              new typeprod {typeprodid=2,libelle="2 ème Article le moins cher"},
              new typeprod {typeprodid=3,libelle="123 Article le moins cher"},
              new typeprod {typeprodid=4,libelle="1234 Article le moins cher"},
              new typeprod {typeprodid=34,libelle="1234 Article le moins cher option2"},
            };
                // Litetypes is an auto property without notification, so bindings that read it
                // before this assignment are told to read it again.
                this.RaisePropertyChanged(x => x.Litetypes);

            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// ViewModelSource.Create generates a runtime subclass of this type, which is why the
        /// constructor can stay protected. Callers must go through this method rather than new.
        /// </summary>
        public static codepromoViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork>? unitOfWorkFactory = null, ViewModelInitInfo? parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new codepromoViewModel(unitOfWorkFactory, parametre, docid));
        }

        public List<typeprod> Litetypes { get; set; }
        public string Mytitle { get; set; }
        /// <summary>
        /// Setting the same value returns before writing to Entity or notifying. That is why
        /// OnEntityChanged raises promopublic again after copying it from the entity.
        /// </summary>
        public bool promopublic
        {
            get { return _promopublic; }
            set

            {
                if (_promopublic == value)
                    return;

                _promopublic = value;
                this.RaisePropertyChanged(x => x.promopublic);
                // EditOrder reads Entity.promopublic, not this property, so this write-back is
                // what decides whether the detail section is shown.
                Entity.promopublic = promopublic;
            }
        }
        public bool promoactif
        {
            get { return _promoactif; }
            set

            {
                if (_promoactif == value)
                    return;

                _promoactif = value;
                this.RaisePropertyChanged(x => x.promoactif);
                Entity.promoactif = promoactif;
            }
        }

        /// <summary>
        /// Only values of 0 or above reach Entity.typeid. For example, setting -1 stores -1 here
        /// and notifies, but leaves Entity.typeid at its previous value.
        /// </summary>
        public int Mytypeid
        {
            get { return _Mytypeid; }
            set

            {
                if (_Mytypeid == value)
                    return;

                _Mytypeid = value;
                this.RaisePropertyChanged(x => x.Mytypeid);
                if (_Mytypeid >= 0)
                    Entity.typeid = Mytypeid;
            }
        }

        /// <summary>
        /// Writes the first discount into Entity.remiseduau. Valider copies only this first
        /// discount into each detail row it creates, not remiseduau2 to remiseduau4.
        /// </summary>
        public decimal Myremise
        {
            get { return _Myremise; }
            set
            {
                if (_Myremise == value)
                    return;

                _Myremise = value;
                this.RaisePropertyChanged(x => x.Myremise);
                Entity.remiseduau = Myremise;
            }
        }

        /// <summary>
        /// Second to fourth discounts map to remiseduau2, remiseduau3 and remiseduau4 with the same
        /// guard and write-back as Myremise.
        /// </summary>
        public decimal Myremise2
        {
            get { return _Myremise2; }
            set
            {
                if (_Myremise2 == value)
                    return;

                _Myremise2 = value;
                this.RaisePropertyChanged(x => x.Myremise2);
                Entity.remiseduau2 = Myremise2;
            }
        }

        public decimal Myremise3
        {
            get { return _Myremise3; }
            set
            {
                if (_Myremise3 == value)
                    return;

                _Myremise3 = value;
                this.RaisePropertyChanged(x => x.Myremise3);
                Entity.remiseduau3 = Myremise3;
            }
        }

        public decimal Myremise4
        {
            get { return _Myremise4; }
            set
            {
                if (_Myremise4 == value)
                    return;

                _Myremise4 = value;
                this.RaisePropertyChanged(x => x.Myremise4);
                Entity.remiseduau4 = Myremise4;
            }
        }



        /// <summary>
        /// SaveCore validates the period with these two view-model values rather than with the
        /// entity's dates. Both are mirrored into Entity on every change.
        /// </summary>
        public DateTime? datedebut
        {
            get { return _datedebut; }
            set
            {
                if (_datedebut == value)
                    return;

                _datedebut = value;
                this.RaisePropertyChanged(x => x.datedebut);
                Entity.datedebut = datedebut;
            }
        }
        public DateTime? datefin
        {
            get { return _datefin; }
            set
            {
                if (_datefin == value)
                    return;

                _datefin = value;
                this.RaisePropertyChanged(x => x.datefin);
                Entity.datefin = datefin;
            }
        }


        /// <summary>
        /// The setter compares by reference, so only assigning a different list raises a
        /// notification. Adding items to the current list in place notifies nothing.
        /// </summary>
        public List<object> Selectedsites
        {
            get
            {
                return this.selectedsites;
            }
            set
            {
                if (this.selectedsites != value)
                {
                    this.selectedsites = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<codepromoViewModel, List<object>>>)(x => x.Selectedsites));

                }
            }
        }





        /// <summary>
        /// arg picks the category to save: "sousfamille", "famille", "groupe" or "site". Null, an
        /// empty string or any other value does nothing. For the chosen category, a short-lived
        /// context opens a transaction and deletes this promo's rows of that category that have
        /// modeid 0. It then inserts one row per selected id, copying the dates, first discount and
        /// active flag from Entity as they stand at that moment, and commits. Example:
        /// Selectedfamilles {3, 7} leaves exactly two famille rows, 3 and 7.
        /// </summary>
        [Command]
        public void Valider(object arg)
        {
            try
            {
                if (arg == null || arg.ToString() == "")
                    return;

                switch (arg.ToString())
                {
                    case "sousfamille":
                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                mycontext.Database.BeginTransaction();
                                // Only rows with a non-null sousfamilleid and modeid 0 are
                                // removed. Rows of other categories, or with any other modeid, are
                                // kept.
                                mycontext.Database.ExecuteSqlRaw("delete from detcodepromos where codepromoid=" + Entity.codepromoid.ToString() + " and sousfamilleid notnull and modeid=0");

                                // With an empty selection the delete still runs and is committed,
                                // so clearing the selection removes every sous-famille row of this
                                // promo.
                                if (Selectedsousfamilles != null && Selectedsousfamilles.Any())
                                {
                                    foreach (int item in Selectedsousfamilles)
                                    {
                                        mycontext.detcodepromos.Add(new detcodepromo
                                        {
                                            codepromoid = Entity.codepromoid,
                                            datedebut = Entity.datedebut,
                                            datefin = Entity.datefin,
                                            remiseduau = Entity.remiseduau,
                                            sousfamilleid = item,
                                            promoactif = Entity.promoactif

                                        });
                                    }
                                    // SaveChanges runs only when there are rows to insert. The
                                    // commit below covers the raw delete either way.
                                    mycontext.SaveChanges();
                                }
                                mycontext.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Rolling back also undoes the delete. The message is shown and
                                // the method returns, leaving the displayed list unchanged.
                                mycontext.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                                return;
                            }

                        }

                        // Rebuilds the displayed list from the selection, not from the database;
                        // a rolled-back transaction returns before this point.
                        if (Selectedsousfamilles != null && Selectedsousfamilles.Any())
                        {
                            // Filters the freshly queried sous-famille lookup to the selected ids.
                            // Listesousfamilles has no notification of its own, so it is raised on
                            // the next line.
                            this.Listesousfamilles = this.sousfamilles.Where(x => Selectedsousfamilles.Contains(x.sousfamilleid)).ToList();
                            RaisePropertyChanged(x => x.Listesousfamilles);
                        }
                        else
                        {
                            this.Listesousfamilles = new List<sousfamille>();
                            RaisePropertyChanged(x => x.Listesousfamilles);
                        }

                        break;
                    // Same steps as the sous-famille case, keyed on familleid and rebuilding
                    // Listefamilles from the familles lookup.
                    case "famille":
                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                mycontext.Database.BeginTransaction();
                                mycontext.Database.ExecuteSqlRaw("delete from detcodepromos where codepromoid=" + Entity.codepromoid.ToString() + " and familleid notnull and modeid=0");

                                if (Selectedfamilles != null && Selectedfamilles.Any())
                                {
                                    foreach (int item in Selectedfamilles)
                                    {
                                        mycontext.detcodepromos.Add(new detcodepromo
                                        {
                                            codepromoid = Entity.codepromoid,
                                            datedebut = Entity.datedebut,
                                            datefin = Entity.datefin,
                                            remiseduau = Entity.remiseduau,
                                            familleid = item,
                                            promoactif = Entity.promoactif

                                        });
                                    }
                                    mycontext.SaveChanges();
                                }
                                mycontext.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                mycontext.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                                return;
                            }

                        }

                        if (Selectedfamilles != null && Selectedfamilles.Any())
                        {
                            this.Listefamilles = this.familles.Where(x => Selectedfamilles.Contains(x.familleid)).ToList();
                            RaisePropertyChanged(x => x.Listefamilles);
                        }
                        else
                        {
                            this.Listefamilles = new List<famille>();
                            RaisePropertyChanged(x => x.Listefamilles);
                        }
                        break;


                    // Same steps keyed on groupeid, rebuilding Listegroupes from the groupes
                    // lookup.
                    case "groupe":
                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                mycontext.Database.BeginTransaction();
                                mycontext.Database.ExecuteSqlRaw("delete from detcodepromos where codepromoid=" + Entity.codepromoid.ToString() + " and groupeid notnull and modeid=0");

                                if (Selectedgroupes != null && Selectedgroupes.Any())
                                {
                                    foreach (int item in Selectedgroupes)
                                    {
                                        mycontext.detcodepromos.Add(new detcodepromo
                                        {
                                            codepromoid = Entity.codepromoid,
                                            datedebut = Entity.datedebut,
                                            datefin = Entity.datefin,
                                            remiseduau = Entity.remiseduau,
                                            groupeid = item,
                                            promoactif = Entity.promoactif

                                        });
                                    }
                                    mycontext.SaveChanges();
                                }
                                mycontext.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                mycontext.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                                return;
                            }

                        }

                        if (Selectedgroupes != null && Selectedgroupes.Any())
                        {
                            this.Listegroupes = this.groupes.Where(x => Selectedgroupes.Contains(x.groupeid)).ToList();
                            RaisePropertyChanged(x => x.Listegroupes);
                        }
                        else
                        {
                            this.Listegroupes = new List<groupe>();
                            RaisePropertyChanged(x => x.Listegroupes);
                        }
                        break;
                    // Same steps keyed on siteid, rebuilding Listesites from the sites lookup.
                    case "site":
                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                mycontext.Database.BeginTransaction();
                                mycontext.Database.ExecuteSqlRaw("delete from detcodepromos where codepromoid=" + Entity.codepromoid.ToString() + " and siteid notnull and modeid=0");


                                if (Selectedsites != null && Selectedsites.Any())
                                {
                                    foreach (int item in Selectedsites)
                                    {
                                        mycontext.detcodepromos.Add(new detcodepromo
                                        {
                                            codepromoid = Entity.codepromoid,
                                            datedebut = Entity.datedebut,
                                            datefin = Entity.datefin,
                                            remiseduau = Entity.remiseduau,
                                            siteid = item,
                                            promoactif = Entity.promoactif

                                        });
                                    }
                                    mycontext.SaveChanges();
                                }
                                mycontext.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                mycontext.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                                return;
                            }

                        }

                        if (Selectedsites != null && Selectedsites.Any())
                        {
                            this.Listesites = this.sites.Where(x => Selectedsites.Contains(x.siteid)).ToList();
                            RaisePropertyChanged(x => x.Listesites);
                        }
                        else
                        {
                            this.Listesites = new List<site>();
                            RaisePropertyChanged(x => x.Listesites);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception)
            {

                // Rethrowing keeps the original stack trace. Database failures inside each case
                // are already handled there and do not reach this point.
                throw;
            }


        }

        /// <summary>
        /// Each read queries every site without change tracking and wraps them in a new collection.
        /// On an exception it returns null. A value assigned through the setter is not what the
        /// next read returns.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    this._sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    return _sites;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._sites = value;
                this.RaisePropertyChanged(x => x.sites);
            }

        }
        public virtual long Myfournisseurid { get; set; }
        /// <summary>
        /// Reference comparison: assigning the same instance neither stores nor notifies.
        /// </summary>
        public fournisseur SelectedFournisseur
        {
            get
            {
                return _SelectedFournisseur;
            }
            set
            {
                if (_SelectedFournisseur == value)
                {
                    return;
                }

                _SelectedFournisseur = value;
                this.RaisePropertyChanged(x => x.SelectedFournisseur);

            }
        }


        public List<object> Selectedfamilles
        {
            get
            {
                return this.selectedfamilles;
            }
            set
            {
                if (this.selectedfamilles != value)
                {
                    this.selectedfamilles = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<codepromoViewModel, List<object>>>)(x => x.Selectedfamilles));

                }
            }
        }
        public List<object> Selectedgroupes
        {
            get
            {
                return this.selectedgroupes;
            }
            set
            {
                if (this.selectedgroupes != value)
                {
                    this.selectedgroupes = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<codepromoViewModel, List<object>>>)(x => x.Selectedgroupes));

                }
            }
        }

        public List<object> Selectedsousfamilles
        {
            get
            {
                return this.selectedsousfamilles;
            }
            set
            {
                if (this.selectedsousfamilles != value)
                {
                    this.selectedsousfamilles = value;
                    this.RaisePropertyChanged((System.Linq.Expressions.Expression<Func<codepromoViewModel, List<object>>>)(x => x.Selectedsousfamilles));

                }
            }
        }

        /// <summary>
        /// Reloads every sous-famille through the shared context on each read, with tracking,
        /// unlike sites. On an exception it returns null.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    this._sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._sousfamilles = value;
                this.RaisePropertyChanged(x => x.sousfamilles);
            }

        }

        /// <summary>
        /// Display lists holding the lookup entries that match the current selections. They are
        /// auto properties, so each assignment is followed by an explicit RaisePropertyChanged.
        /// </summary>
        public List<famille> Listefamilles { get; set; }
        public List<sousfamille> Listesousfamilles { get; set; }
        public List<groupe> Listegroupes { get; set; }
        public List<site> Listesites { get; set; }
        /// <summary>
        /// Reloads every famille through the shared context on each read, with tracking. On an
        /// exception it returns null.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    this._familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._familles = value;
                this.RaisePropertyChanged(x => x.familles);
            }

        }
        /// <summary>
        /// Reloads every groupe through the shared context on each read, with tracking. On an
        /// exception it returns null.
        /// </summary>
        public ObservableCollection<groupe> groupes
        {
            get
            {
                try
                {
                    this._groupes = new ObservableCollection<groupe>(mycontext.groupes);
                    return _groupes;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._groupes = value;
                this.RaisePropertyChanged(x => x.groupes);
            }

        }


        /// <summary>
        /// Builds a new collection on each read from fournisseur.GetfournisseurInfo applied to the
        /// shared context's fournisseurs. On an exception it returns null, and the setter's stored
        /// value is not what the getter returns.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                this._LookUpfournisseurs = value;
                this.RaisePropertyChanged(x => x.LookUpfournisseurs);
            }

        }


        /// <summary>
        /// Checks run in order: empty libelle, start after end, then a case-insensitive duplicate
        /// label. Any failure shows a message and returns false without saving. Only then does the
        /// base save run, and after a success EditOrder refreshes the detail section.
        /// </summary>
        [Command]
        protected override bool SaveCore()
        {

            base.IsNew();
            bool res = false;
            try
            {
                if (string.IsNullOrEmpty(Entity.libelle))
                {
                    DXMessageBox.Show("Libelle Vide");
                    return false;
                }
                // The period is checked only when both dates are set. Equal dates pass because
                // only a start strictly after the end is rejected.
                if (datedebut != null && datefin != null)
                {
                    if (datedebut > datefin)
                    {
                        DXMessageBox.Show("Attention", "Période non valide");
                        return false;
                    }
                }

                if (IsNew())
                {
                    // A new record may not reuse any existing label, compared after ToLower.
                    // Example: an existing "Ete" blocks a new "ETE", since both become "ete".
                    if (mycontext.codepromos.AsNoTracking().Select(x => x.libelle.ToLower()).Where(x => x == Entity.libelle.ToLower()).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "libelle existe déja");
                        return false;
                    }
                }
                else
                {
                    // When editing, the record's own row is excluded by codepromoid, so saving
                    // under its unchanged label passes.
                    if (mycontext.codepromos.AsNoTracking().Where(x => x.codepromoid != Entity.codepromoid && x.libelle.ToLower() == Entity.libelle.ToLower()).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "libelle existe déja");
                        return false;
                    }
                }

                res = base.SaveCore();

                if (!res) return false;

            }
            catch (Exception ex)
            {


                // Exceptions from the checks or from the base save are shown and turned into a
                // false result.
                DXMessageBox.Show(ex.Message);
                return false;
            }
            if (res)
            {
                // EditOrder recomputes ShowDetails from the saved promopublic flag. It loads the
                // detail selections only if they have not been loaded yet.
                EditOrder(0);

            }
            return res;
        }


        /// <summary>
        /// Sets Loadedcommande in every path, including after an exception. EditOrder calls made
        /// before this, such as the one from OnEntityChanged during construction, return early. For
        /// an existing record it then runs EditOrder itself.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!this.IsNew())
                {
                    Loadedcommande = true;
                    this.EditOrder(0);
                    
                }
            }
            catch (Exception)
            {
            }
            Loadedcommande = true;
        }

        /// <summary>
        /// Once true, EditOrder no longer calls remplir_grid2, so later calls keep the in-memory
        /// selections instead of rereading the database.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;
        /// <summary>
        /// Gate checked first by EditOrder. It stays false until ViewLoaded runs.
        /// </summary>
        public bool Loadedcommande { get; set; } = false;


        /// <summary>
        /// parameter is ignored. The method does nothing until the view has loaded, and it skips a
        /// missing or new entity. A public promo hides the details. A non-public one shows them
        /// and, the first time only, loads the saved selections. Example: promopublic false gives
        /// ShowDetails true, and remplir_grid2 runs once with Loadeddetail then set to true.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande)
                    return;
                if (this == null || Entity == null || IsNew())
                    return;
                ShowDetails = !Entity.promopublic;
                this.RaisePropertyChanged(x => x.ShowDetails);
                if (ShowDetails && !Loadeddetail)
                {
                    remplir_grid2();
                    Loadeddetail = true;
                }
            }
            catch (Exception)
            {
            }
        }

        [Command]
        public void Addcodepromodet(object obj)
        {
        }

        /// <summary>
        /// Rebuilds the four selections from this promo's stored detail rows, then rebuilds the
        /// display lists from them. It returns immediately for a missing or new entity, and any
        /// exception leaves whatever state had been reached.
        /// </summary>
        private void remplir_grid2()
        {
            try
            {
                if (Entity == null || IsNew())
                    return;
                var query = detcodepromo.GetdetInfo(mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == Entity.codepromoid));


                // Fresh lists replace any earlier selection, so ids from a previous load are not
                // kept. Their setters notify because the references differ.
                Selectedsousfamilles = new List<object>();
                Selectedfamilles = new List<object>();
                Selectedgroupes = new List<object>();

                Selectedsites = new List<object>();

                this.RaisePropertyChanged(x => x.Selectedsousfamilles);
                this.RaisePropertyChanged(x => x.Selectedfamilles);
                this.RaisePropertyChanged(x => x.Selectedgroupes);
                this.RaisePropertyChanged(x => x.Selectedsites);

                // Each row is classified by its first non-null id, checked in the order
                // sous-famille, famille, groupe, site. A row carrying both a familleid and a
                // siteid counts only as a famille.
                foreach (var item in query)
                {
                    if (item.sousfamilleid != null)
                    {
                        // Convert.ToInt32 stores the id as a boxed int, the element type that
                        // Valider's foreach casts back to.
                        Selectedsousfamilles.Add(Convert.ToInt32(item.sousfamilleid));
                        continue;
                    }

                    if (item.familleid != null)
                    {
                        Selectedfamilles.Add(Convert.ToInt32(item.familleid));
                        continue;
                    }

                    if (item.groupeid != null)
                    {
                        Selectedgroupes.Add(Convert.ToInt32(item.groupeid));
                        continue;
                    }

                    if (item.siteid != null)
                    {
                        Selectedsites.Add(Convert.ToInt32(item.siteid));
                        continue;
                    }
                }

                // The display lists are built the same way as in Valider: each lookup getter runs
                // a fresh query, which is filtered to the selected ids and then notified.
                if (Selectedsousfamilles != null && Selectedsousfamilles.Any())
                {
                    this.Listesousfamilles = this.sousfamilles.Where(x => Selectedsousfamilles.Contains(x.sousfamilleid)).ToList();
                    RaisePropertyChanged(x => x.Listesousfamilles);
                }
                else
                {
                    this.Listesousfamilles = new List<sousfamille>();
                    RaisePropertyChanged(x => x.Listesousfamilles);
                }

                if (Selectedfamilles != null && Selectedfamilles.Any())
                {
                    this.Listefamilles = this.familles.Where(x => Selectedfamilles.Contains(x.familleid)).ToList();
                    RaisePropertyChanged(x => x.Listefamilles);
                }
                else
                {
                    this.Listefamilles = new List<famille>();
                    RaisePropertyChanged(x => x.Listefamilles);
                }

               


                if (Selectedgroupes != null && Selectedgroupes.Any())
                {
                    this.Listegroupes = this.groupes.Where(x => Selectedgroupes.Contains(x.groupeid)).ToList();
                    RaisePropertyChanged(x => x.Listegroupes);
                }
                else
                {
                    this.Listegroupes = new List<groupe>();
                    RaisePropertyChanged(x => x.Listegroupes);
                }



                if (Selectedsites != null && Selectedsites.Any())
                {
                    this.Listesites = this.sites.Where(x => Selectedsites.Contains(x.siteid)).ToList();
                    RaisePropertyChanged(x => x.Listesites);
                }
                else
                {
                    this.Listesites = new List<site>();
                    RaisePropertyChanged(x => x.Listesites);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Backing field for LookUpdetcodepromo. It is rebuilt on each read.
        /// </summary>
        private IQueryable<detcodepromo> _LookUpdetcodepromos;
        /// <summary>
        /// Returns a query over the current promo's detail rows, passed through
        /// detcodepromo.GetdetInfo. It is evaluated against the shared context only when
        /// enumerated. It returns null when Entity is null or when building the query throws.
        /// </summary>
        public IQueryable<detcodepromo> LookUpdetcodepromo
        {
            get
            {
                try
                {
                    if (Entity == null)
                        return null;

                    _LookUpdetcodepromos = detcodepromo.GetdetInfo(mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == Entity.codepromoid));
                }
                catch (Exception)
                {

                    return null;
                }
                return _LookUpdetcodepromos;
            }

        }

        /// <summary>
        /// Asks for confirmation with the localized delete-row text in a Yes/No box. Any exception
        /// while showing it is reported in an error box.
        /// </summary>
        [Command]
        public void Deletedetail()
        {
            try
            {
                var wi = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);


            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message, "",MessageBoxButton.OK,MessageBoxImage.Error);
            }


        }

        /// <summary>
        /// After the base handles the new entity, Isenabled is set to the opposite of IsNew(). For
        /// an entity with a primary key, its fields are copied into the mirrored properties and
        /// EditOrder is called. Exceptions are shown in a message box.
        /// </summary>
        protected override void OnEntityChanged()
        {


            try
            {


                base.OnEntityChanged();
                Isenabled = !IsNew();
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    // These assignments go through the setters, so an unchanged value is not
                    // re-notified. Example: moving between two promos that both have remiseduau 10
                    // makes the Myremise setter return early. The explicit raises below make the
                    // bindings refresh anyway.
                    Mytypeid = Entity.typeid;
                    promoactif = Entity.promoactif;
                    promopublic = Entity.promopublic;
                    datedebut = Entity.datedebut;
                    datefin = Entity.datefin;
                    Myremise = Entity.remiseduau;
                    Myremise2 = Entity.remiseduau2;
                    Myremise3 = Entity.remiseduau3;
                    Myremise4 = Entity.remiseduau4;

                    this.RaisePropertyChanged(x => x.Myremise);
                    this.RaisePropertyChanged(x => x.Myremise2);
                    this.RaisePropertyChanged(x => x.Myremise3);
                    this.RaisePropertyChanged(x => x.Myremise4);
                    this.RaisePropertyChanged(x => x.promoactif);
                    this.RaisePropertyChanged(x => x.promopublic);
                    this.RaisePropertyChanged(x => x.datedebut);
                    this.RaisePropertyChanged(x => x.datefin);
                    this.RaisePropertyChanged(x => x.Mytypeid);

                    // Until ViewLoaded has set Loadedcommande, this call returns without touching
                    // ShowDetails.
                    EditOrder(0);
                }
            
                
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }


        }



        private bool _isenabled;
        /// <summary>
        /// Unlike the mirrored properties, this setter notifies on every assignment, even of an
        /// equal value.
        /// </summary>
        public bool Isenabled
        {
            get
            {
                return _isenabled;
            }
            set
            {
                _isenabled = value;
                this.RaisePropertyChanged(x => x.Isenabled);
            }
        }
        public ObservableCollection<produit> Selected { get; set; }
        /// <summary>
        /// Only forwards to the base. The constructor calls it with the init info before the type
        /// list is built.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
    }
}
