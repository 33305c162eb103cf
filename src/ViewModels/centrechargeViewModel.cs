/*
 * Manages cost centres (centrecharge records) and the work stations (postecharge rows) linked to
 * each one, using Entity Framework Core. The constructors load the centre list through
 * remplir_griddet. Assigning MyCurrentItem copies the chosen record into the editable Mylibelle
 * and Mylibellecourt buffers and reloads its station list through remplir_postecharge. The save
 * and delete commands each open a short-lived departmentContext, write the change, reload the list
 * and return the form to new-record mode. All reads go through the lazily created mycontext with
 * AsNoTracking. Most methods catch and ignore exceptions, while save and delete show the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using Galvalia.Model;
using DevExpress.Mvvm.Xpf;
using DevExpress.Mvvm.POCO; // Подключение POCO
using DevExpress.Mvvm.DataAnnotations;
using System.Windows;
using System.Security.Policy;
using System.Windows.Threading;
using System.ComponentModel;

using Galvalia.Services;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Syncfusion.UI.Xaml.Grid;
using xlsIO = Syncfusion.XlsIO;

using System.Data;

using System.Windows.Media.Animation;


namespace Galvalia.ViewModels
{
	public class centrechargeViewModel : ViewModelBase
	{
		private departmentContext _context;
		private dynamic _Myparent;
		private SfDataGrid mygrid;
		protected departmentContext mycontext 
		{ 
			// The context is created on first read. Refresch replaces it through the setter, so
			// later reads use the new instance.
			get  {  return _context ?? (_context = new departmentContext()); }
			set {  _context=value; RaisePropertyChanged(nameof (mycontext));}
		}
        /// <summary>
        /// Starts true, and the setter raises a notification only when the value actually changes.
        /// </summary>
        private bool _isBusy = true;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy) return;

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

     
		public virtual List<string> Listprint { get; set; }

		private ObservableCollection<postecharge> _Listepostecharges = new ObservableCollection<postecharge>();

		private ObservableCollection<centrecharge> _Listecentrecharges = new ObservableCollection<centrecharge>();
		
		public centrechargeViewModel()
		{
           
            try
            {
                
                remplir_griddet();

                // Assigning null runs the setter's new-record branch, which clears the buffers and
                // the station list.
                MyCurrentItem = null;

                

            }
            catch (Exception )
            { }

        }
        public centrechargeViewModel(int id)
        {
          
                        
            try
            {
               
                remplir_griddet();
                // The lookup searches the list that remplir_griddet just loaded, not the database.
                // If no record matches, FirstOrDefault gives null, and the setter switches to
                // new-record mode.
                if (id > 0)
				{
					var ss = Listecentrecharges.Where(x=>x.centrechargeid==id).FirstOrDefault();
					MyCurrentItem=ss;
                }

            }
            catch (Exception )
            { }

        }
        protected override void OnParameterChanged(object parameter)
		{
			base.OnParameterChanged(parameter);
		}

        
        


        private void Inpc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
        }

		/// <summary>
		/// These are edit buffers. The entity itself changes only when Savecentrecharge copies them
		/// back.
		/// </summary>
		public string Mylibelle { get; set; }
		public string Mylibellecourt { get; set; }
		public string Mydescription { get; set; }
		public bool isbloque { get; set; }

		

		private centrecharge mySelectedcentrecharge;
		public centrecharge Selectedcentrecharge
		{
			get
			{
				return mySelectedcentrecharge;
			}
			set
			{
				if (mySelectedcentrecharge != value)
				{
					mySelectedcentrecharge = value;
					RaisePropertyChanged("Selectedcentrecharge");
				}
			}
		}

		

		public postecharge MyCurrentItem2 { get; set; }
		private centrecharge myCurrentItem;
		public centrecharge MyCurrentItem 
		{ 
			get { return myCurrentItem; } 
			set 
			{
				// This branch runs on every null assignment, even when the current item is already
				// null, because the equality check comes after it. remplir_postecharge(0) empties
				// the station list without a query.
				if (value == null)
				{
					ISNEW = true;
					Selectedcentrecharge = new centrecharge();
					Mylibelle ="";
                    Mydescription ="";
                    Mylibellecourt = "";
                    isbloque = false;
					
                    

					Tilecentrecharge = "Nouveau centrecharge";
					RaisePropertyChanged("Tilecentrecharge");
					RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibellecourt");
					RaisePropertyChanged("Mydescription");

					remplir_postecharge(0);
				}
                // For a non-null record, its label becomes the tile title and the stations are
                // loaded by its id. For example, selecting centrechargeid 5 lists the postecharge
                // rows whose centrechargeid is 5.
                if (myCurrentItem != value)
				{
					myCurrentItem = value;
					RaisePropertyChanged("MyCurrentItem");
					if (myCurrentItem != null)
					{
						try
						{
							ISNEW = false;
							Selectedcentrecharge = MyCurrentItem;
							Mylibelle=MyCurrentItem.libelle;
                            Mylibellecourt = MyCurrentItem.abrege;
							

                            Tilecentrecharge = Mylibelle;
							RaisePropertyChanged("Tilecentrecharge");
							RaisePropertyChanged("Mylibellecourt");
							RaisePropertyChanged("Mylibelle");
							RaisePropertyChanged("Mydescription");
							
							remplir_postecharge(Selectedcentrecharge.centrechargeid);
						}
						catch (Exception ex)
						{
						}
					}
				}
			}
		}
		
		[CommandAttribute]
		public void MyClose()
		{
			try
			{
                // Removes the menu entry with the key "centrechargeView" from the shared default
                // menu.
                DevAVDbViewModel.DefaultMenu.RemoveByid("centrechargeView");
			}
			catch (Exception ex)
			{ }
		}

		public virtual string TileEdit { get; set; }
		public virtual string Tilecentrecharge { get; set; }
		public virtual bool ISNEW { get; set; }

		[CommandAttribute]
		public void Newcentrecharge(object obj)
		{
			try
			{
				// When the current item is already null, the setter raises no MyCurrentItem
				// notification. The explicit raise below makes sure bindings refresh anyway.
				MyCurrentItem = null;
				ISNEW = true;
				POCOViewModelExtensions.RaisePropertyChanged(this, x => x.MyCurrentItem);
			}
			catch (Exception ex)
			{ }

		}

		[CommandAttribute]
		public void Deletecentrecharge(object obj)
		{
			try
			{
				if (myCurrentItem == null) return;
				var ss = DXMessageBox.Show("Confirmation",
					Galvalia.Localization.ViewResources.Confirmation_Delete_row,
					System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
				if (ss != System.Windows.MessageBoxResult.Yes) return;
				// Deletion is refused if any station still points at this centre. The check reads
				// through the shared mycontext.
				var item2 = mycontext.postecharges.Where(x => x.centrechargeid == MyCurrentItem.centrechargeid).FirstOrDefault();
				if (item2 != null) 
				{ 
					DXMessageBox.Show("Suppression Impossible centrecharge utilisée");
					return;
				}
				
                

				// A separate context loads the entity by id before removing it. The list items are
				// untracked, so they can't be removed directly.
				using (departmentContext _con = new departmentContext())
				{
					var item = _con.centrecharges.Where(x => x.centrechargeid == myCurrentItem.centrechargeid).FirstOrDefault();
					if (item != null)
					{
						_con.centrecharges.Remove(item);
						_con.SaveChanges();
					}
				}
				remplir_griddet();
				MyCurrentItem = null;
			}
			catch (Exception ex)
			{ 
				
				System.Windows.MessageBox.Show(ex.Message,"",MessageBoxButton.OK, MessageBoxImage.Error);

			}
		}

		

		
		[CommandAttribute]
		public void Editpostecharge(object obj)
		{
			try
			{

				if (MyCurrentItem == null) return;
                // The dialog receives the current centre and MyCurrentItem2. ShowDialog blocks
                // until the dialog closes, and the Closed handler then reloads the station list
                // for the current centre.
                var w1 = new Views.postechargeView(MyCurrentItem, MyCurrentItem2);
                w1.Closed += (sender, e) =>
                {


                    remplir_postecharge(MyCurrentItem.centrechargeid);
                };
                w1.ShowDialog();

            }
			catch (Exception ex)
			{ }
		}

       

        [CommandAttribute]
        public void Savecentrecharge(object obj)
        {
            try
            {
                // The save needs a selected entity plus a non-empty label and short label.
                // Otherwise it returns without a message.
                if (Selectedcentrecharge == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mylibellecourt)) return;
                    using (departmentContext _con = new departmentContext())
                {

                    if (ISNEW)
                    {
                        // A new record is built from the buffers, not from Selectedcentrecharge.
                        _con.centrecharges.Add(new Galvalia.Model.centrecharge() { 
                            libelle=Mylibelle,
                            abrege=Mylibellecourt
                        });
                        _con.SaveChanges();
                    }
                    else
                    {
                        Selectedcentrecharge.libelle = Mylibelle;
                        Selectedcentrecharge.abrege = Mylibellecourt;
                        // The selected entity came from an AsNoTracking query, so it is attached
                        // and marked Modified. This makes SaveChanges update every column of the
                        // row.
                        _con.centrecharges.Attach(Selectedcentrecharge);
                        _con.Entry(Selectedcentrecharge).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        _con.SaveChanges();
                    }
                }
				// After saving, the list is reloaded and the form resets to a blank new record.
				remplir_griddet();
                Newcentrecharge(null);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

		

		
		[CommandAttribute]
		public void Getgridprint(object obj)
		{
			try
			{
				if (obj != null)
				{
					// The `as` cast leaves mygrid null when the parameter is not an SfDataGrid.
					mygrid = obj as SfDataGrid;
				}
			}
			catch (Exception ex)
			{ }
		}

		/// <summary>
		/// The parameter is a centre id. Zero gives an empty list without a database query, and any
		/// other id loads that centre's untracked stations through postecharge.GetInfo. A new
		/// collection replaces the old one, so the property change is raised.
		/// </summary>
		private void remplir_postecharge(int grid)
		{
			try
			{
				if (grid==0)
                    _Listepostecharges = new ObservableCollection<postecharge>();
				else
				{
					_Listepostecharges = new ObservableCollection<postecharge>(postecharge.GetInfo(mycontext.postecharges.AsNoTracking().Where(x => x.centrechargeid == grid)));
				}
				RaisePropertyChanged("Listepostecharges");

            }
			catch (Exception ex)
			{
                
            }
		}

		private void remplir_griddet()
		{
			try
			{
				// Loads every centre, untracked, into a new collection. Edits saved through other
				// contexts therefore appear here only after a reload.
				_Listecentrecharges = new ObservableCollection<centrecharge>(mycontext.centrecharges.AsNoTracking());
				RaisePropertyChanged("Listecentrecharges");


            }
            catch (Exception ex)
			{
              }
		}
		
		[CommandAttribute]
		public void Refresch()
		{
			try
			{
				// Replacing the context before reloading means the reload doesn't use the previous
				// context instance.
				mycontext = new departmentContext();
				remplir_griddet();
            }
            catch (Exception ex)
            { }
		}

		public object Myparent 
		{
			get
			{
				// If no parent was assigned, the first read takes it from ParentViewModel through
				// ISupportParentViewModel.
				if (_Myparent == null) _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
				return _Myparent;
			}
			set
			{
				if (_Myparent == value) return;
				_Myparent = value;
				RaisePropertyChanged("Myparent");
			}
		}
        /// <summary>
        /// Views bind to this property. remplir_postecharge swaps the backing collection and raises
        /// the notification itself.
        /// </summary>
        public ObservableCollection<postecharge> Listepostecharges
        {
            get
            {
                try
                {
                    return _Listepostecharges;
                }
                catch (Exception ex)
                { }
                return null;
            }
            set
            {
                _Listepostecharges = value;
                RaisePropertyChanged("Listepostecharges");
            }
        }
        /// <summary>
        /// Views bind to the centre list here. remplir_griddet and the constructors fill it through
        /// the backing field.
        /// </summary>
        public ObservableCollection<centrecharge> Listecentrecharges
		{ 
			get	
			{
				try
				{
					return _Listecentrecharges;
				}
				catch (Exception ex)
				{ }
				return null;
			}
            
			set 
			{ 
				_Listecentrecharges = value; 
				RaisePropertyChanged("Listecentrecharges"); 
			} 
		}
        
       
    }
}
