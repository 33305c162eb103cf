/*
 * Opens a journal row's source document in its own detail tab. The Edit command reads the row's
 * typeid and, for each type it handles, builds a key from a type prefix plus docid and a caption
 * from a label plus docnumero. It then creates the matching view model from a ViewModelInitInfo
 * and that key, and links the view model back to this one through ParentViewModel. Finally it
 * gives Showdetail on DevAVDbViewModel.DefaultMenu a TabItem that wraps the matching view. A null
 * row or an unhandled typeid opens nothing, and any exception is shown in a message box instead of
 * propagating.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using Microsoft.Win32;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection.Emit;
using System.ServiceProcess;
using System.Timers;
using DXMessageBox = DevExpress.Xpf.Core.DXMessageBox;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// This is an ordinary (non-POCO) view model.
    /// </summary>
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// The DevExpress MVVM Command attribute exposes this method as a bindable command, so a
        /// grid row or button can call it with the selected journal row as the parameter.
        /// </summary>
        [Command]
        public void Edit(Galvalia.Model.journalproduit projectionEntity)
        {
            // Everything sits inside one try block, so a failure in any case stops that document
            // from opening and surfaces only as a message box.
            try
            {
                object obj;
                // The key string is passed both to the view model's Create call and to the
                // TabItem, so the same document id yields the same key in both places.
                string str = "";
                // The caption is the visible tab text, combining a readable document label with
                // the row's docnumero rather than its internal id.
                string str2 = "";
                // With a null row nothing is created and no tab is shown, and no message box
                // appears either.
                if (projectionEntity != null)
                {
                    // Every case shares this one init object, and only PrimaryKey varies per row,
                    // carrying the document's docid. The other settings are fixed for all document
                    // types.
                    ViewModelInitInfo info = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = 0,
                        PrimaryKey = projectionEntity.docid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    // Only the listed typeid values open anything. Any other value, such as 4, 6,
                    // 9, 10 or 14, falls out of the switch silently.
                    switch (projectionEntity.typeid)
                    {
                        case 0:
                            {
                                // For example, typeid 0 with docid 42 gives the key "cdevis 42",
                                // and the caption is "Devis CLient " followed by the row's
                                // docnumero.
                                str = $"cdevis {projectionEntity.docid}";
                                str2 = $"Devis CLient {projectionEntity.docnumero}";
                                // The parent is assigned through dynamic, so the property is
                                // resolved at run time. If Create returned null, or a type without
                                // a settable ParentViewModel, a RuntimeBinderException reaches the
                                // catch and no tab opens.
                                obj = cdevisViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                // The view is constructed with the new view model already as its
                                // DataContext, and only then is it handed to the menu. The parent
                                // link is therefore set before the view is shown.
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cdevisView() { DataContext = obj }, str2, str));
                                break;
                            }

                        case 1:
                            {
                                // For example, typeid 1 with docid 42 gives the key "ccommande 42"
                                // and opens the customer order editor.
                                str = $"ccommande {projectionEntity.docid}";
                                str2 = $"Commande CLient {projectionEntity.docnumero}";
                                obj = ccommandeViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.ccommandeView() { DataContext = obj }, str2, str));
                                break;
                            }

                        case 2:
                            {
                                str = $"cbl {projectionEntity.docid}";
                                str2 = $"BL CLient {projectionEntity.docnumero}";
                                obj = cblViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cblView() { DataContext = obj }, str2, str));
                                break;
                            }
                        case 3:
                            {
                                str = $"cfacture {projectionEntity.docid}";
                                str2 = $"Facture CLient {projectionEntity.docnumero}";
                                obj = cfactureViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cfactureView() { DataContext = obj }, str2, str));
                                break;
                            }

                        // Typeid 5 is the customer return case, and the key is built from the
                        // "cbr" prefix.
                        case 5:
                            {
                                str = $"cbr {projectionEntity.docid}";
                                str2 = $"Retour CLient {projectionEntity.docnumero}";
                                obj = cbrViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cbrView() { DataContext = obj }, str2, str));
                                break;
                            }
                        case 7:
                            {
                                // Typeids 7 and 8 open stock movement documents through
                                // bonsortieViewModel and bonentreeViewModel respectively.
                                str = $"bonsortie {projectionEntity.docid}";
                                str2 = $"Bon Sortie {projectionEntity.docnumero}";
                                obj = bonsortieViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.bonsortieView() { DataContext = obj }, str2, str));
                                break;
                            }
                        case 8:
                            {
                                str = $"bonentree {projectionEntity.docid}";
                                str2 = $"Avoir Fournisseur {projectionEntity.docnumero}";
                                // In this case the parent assignment and the Showdetail call share
                                // one line, but the order is the same as in the other cases.
                                obj = bonentreeViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this; DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.bonentreeView() { DataContext = obj }, str2, str));
                                break;
                            }

                        case 11:
                            {
                                // Typeid 11 opens the manufacturing order editor, and its caption
                                // uses the "Ordre de fabrication" label.
                                str = $"fichesuiveuse {projectionEntity.docid}";
                                str2 = $"Ordre de fabrication {projectionEntity.docnumero}";
                                obj = fichesuiveuseViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fichesuiveuseView() { DataContext = obj }, str2, str));
                                break;
                            }

                        case 12:
                            {
                                // Typeids 12 through 18 mirror the customer cases on the supplier
                                // side, with "f"-prefixed keys and "Fournisseur" captions.
                                str = $"fdevis {projectionEntity.docid}";
                                str2 = $"Devis Fournisseur {projectionEntity.docnumero}";
                                obj = fdevisViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fdevisView() { DataContext = obj }, str2, str));
                                break;
                            }

                        case 13:
                            {
                                str = $"fcommande {projectionEntity.docid}";
                                str2 = $"Commande Fournisseur {projectionEntity.docnumero}";
                                obj = fcommandeViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fcommandeView() { DataContext = obj }, str2, str));
                                break;
                            }

                        case 15:
                            {
                                str = $"fbl {projectionEntity.docid}";
                                str2 = $"BL Fournisseur {projectionEntity.docnumero}";
                                obj = fblViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fblView() { DataContext = obj }, str2, str));
                                break;
                            }
                        case 16:
                            {
                                str = $"ffacture {projectionEntity.docid}";
                                str2 = $"Facture Fournisseur {projectionEntity.docnumero}";
                                obj = ffactureViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.ffactureView() { DataContext = obj }, str2, str));
                                break;
                            }
                        case 17:
                            {


                                str = $"fbr {projectionEntity.docid}";
                                str2 = $"Retour Fournisseur {projectionEntity.docnumero}";
                                obj = fbrViewModel.Create(null, info, str);
                                (obj as dynamic) .ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.fbrView() { DataContext = obj }, str2, str));
                                break;
                            }
                        case 18:
                            {
                                str = $"favoir {projectionEntity.docid}";
                                // This caption is word-for-word the same as the one built for
                                // typeid 8, so the two tabs are told apart by their keys ("favoir"
                                // versus "bonentree").
                                str2 = $"Avoir Fournisseur {projectionEntity.docnumero}";
                                obj = favoirViewModel.Create(null, info, str);
                                (obj as dynamic).ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.favoirView() { DataContext = obj }, str2, str));

                            }
                            // In this last case the break sits after the closing brace but still
                            // ends case 18, so control does not fall through.
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the exception's message text is shown. The stack trace and inner exceptions
                // are not shown, and Edit returns normally to its caller.
                DXMessageBox.Show(exception.Message);
            }
        }
    }
}
