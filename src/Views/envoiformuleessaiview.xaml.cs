/*
 * Dialog window that records the sending of one test record: its date, delivery mode, theoretical
 * and measured pH, and description. The constructor copies those values from the passed entity
 * into bound properties and text boxes. The add button validates them, reloads the record by id in
 * a fresh context, writes the values back and saves inside a transaction. On success it exposes
 * the saved entity through MyEssai and returns DialogResult true; cancel returns false. The
 * delivery-mode lookup is loaded lazily through a separate long-lived context and reloaded after
 * the add-mode window closes.
 */
using System;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
       /// <summary> 
       /// Logique d'interaction pour envoiformuleessaiview.xaml 
       /// </summary> 
       public partial class envoiformuleessaiView : Window, INotifyPropertyChanged
       {
              /// <summary>
              /// Created on first read and used only for lookup queries; saving in btadd_Click uses
              /// its own short-lived context.
              /// </summary>
              private departmentContext _context;
              protected departmentContext mycontext
              {
                     get { return _context ?? (_context = new departmentContext()); }
                     set
                     {
                            _context = value;
                            RaisePropertyChanged("mycontext");
                     }
              }
              public event PropertyChangedEventHandler PropertyChanged;
              private void RaisePropertyChanged(string propertyName)
              {
                     if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
              }
              private nomenclatureessai Entity { get; set; }

              public envoiformuleessaiView(nomenclatureessai _Entity)
              {
                     try
                     {
                            InitializeComponent();
                            // The window is its own DataContext, so XAML bindings resolve
                            // Mydateenvoi, Mymodelivraisonid and LookUpmodelivraisons on this
                            // class.
                            DataContext = this;
                            Entity = _Entity;
                            Title = "Envoi Essai " + Entity.nomenclatureessaicode;
                            Mydateenvoi = Entity.dateenvoi;
                            // Mydateenvoi is an auto-property with no change notification, so the
                            // event is raised by hand for bindings that already read it during
                            // InitializeComponent.
                            RaisePropertyChanged("Mydateenvoi");
                            Mymodelivraisonid = Entity.modelivraisonid;
                            // The pH and description fields are filled directly rather than bound,
                            // and btadd_Click reads them back from Text.
                            txtphtheo.Text = Entity.ph;
                            txtphreel.Text = Entity.phreel;
                            txtdescription.Text = Entity.description;
                     }
                     catch (Exception ex)
                     {

                     }
              }
              private int? _Mymodelivraisonid;
              public int? Mymodelivraisonid
              {
                     get { return _Mymodelivraisonid; }
                     set
                     {
                            if (_Mymodelivraisonid == value)
                                   return;
                            _Mymodelivraisonid = value;
                            RaisePropertyChanged("Mymodelivraisonid");
                     }
              }
              private List<modelivraison> _LookUpmodelivraisons;
              public List<modelivraison> LookUpmodelivraisons
              {
                     get
                     {
                            try
                            {
                                   // The query runs on the first read only; if it throws, the
                                   // field stays null and the next read tries again.
                                   if (_LookUpmodelivraisons == null)
                                   {
                                          _LookUpmodelivraisons = mycontext.modelivraisons.AsNoTracking().ToList();
                                   }
                            }
                            catch (Exception ex)
                            {

                            }
                            return _LookUpmodelivraisons;
                     }
                     set
                     {
                            // This is a reference comparison, so a freshly queried list always
                            // replaces the old one and raises the notification.
                            if (_LookUpmodelivraisons == value)
                                   return;
                            _LookUpmodelivraisons = value;
                            RaisePropertyChanged("LookUpmodelivraisons");
                     }
              }
              public DateTime? Mydateenvoi { get; set; }
              /// <summary>
              /// Set only after a successful save, so callers should read it only when the dialog
              /// returned true.
              /// </summary>
              public nomenclatureessai MyEssai { get; set; }
              private void btadd_Click(object sender, RoutedEventArgs e)
              {

                     try
                     {
                            if (Entity == null)
                            {
                                   return;
                            }
                            // The date is checked before the mode, and either failure keeps the
                            // window open for correction.
                            if (!Mydateenvoi.HasValue)
                            {
                                   DXMessageBox.Show("Date Envoi Vide!");
                                   return;
                            }
                            if (!Mymodelivraisonid.HasValue)
                            {
                                   DXMessageBox.Show("Mode Envoi Vide!");
                                   return;
                            }
                            nomenclatureessai entitynomenclatureessai = null;
                            // The record is fetched again by id in a fresh context, so the
                            // database copy is the one updated, not the instance passed to the
                            // constructor.
                            using (var context = new departmentContext())
                            {

                                   try
                                   {
                                          entitynomenclatureessai = context.nomenclatureessais.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid).FirstOrDefault();
                                          var entitynomenclatures = entitynomenclatureessai.qte;
                                          context.Database.BeginTransaction();
                                          entitynomenclatureessai.dateenvoi = Mydateenvoi;
                                          entitynomenclatureessai.modelivraisonid = Mymodelivraisonid;
                                          entitynomenclatureessai.envoye = true;
                                          entitynomenclatureessai.ph = txtphtheo.Text;
                                          entitynomenclatureessai.phreel = txtphreel.Text;
                                          entitynomenclatureessai.description = txtdescription.Text;
                                          context.nomenclatureessais.Attach(entitynomenclatureessai);
                                          // Marking the entry Modified makes SaveChanges write
                                          // every mapped column, not just those assigned above.
                                          context.Entry(entitynomenclatureessai).State = EntityState.Modified;
                                          context.SaveChanges();
                                          // The commit comes after SaveChanges, so all written
                                          // values persist together or not at all.
                                          context.Database.CommitTransaction();
                                   }
                                   catch (Exception ex)
                                   {
                                          context.Database.RollbackTransaction();
                                          DXMessageBox.Show(ex.Message);
                                          // Nulling the entity signals failure to the check below,
                                          // which keeps the dialog open after the error message.
                                          entitynomenclatureessai = null;
                                   }
                            }
                            if (entitynomenclatureessai != null)
                            {
                                   MyEssai = entitynomenclatureessai;
                                   // DialogResult is what the caller that opened this as a dialog
                                   // receives to know the save succeeded.
                                   DialogResult = true;
                                   Close();
                            }

                     }
                     catch (Exception ex)
                     {
                            DXMessageBox.Show(ex.Message, "Error");
                     }
              }
              private void btn_Cancel_Click(object sender, RoutedEventArgs e)
              {
                     DialogResult = false;
                     Close();
              }
              private void view_PreviewKeyDown(object sender, KeyEventArgs e)
              {

              }
              private void Pp_Closed(object sender, EventArgs e)
              {
                     try
                     {
                            // Assigning through the property raises the change notification, so a
                            // mode added in the other window shows up in the lookup.
                            LookUpmodelivraisons = mycontext.modelivraisons.AsNoTracking().ToList();
                     }
                     catch (Exception ex)
                     {

                     }
              }
              private void btnewmode_Click(object sender, RoutedEventArgs e)
              {
                     try
                     {
                            var c = new addmodelivraisonView();
                            // The handler is attached before showing, so the lookup reloads
                            // whenever the add-mode window closes.
                            c.Closed += Pp_Closed;
                            mydbinit.Showwindow(c);
                     }
                     catch (Exception ex)
                     {

                     }
              }
       }
}
