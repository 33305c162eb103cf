/*
 * Collects the payments recorded against one document into a list for display, and also holds the
 * commands and selection properties of the payment journal screen. Both whole payments and their
 * detail lines are collected. Changing the selected document type, or the date, reloads the
 * documents through afficherdocument. The type chosen there also filters the payment queries. The
 * client and supplier lookup lists are rebuilt from the shared context on every read.
 */
#nullable disable
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;


using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;

using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
	public partial class journalreglementViewModel : ViewModelBase
	{
		/// <summary>
		/// Builds one row per payment header and then one per payment detail line whose documentid
		/// and typeid match, so header rows come first. isvente picks the c-prefixed tables,
		/// otherwise the f-prefixed ones. Documentid and numero are copied onto every row
		/// unchanged.
		/// </summary>
		private ObservableCollection<MyReglementInfo> GetReglementInfo(long Documentid, long numero, bool isvente)
		{
			ObservableCollection<MyReglementInfo> reglements = new ObservableCollection<MyReglementInfo>();

			// Detail lines are matched to their mode, status and agency labels through these sets
			// by id, while header rows read the labels through navigation properties.
			var agencebs = mycontext.agencebs;
			var modereglements = mycontext.modereglements;
			var statusreglements = mycontext.statusreglements;

			try
			{
				if (isvente)
				{
					// SelectedTypeDoc must be non-null here, since the filter reads its typeid.
					var fichesuivedetInfo = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.documentid == Documentid && x.typeid == SelectedTypeDoc.typeid));
					if (fichesuivedetInfo.Any())
					{
						foreach (var item in fichesuivedetInfo) 
						{								
							MyReglementInfo data = new MyReglementInfo()
							{
								MyDocumentReglementInfoid = Documentid,
								id = item.creglementid,
								numero = numero,
								date = item.date,
								montant = item.montant,
								montantrs = item.montantrs,
								montantnet = item.montantnet,
								mode = item.modereglement.libelle,
								status = item.statusreglement.libelle,
								agence = item.agenceb.libelle,
								echeance = item.echeance
							};
							reglements.Add(data);
						}
					}
					var t = creglementdet.GetcreglementdetInfo(mycontext.creglementdets.Where(x => x.documentid == Documentid && x.typeid == SelectedTypeDoc.typeid));
					if (t.Any())
					{
						foreach (var item in t) 
						{
							// Each label is found through the parent payment's id. FirstOrDefault
							// gives null when no row matches, and reading libelle then throws into
							// the catch below.
							string mode = modereglements.Where(x => x.modereglementid == item.creglement.modereglementid).FirstOrDefault().libelle;
							string statut = statusreglements.Where(x => x.statusreglementid == item.creglement.statusreglementid).FirstOrDefault().libelle;
							string agence = agencebs.Where(x => x.agencebid == item.creglement.agencebid).FirstOrDefault().libelle;
							// Net is derived here rather than read: a detail with montant 1000 and
							// montantrs 50 gives montantnet 950. Date and due date come from the
							// parent payment.
							MyReglementInfo data = new MyReglementInfo()
							{
								MyDocumentReglementInfoid = Documentid,
								id = item.creglementdetid,
								numero = numero,
								date = item.creglement.date,
								montant = item.montant,
								montantrs = item.montantrs,
								montantnet = item.montant - item.montantrs,
								mode = mode,
								status = statut,
								agence = agence,
								echeance = item.creglement.echeance
							};
							reglements.Add(data);
						}
					}
				}
				else
				{
					// The supplier side mirrors the sales branch field for field, using the
					// freglement tables and their detail lines.
					var fichesuivedetInfo = freglement.GetfichesuivedetInfo(mycontext.freglements.Where(x => x.documentid == Documentid && x.typeid == SelectedTypeDoc.typeid));
					if (fichesuivedetInfo.Any())
					{
						foreach (var item in fichesuivedetInfo)
						{								
							MyReglementInfo data = new MyReglementInfo()
							{
								MyDocumentReglementInfoid = Documentid,
								id = item.freglementid,
								numero = numero,
								date = item.date,
								montant = item.montant,
								montantrs = item.montantrs,
								montantnet = item.montantnet,
								mode = item.modereglement.libelle,
								status = item.statusreglement.libelle,
								agence = item.agenceb.libelle,
								echeance = item.echeance
							};
							reglements.Add(data);
						}
					}
					var t = freglementdet.GetfreglementdetInfo(mycontext.freglementdets.Where(x => x.documentid == Documentid && x.typeid == SelectedTypeDoc.typeid));
					if (t.Any()) 
					{
						foreach (var item in t)
						{
							string mode = modereglements.Where(x => x.modereglementid == item.freglement.modereglementid).FirstOrDefault().libelle;
							string statut = statusreglements.Where(x => x.statusreglementid == item.freglement.statusreglementid).FirstOrDefault().libelle;
							string agence = agencebs.Where(x => x.agencebid == item.freglement.agencebid).FirstOrDefault().libelle;
							// As in the sales branch, net is montant minus montantrs, and date and
							// due date are taken from the parent freglement.
							MyReglementInfo data = new MyReglementInfo()
							{
								MyDocumentReglementInfoid = Documentid,
								id = item.freglementdetid,
								numero = numero,
								date = item.freglement.date,
								montant = item.montant,
								montantrs = item.montantrs,
								montantnet = item.montant - item.montantrs,
								mode = mode,
								status = statut,
								agence = agence,
								echeance = item.freglement.echeance
							};
							reglements.Add(data);
						}
					}
				}

				// When mycalcul.Count gives zero, the result becomes null instead of an empty
				// list, so callers must test for null.
				if (mycalcul.Count(reglements) == 0)//Aucune echeance trouvé
				{
					reglements = null;
				}
			}
			catch (Exception) { }

			// Any exception is swallowed, so the returned list may hold only the rows added before
			// the failure.
			return reglements;
		}

		[DevExpress.Mvvm.DataAnnotations.CommandAttribute]
		public void SelectAll(SfDataGrid obj)
		{
			if (obj != null)
			{
				// Takes the grid's SelectedItems as the current selection. A null grid leaves the
				// previous selection in place.
				Selecteddocumentinfodet = obj.SelectedItems;
			}
		}

		public bool IsBusy { get; set; }

		[DevExpress.Mvvm.DataAnnotations.CommandAttribute]
		public void MyClose(object obj)
		{
			try
			{
				// Removes this screen's entry from the shared default menu by its view id. Any
				// failure is ignored.
				DevAVDbViewModel.DefaultMenu.RemoveByid("journalreglementView");
			}
			catch (Exception) { }
		}

		[DevExpress.Mvvm.DataAnnotations.CommandAttribute]
		public void Close(Window mywindow)
		{
			try
			{
				// Errors while closing the window are shown to the user rather than rethrown.
				mywindow.Close();
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}
		}

		[DevExpress.Mvvm.DataAnnotations.CommandAttribute]
		public void afficher() { }

		public TypeReglementDoc SelectedTypeDoc
		{
			get { return _selectedTypeDoc; }
			set
			{
				// The equality guard skips both the notification and the reload when the same type
				// is set again.
				if (_selectedTypeDoc == value)
				{
					return;
				}
				_selectedTypeDoc = value;
				RaisePropertyChanged("SelectedTypeDoc");
				if (_selectedTypeDoc != null)
				{
					try
					{
						// Reloads the documents for the new type. Setting null notifies but does
						// not reload.
						afficherdocument(0, 0);
					}
					catch (Exception ex)
					{
						DXMessageBox.Show(ex.Message);
					}
				}
			}
		}


		[DevExpress.Mvvm.DataAnnotations.CommandAttribute]
		public void DateChange()
		{
			try
			{
				// Runs the same reload as a type change, with errors shown in a message box.
				afficherdocument(0, 0);
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}
		}

		[DevExpress.Mvvm.DataAnnotations.CommandAttribute]
		public void Filtreclt(long cltid)
		{
		}

		public Galvalia.Model.client SelectedClient
		{
			get { return _SelectedClient; }
			set
			{
				if (_SelectedClient == value)
				{
					return;
				}
				// Only stores and notifies; choosing a client triggers no reload here.
				_SelectedClient = value;
				RaisePropertyChanged("SelectedClient");
			}
		}

		public Galvalia.Model.fournisseur SelectedFournisseur
		{
			get { return _SelectedFournisseur; }
			set
			{
				if (_SelectedFournisseur == value)
				{
					return;
				}
				_SelectedFournisseur = value;
				RaisePropertyChanged("SelectedFournisseur");
			}
		}
		public virtual long Myclientid { get; set; }

		public virtual long Myfournisseurid { get; set; }

		public ObservableCollection<Galvalia.Model.client> LookUpclients
		{
			get
			{
				try
				{
					// Each read queries the context again and returns a new collection, or null if
					// the query throws.
					return new ObservableCollection<Galvalia.Model.client>(Galvalia.Model.client.GetclientInfo(mycontext.clients,false));
				}
				catch (Exception) { }
				return null;
			}
			set
			{
				// Stores the value and raises the notification, so bound controls read the getter
				// again, which builds its list from the context.
				_LookUpclients = value;
				RaisePropertyChanged("LookUpclients");
			}
		}

		public ObservableCollection<Galvalia.Model.fournisseur> LookUpfournisseurs
		{
			get
			{
				try
				{
					// Like the client list, this is rebuilt from the context on every read and is
					// null when the query throws.
					return new ObservableCollection<Galvalia.Model.fournisseur>(Galvalia.Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
				}
				catch (Exception) { }
				return null;
			}
			set
			{
				_LookUpfournisseurs = value;
				RaisePropertyChanged("LookUpfournisseurs");
			}
		}
	}
}
