/*
 * Keeps the list of couleur records for a colour-editing screen, plus one edit buffer,
 * Selectedcouleur, that the detail form binds to. Selection changes go through
 * OnSelectedEntityChanged. It copies the selected row into the buffer and parses its stored code
 * into SelectedColor, or builds a blank couleur and sets ISNEW when nothing is selected. Saving
 * writes SelectedColor back as text, then inserts or updates through a short-lived
 * departmentContext, rejecting a libelle already used by another row, and finally refreshes and
 * reselects. Deleting is refused while a produit2 row still points at the colour.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.ComponentModel;
using Galvalia.Views;
using DevExpress.Mvvm.POCO;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;





namespace Galvalia.ViewModels {
	public class couleurCollectionViewModel : CollectionViewModel<couleur, int, IdepartmentContextUnitOfWork> {
							/// <summary>
							/// Created lazily by mycontext and then reused for the life of the view
							/// model; only the reference check in Delete reads it.
							/// </summary>
							departmentContext _context;
							public static couleurCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
								
								// Instances are built through ViewModelSource, whose generated
								// subclass gives the virtual properties below their change
								// notification.
								return ViewModelSource.Create(() => new couleurCollectionViewModel(unitOfWorkFactory));
							}
							/// <summary>
							/// Falls back to the application's factory when none is passed; the
							/// list is read from couleurs and ordered by couleurid.
							/// </summary>
							protected couleurCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.couleurs, query => query.OrderBy(x => x.couleurid)) {
									if(this is INotifyPropertyChanged){
										(this as INotifyPropertyChanged).PropertyChanged += Inpc_PropertyChanged;
									}
									
									

									_savecouleurCommand = new RelayCommand(ExecuteSavecouleur,SavecouleurCanExecute );
									ViewLoadedCommand = new DelegateCommand(ExecuteViewLoadedCommand);
									// Runs after both commands exist, so Selectedcouleur and
									// TileEdit are filled when the view first binds; with no
									// selection the buffer is a blank couleur.
									UpdateSelectedEntity();
							}

							private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e) {
							
							}

							public ICommand ViewLoadedCommand { get; private set; }
							public couleur couleurInfo = new couleur();
		
							void ExecuteViewLoadedCommand() {
								try {
									// A failed reload is swallowed, so the view still opens with
									// whatever list it had.
									Refresh();
								} catch (Exception) {
									
									
								}
				
							}
							public override void New() {
								// Clearing the selection makes the next save an insert, because
								// the following call leads to a blank couleur with ISNEW set to
								// true.
								SelectedEntity = null;
								UpdateSelectedEntity();
							
							}
							public override void Edit(couleur projectionEntity) {
						
							}
		
		protected departmentContext mycontext {
					get { return _context ?? (_context=new departmentContext()); }
					set {
						_context=value;
						this.RaisePropertyChanged(x => x.mycontext);
					}
				}

		protected override void OnSelectedEntityChanged() {
			base.OnSelectedEntityChanged();
			try {
				Busy=false;
				if (SelectedEntity != null) {
					Selectedcouleur = SelectedEntity;
					// couleurcode holds the text form of a WPF Color; for example, opaque red is
					// stored as "#FFFF0000" by ExecuteSavecouleur and parsed back here. A code
					// that cannot be parsed throws, the catch below swallows it, and ISNEW and
					// TileEdit keep their previous values.
					SelectedColor=(Color)ColorConverter.ConvertFromString(Selectedcouleur.couleurcode);
					this.RaisePropertyChanged(x => x.SelectedColor);
					ISNEW=false;
					// For example, couleurid 7 gives "Détails Couleur : 7".
					TileEdit="Détails Couleur : "+SelectedEntity.couleurid.ToString();
				} else {
					Selectedcouleur=new couleur();
					ISNEW=true;
					TileEdit="Couleur:Nouveau";
				}
				this.RaisePropertyChanged(x => x.TileEdit);

			} catch (Exception) {
				
			}
		
				
		}
		public override void UpdateSelectedEntity() {
			
			try {
				base.UpdateSelectedEntity();
				// Runs the override, which fills Selectedcouleur and TileEdit (a blank colour
				// when nothing is selected).
				OnSelectedEntityChanged();

			} catch (Exception) {

			}
		}
		public override void Delete(couleur projectionEntity) {
			
			try {
				if (projectionEntity == null) {
					return;
				}
				if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) {
					return;
				}
				
				// Any produit2 row with this couleurid blocks the delete. The check uses the
				// long-lived mycontext, while the delete itself runs on a fresh context.
				var queryBonus=mycontext.produit2s.Where(x=>x.couleurid==projectionEntity.couleurid).FirstOrDefault();
					if (queryBonus!=null){
						 DXMessageBox.Show("Suppression Impossible  Couleur Utilisé");
						 return;
					}
				
				using (var c = new departmentContext()) {
				
					try {
					
						// The raw delete runs in its own transaction; if it fails it is rolled
						// back without a message, and Refresh below still runs.
						c.Database.BeginTransaction();
						c.Database.ExecuteSqlRaw(
							"delete from couleurs  where couleurid={0}", projectionEntity.couleurid);
						c.Database.CommitTransaction();

					} catch (Exception) {
						c.Database.RollbackTransaction();
					}
				
				}
			   Refresh();
				
			} catch (Exception err) {
				DXMessageBox.Show(err.Message);
			}
			
			}
						public virtual couleur Selectedcouleur{ get; set; }
		
		
		public virtual string SelectedColorName { get; set; }

		Color selectedColor;
		public Color SelectedColor {
			get { return selectedColor; }
			set {
				selectedColor = value;

				this.RaisePropertyChanged(x => x.SelectedColor);


			}
		}

		Brush selectedBrush;
		public Brush SelectedBrush {
			get { return selectedBrush; }
			set {
				selectedBrush = value;
				this.RaisePropertyChanged(x => x.SelectedBrush);
			}
		}
						public virtual string TileEdit { get; set; }
						public virtual bool ISNEW { get; set; }
						RelayCommand _savecouleurCommand;
				public RelayCommand SavecouleurCommand {
					get { return _savecouleurCommand; }
					set { _savecouleurCommand=value; }
				}
		
				public bool CommandEnabled { get; set; }
				private bool Busy = false;

		private void ExecuteSavecouleur(Object o) {
			try {
				 // Color.ToString gives the #AARRGGBB text that OnSelectedEntityChanged parses
				 // back into SelectedColor.
				 Selectedcouleur.couleurcode = SelectedColor.ToString();
				this.RaisePropertyChanged(x => x.Selectedcouleur);
				// ISNEW comes from OnSelectedEntityChanged and is true only when no entity was
				// selected.
				if (ISNEW) {
					using (departmentContext context = new departmentContext()) {
						 // The libelle must be unique, so any existing row with the same
						 // couleurlibelle stops the insert.
						 var queryx=context.couleurs.Where(x=>x.couleurlibelle==Selectedcouleur.couleurlibelle).FirstOrDefault();
						 if (queryx!=null){
						 DXMessageBox.Show("Couleur Existe Déja");
						 return;
						 }
						// A new couleur instance is added instead of Selectedcouleur, so only
						// these four fields are copied and the key is assigned by the database,
						// then given back to Selectedcouleur.
						var added = context.couleurs.Add(new couleur {
							couleurlibelle = Selectedcouleur.couleurlibelle,
							description = Selectedcouleur.description,
                            couleurcode = Selectedcouleur.couleurcode,
							bloque = Selectedcouleur.bloque

						}).Entity;
						context.SaveChanges();
						Selectedcouleur.couleurid = added.couleurid;
					}
				} else {
					using (departmentContext d = new departmentContext()) {
						 // The row's own couleurid is excluded, so saving again with an unchanged
						 // libelle passes the check.
						 var queryupdate =d.couleurs.Where(x=>x.couleurlibelle==Selectedcouleur.couleurlibelle && x.couleurid!=Selectedcouleur.couleurid).FirstOrDefault();
						 if (queryupdate!=null){
							 DXMessageBox.Show("Couleur Existe Déja");
							 return;
						 }
					  
						// The buffer is attached to this fresh context and marked Modified, so EF
						// Core writes every mapped column from Selectedcouleur, not only the
						// changed ones.
						d.couleurs.Attach(Selectedcouleur);
						d.Entry(Selectedcouleur).State=EntityState.Modified;
						d.SaveChanges();
					}
				}
				
			} catch (Exception err) {
				DXMessageBox.Show(err.Message);
				return;
				
			}finally{
				// The finally block also runs after the duplicate-name returns and after the error
				// return, so in each case the list is reloaded and Selectedcouleur is selected
				// again.
				Refresh();
				SelectedEntity = Selectedcouleur;
				
				
			}
			
		}
		private bool SavecouleurCanExecute(Object o) {
			// Save is disabled while the buffer has no libelle.
			if (Selectedcouleur==null || string.IsNullOrEmpty(Selectedcouleur.couleurlibelle)) { return false;}
			return true;
		}
}
}
