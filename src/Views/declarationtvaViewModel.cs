/*
 * View model that lists invoices and credit notes for the current site over a chosen year,
 * optional month and optional date range. The constructor fills the year and month pick lists and
 * sets defaults. Consulter builds four filtered queries over ffactures, favoirs, cfactures and
 * cavoirs, maps each through its GetfactureInfo into ParentTestData rows, and publishes them as
 * Dataff, Datafa, Datacf and Dataca. One lazily created database context serves all queries and
 * the fournisseur lookup, and MyClose disposes it. The select-all flags push IsSelected onto the
 * rows of Dataff or Datafa.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    public class declarationtvaViewModel : DevExpress.Mvvm.ViewModelBase
    {

        private departmentContext _context;

        /// <summary>
        /// The getter builds a departmentContext on first access and returns that same instance on
        /// every later read, so Consulter and LookUpfournisseurs share one context.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext(true));
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }


        /// <summary>
        /// The constructor sets both bounds to today's date. Unless the user changes them,
        /// Consulter therefore returns only documents dated today within Selectedannee.
        /// </summary>
        public virtual Nullable<System.DateTime> datedebut { get; set; }
        public virtual Nullable<System.DateTime> datefin { get; set; }


        /// <summary>
        /// These auto-properties raise no change notification, so a value set from code is not
        /// pushed to bindings.
        /// </summary>
        public virtual long Myfournisseurid { get; set; }

        private  Galvalia.Model.fournisseur _Selectedfournisseur;
        public  Galvalia.Model.fournisseur Selectedfournisseur
        {
            get => _Selectedfournisseur;
            set
            {
                // Returns early when the same reference is assigned again, so listeners are
                // notified only on a real change.
                if (_Selectedfournisseur == value) return;
                _Selectedfournisseur = value;
                RaisePropertyChanged("Selectedfournisseur");
            }

        }


        public decimal Myvalmin { get; set; }

        public decimal Myvalmax { get; set; }
        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }


        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttfbr { get; set; }


        private int _selectedannee;
        /// <summary>
        /// Get or set Selectedannee
        /// </summary>
        public int Selectedannee
        {
            get => _selectedannee;
            set
            {
                if (_selectedannee == value) return;
                _selectedannee = value;

                RaisePropertyChanged("Selectedannee");
            }
        }


        private string _selectedmois;
        /// <summary>
        /// Get or set Selectedmois
        /// </summary>
        public string Selectedmois
        {
            get => _selectedmois;
            set
            {
                if (_selectedmois == value) return;
                _selectedmois = value;


                RaisePropertyChanged("Selectedmois");
            }
        }

        private List<int> _listeannees = new List<int>();




        private List<string> _listemoiss = new List<string>();


        private ObservableCollection<Galvalia.Model.fournisseur> _LookUpfournisseurs = new ObservableCollection<Galvalia.Model.fournisseur>();





        public declarationtvaViewModel()
        {
            this.datedebut = System.DateTime.Now.Date;
            this.datefin = System.DateTime.Now.Date;

            var annee = DateTime.Now.Year;

            this.Listeannees = new List<int>();
            // If the current year is Y, the list holds Y-5 through Y, six entries in ascending
            // order.
            for (int i = annee - 5; i <= annee; i++)
            {
                this.Listeannees.Add(i);

            }
            RaisePropertyChanged("Listeannees");

            this.Listemoiss = new List<string>( );
            // "Tous" must stay spelled exactly like this, because Consulter compares Selectedmois
            // against this literal to decide whether to filter by month.
            this.Listemoiss.Add( "Tous" );
            this.Listemoiss.Add( "1" );
            this.Listemoiss.Add( "2" );
            this.Listemoiss.Add( "3" );
            this.Listemoiss.Add( "4" );
            this.Listemoiss.Add( "5" );
            this.Listemoiss.Add( "6" );
            this.Listemoiss.Add( "7" );
            this.Listemoiss.Add( "8" );
            this.Listemoiss.Add( "9" );
            this.Listemoiss.Add( "10" );
            this.Listemoiss.Add( "11" );
            this.Listemoiss.Add( "12" );


            // The defaults are the current year and no month filter.
            this.Selectedannee = annee;
            this.Selectedmois = "Tous";
            RaisePropertyChanged("Selectedannee");
            RaisePropertyChanged("Selectedmois");
        }


        public List<int> Listeannees
        {
            get => _listeannees;
            set
            {
                if (_listeannees == value)
                    return;
                _listeannees = value;
                RaisePropertyChanged("Listeannees");
            }
        }



        public List<string> Listemoiss
        {
            get => _listemoiss;
            set
            {
                if (_listemoiss == value)
                    return;
                _listemoiss = value;
                RaisePropertyChanged("Listemoiss");
            }
        }





        [Command]
        public  void MyClose(Object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("declarationtvaView");
                mycontext.Dispose();
            }
            catch (Exception)
            {

            }
        }

        private static ProgressDialog pb;


        [Command]
        public void Consulter(Object args)
        {

            try
            {

                // Both bounds are cut to midnight and compared against the document's Date, so the
                // range is inclusive of whole days at both ends.
                DateTime? datedepart = datedebut;

                if (datedebut != null)
                    datedepart = ((System.DateTime)datedebut).Date;

                DateTime? mydatefin = datefin;

                if (datefin != null)
                    mydatefin = ((System.DateTime)datefin).Date;


                bool ismois = false;
                int moisid = 0;
                // Any choice other than "Tous" turns on the month filter. A value that is not a
                // number makes int.Parse throw, and the outer catch reports it.
                if (Selectedmois != "Tous")
                {

                    ismois = true;
                    moisid = int.Parse(Selectedmois);
                }


                // All conditions are joined with AND, so the date range narrows the year rather
                // than replacing it. For example, with year Y and datedebut in Y-1, only the part
                // of the range inside Y is returned. Each ternary becomes true when its filter is
                // off, which leaves that condition out.
                var filterquery = mycontext.ffactures.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid
                      && x.ffacturedate.Date.Year == Selectedannee
                      && (ismois ? x.ffacturedate.Date.Month == moisid : true)
                       && (datedepart != null ? x.ffacturedate.Date >= datedepart : true)
                       && (mydatefin != null ? x.ffacturedate.Date <= mydatefin : true)




                  );



                // The same mapping into ParentTestData is used for all four document types, so the
                // four grids share one row shape.
                var resultz = ffacture.GetfactureInfo(filterquery).Select(l1 => new ParentTestData
                {

                    id = l1.ffactureid,
                    totalht = l1.totalbrutht,
                    totalhtnet = l1.totalnetht,
                    remise = l1.remise,
                    totaltva = l1.totaltva,
                    totalfodec = l1.totalfodec,
                    totaldc = l1.totaldc,

                    totalttc = l1.totalttc,

                    date = l1.ffacturedate,

                    raison = l1.fournisseur.nom,
                    fournisseurid = l1.fournisseurid,
                    fournisseurcode = l1.fournisseur.fournisseurcode,
                    numero = l1.ffacturenumero,
                    numerofacture = l1.numerointerne,
                    droittimbre = l1.droittimbre

                });

                // Building the ObservableCollection enumerates the projection, so the query runs
                // at this point. Dataff is a plain auto-property, so the change has to be raised
                // by hand.
                Dataff = new ObservableCollection<ParentTestData>(resultz);
                RaisePropertyChanged("Dataff");

                // Uses the same site, year, month and date conditions as above, applied to
                // favoirdate.
                var filterqueryavg = mycontext.favoirs.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid
                     && x.favoirdate.Date.Year == Selectedannee
                     && (ismois ? x.favoirdate.Date.Month == moisid : true)
                     && (datedepart != null ? x.favoirdate.Date >= datedepart : true)
                     && (mydatefin != null ? x.favoirdate.Date <= mydatefin : true)



                    );



                var resultza = favoir.GetfactureInfo(filterqueryavg).Select(l1 => new ParentTestData
                {

                    id = l1.favoirid,
                    totalht = l1.totalbrutht,
                    totalhtnet = l1.totalnetht,
                    remise = l1.remise,
                    totaltva = l1.totaltva,
                    totalfodec = l1.totalfodec,
                    totaldc = l1.totaldc,

                    totalttc = l1.totalttc,

                    date = l1.favoirdate,

                    raison = l1.fournisseur.nom,
                    fournisseurid = l1.fournisseurid,
                    fournisseurcode = l1.fournisseur.fournisseurcode,
                    numero = l1.favoirnumero,
                    numerofacture = l1.numerointerne,
                    droittimbre = l1.droittimbre

                });

                Datafa= new ObservableCollection<ParentTestData>(resultza);
                RaisePropertyChanged("Datafa");

                var filterqueryc = mycontext.cfactures.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid
                   && x.cfacturedate.Date.Year == Selectedannee
                   && (ismois ? x.cfacturedate.Date.Month == moisid : true)
                   && (datedepart != null ? x.cfacturedate.Date >= datedepart : true)
                   && (mydatefin != null ? x.cfacturedate.Date <= mydatefin : true)
                    );



                // For the cfactures and cavoirs rows, raison, fournisseurid and fournisseurcode
                // are filled from the client's name, id and code instead of the fournisseur's.
                var resultc = cfacture.GetfactureInfo(filterqueryc).Select(l1 => new ParentTestData
                {

                    id = l1.cfactureid,
                    totalht = l1.totalbrutht,
                    totalhtnet = l1.totalnetht,
                    remise = l1.remise,
                    totaltva = l1.totaltva,
                    totalfodec = l1.totalfodec,
                    totaldc = l1.totaldc,

                    totalttc = l1.totalttc,

                    date = l1.cfacturedate,

                    raison = l1.client.nom,
                    fournisseurid = l1.clientid,
                    fournisseurcode = l1.client.clientcode,
                    numero = l1.cfacturenumero,
                    numerofacture = l1.numerointerne,
                    droittimbre = l1.droittimbre

                });

                Datacf = new ObservableCollection<ParentTestData>(resultc);
                RaisePropertyChanged("Datacf");

                var filterqueryd = mycontext.cavoirs.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid
                    && x.cavoirdate.Date.Year == Selectedannee
                    && (ismois ? x.cavoirdate.Date.Month == moisid : true)
                    && (datedepart != null ? x.cavoirdate.Date >= datedepart : true)
                    && (mydatefin != null ? x.cavoirdate.Date <= mydatefin : true)


                   );



                var resultd = cavoir.GetfactureInfo(filterqueryd).Select(l1 => new ParentTestData
                {

                    id = l1.cavoirid,
                    totalht = l1.totalbrutht,
                    totalhtnet = l1.totalnetht,
                    remise = l1.remise,
                    totaltva = l1.totaltva,
                    totalfodec = l1.totalfodec,
                    totaldc = l1.totaldc,

                    totalttc = l1.totalttc,

                    date = l1.cavoirdate,

                    raison = l1.client.nom,
                    fournisseurid = l1.clientid,
                    fournisseurcode = l1.client.clientcode,
                    numero = l1.cavoirnumero,
                    numerofacture = l1.numerointerne,
                    droittimbre = l1.droittimbre

                });

                Dataca = new ObservableCollection<ParentTestData>(resultd);
                RaisePropertyChanged("Dataca");

            }
            catch (Exception all)
            {
                DXMessageBox.Show(all.Message);
            }

        }




        /// <summary>
        /// Each read runs a new query through GetfournisseurInfo and returns a new collection, so
        /// bindings that read it more than once hit the database each time. On any exception the
        /// getter returns null.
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
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }




        /// <summary>
        /// These four collections are replaced only by Consulter, which raises the property change
        /// itself. They stay null until the first successful Consulter.
        /// </summary>
        public ObservableCollection<ParentTestData> Dataff
        {
            get;
            set;
        }



        public ObservableCollection<ParentTestData >Datacf
        {
            get;
            set;
        }


        public ObservableCollection<ParentTestData> Dataca
        {
            get;
            set;
        }

        public ObservableCollection<ParentTestData> Datafa
        {
            get;
            set;
        }


        private ObservableCollection<TestData> _SelectedItems;
        public ObservableCollection<TestData> SelectedItems
        {
            get => _SelectedItems;
            // The setter raises the notification on every assignment, even when the same
            // collection is assigned again.
            set { _SelectedItems = value; RaisePropertyChanged("SelectedItems"); }
        }

        private ObservableCollection<TestData> _SelectedbrItems;
        public ObservableCollection<TestData> SelectedbrItems
        {
            get => _SelectedbrItems;
            set { _SelectedbrItems = value; RaisePropertyChanged("SelectedbrItems"); }
        }


        bool selectAllItems;
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            // The setter pushes the flag onto every row of Dataff only, the purchase invoice list.
            // Before Consulter assigns Dataff, there are no rows to update.
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");

                foreach (var item in Dataff ?? Enumerable.Empty<ParentTestData>())
                {
                    item.IsSelected = value;
                }
            }
        }

        bool selectbrAllItems;
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            // Works like SelectAllItems but writes IsSelected on every row of Datafa. If Datafa is
            // still null, nothing is updated.
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");

                foreach (var item in Datafa ?? Enumerable.Empty<ParentTestData>())
                {
                    item.IsSelected = value;
                }
            }
        }



        private ObservableCollection<ParentTestData> _SelectedfactItems;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            // Like the other selection properties, the setter notifies on every assignment with no
            // equality check.
            get => _SelectedfactItems;
            set { _SelectedfactItems = value; RaisePropertyChanged("SelectedfactItems"); }
        }

    }
}
