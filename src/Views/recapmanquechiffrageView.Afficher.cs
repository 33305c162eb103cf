/*
 * Builds a grid of costing rows whose missing quantity is still above the proposed quantity,
 * optionally limited to a date range and a set of sites. Those rows are then folded by one or two
 * indicator axes picked in two combo boxes. Afficher reads view state held by the partial class:
 * Selectedsites, sites, datedebut, datefin, comboindicateur, comboindicateur2 and mycontext. It
 * writes back Listedets, the grid's ItemsSource, two column headers, a top-level grouping and two
 * group sums. Data goes from an EF Core query materialised with ToList, through in-memory LINQ
 * GroupBy that sums qtechiffre, qtedemande and qtemanque, into an ObservableCollection bound to
 * gridControl. A progress dialog held in the pb field is opened first and closed after the
 * try/catch.
 */
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Syncfusion.UI.Xaml.ScrollAxis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using System.Security.Policy;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for recapmanquechiffrageView.xaml
    /// </summary>

    public partial class recapmanquechiffrageView : UserControl
    {


        /// <summary>
        /// Affiche la recapitulation des manques des besoins cumules par chiffrage
        /// </summary>
        private void Afficher(object obj)
        {
           
                          
            // Any exception from the query, the grouping or the grid setup is caught below and
            // shown as a message box, so a failed load leaves the grid with whatever the last
            // successful steps assigned rather than crashing the view.
            try
            {
                // pb is a field, not a local, so the close step after the catch block can still
                // reach the dialog when an exception interrupts the try body.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                // Progress is reported in fixed steps (10, 20, 30, 50, 60, 100) tied to stages of
                // this method rather than to row counts, so the bar moves the same way whatever
                // the data volume.
                pb.UpdateProgress(10);

                       

                // initcolumns is called before any header is assigned; the code further down
                // reaches grid columns by the field names "libelle", "libelle2", "qtemanque" and
                // "qtedemande".
                initcolumns();

                // Only distsiteid is filled and used by the query below; it starts empty, so with
                // no selection the site filter is switched off.
                List<int> distsiteid = new List<int>();
                List<int> distaffid = new List<int>();
                List<int> distfrsid = new List<int>();
                List<int> distfamid = new List<int>();
                List<int> distsousfamid = new List<int>();


                // issite decides whether the query applies the site list at all; it starts true
                // and is cleared when filtering by site would change nothing.
                bool issite = true;


                // Selectedsites may be null when nothing has been picked, in which case distsiteid
                // stays empty.
                if (Selectedsites != null)
                {
                    // The list is recreated here so it holds exactly the ids of the current
                    // selection.
                    distsiteid = new List<int>();
                    // Each selected element is cast to site by the foreach, so the selection is
                    // expected to contain site objects.
                    foreach (site x in Selectedsites)
                    {
                        distsiteid.Add(x.siteid);
                    }
                }
                // Filtering is skipped when no site is selected or when every site is selected.
                // For example, with 3 sites, picking 0 or 3 gives issite false and all rows pass,
                // while picking 2 keeps issite true and restricts rows to those two siteid values.
                if ((distsiteid.Count == 0) || (distsiteid.Count == sites.Count)) { issite = false; }

                // The bounds are copied to locals that the query captures; EF Core sends them as
                // parameters, and a null bound disables that side of the date test through the
                // datedebut == null and datefin == null checks.
                DateTime? vdatedeb = datedebut;
                DateTime? vdatefin = datefin;

                // gp is the id of the first grouping axis, 0 when the combo is empty. Values acted
                // on below are 1 (product) and 2 (supplier). If EditValue held something other
                // than indicateurstat, the as-cast would yield null and reading id would throw,
                // ending in the catch block.
                int gp = comboindicateur.EditValue == null ? 0 : (comboindicateur.EditValue as indicateurstat).id;
                // gp2 is the id of the second axis, 0 when empty; the branches below act on 0
                // (affaire), 1 (product), 2 (supplier), 4, 5 and 6, and other values leave the
                // rows ungrouped.
                int gp2 = comboindicateur2.EditValue == null ? 0 : (comboindicateur2.EditValue as indicateurstat).id;

                // lbl becomes the header of the libelle column; "Affaire" is the default and
                // matches the case where gp is 0 and libelle is filled from affairelibelle.
                string lbl =(comboindicateur.EditValue == null) ? "Affaire" : (comboindicateur.EditValue as indicateurstat).libelle;
                // lbl2 becomes the header of the libelle2 column; "Produit" is the default used
                // when the second combo is empty.
                string lbl2 =(comboindicateur2.EditValue == null) ? "Produit" : (comboindicateur2.EditValue as indicateurstat).libelle;

                // The query below is the only database round trip; every later step works on the
                // materialised list in memory.
                pb.UpdateProgress(20);

                // A row is kept only when qtedemande > 0, qtemanque > 0 and qtepropose <
                // qtemanque. The date test is inclusive on both ends, and the site test uses
                // Contains, which EF Core turns into an IN list. AsNoTracking avoids attaching
                // these read-only view rows to the context. Sorting by the calendar day of
                // ficheproddate matters later: LINQ-to-Objects GroupBy keeps source order inside
                // each group, so every FirstOrDefault() below returns the row with the earliest
                // day in that group. Rows sharing a day keep the order the database returned.
                var mylist = mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x => x.qtedemande > 0 && (x.qtemanque)>0 
                 && (x.qtepropose)<(x.qtemanque)
                 && (datedebut==null || x.ficheproddate >= vdatedeb)
                 && (datefin==null || x.ficheproddate <= vdatefin)
                 && (issite == false || distsiteid.Contains(x.siteid))
                ).OrderBy(x => x.ficheproddate.Date).ToList();


                // From here mylist is an in-memory List, so the GroupBy calls below run as
                // LINQ-to-Objects with no further database access.
                pb.UpdateProgress(30);

                // valuelist starts as a copy of all fetched rows; any axis combination that
                // matches no branch below leaves it ungrouped, one grid line per source row.
                List<vdetficheprodchiffrage> valuelist = new List<vdetficheprodchiffrage>(mylist);

                // gp equal to 0 means no first axis was chosen; the second combo then decides the
                // fold, or the rows are folded by affaire alone.
                if (gp == 0)
                {
                    // Since gp is 0 here, any positive gp2 takes this branch. When gp2 is 0 or
                    // negative, the else branch below groups by affairelibelle only: libelle gets
                    // the affaire label, libelle2 the first row's component label, and the three
                    // quantities are summed. That single-key case also copies reference and
                    // qtestock from the first row; summing stock would count the same stock once
                    // per row.
                    if (gp2 > 0 && gp2 != gp)
                    {
                        // With gp2 = 1, rows are grouped by the pair (produitcmpid,
                        // affairelibelle), so each affaire/component pair gets one line with its
                        // quantities summed. For example, two rows for the same component and
                        // affaire with qtemanque 3 and 5 give one line with qtemanque 8, and
                        // descriptive fields come from the earliest row. gp2 = 2 pairs affaire
                        // with frscmpid and puts the supplier label in libelle2; gp2 = 4, 5 and 6
                        // pair the component with sub-family, family and brand ids.
                        if (gp2 == 1)
                        {
                            //group par produit---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(

                             mylist.GroupBy(x => new { x.produitcmpid, x.affairelibelle }).Select(x => new vdetficheprodchiffrage

                             {
                                 affairelibelle = x.FirstOrDefault().affairelibelle,
                                 chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                 produitid = x.FirstOrDefault().produitid,
                                 produitcode = x.FirstOrDefault().produitcode,
                                 produitlibelle = x.FirstOrDefault().produitlibelle,
                                 produitcmpid = x.FirstOrDefault().produitcmpid,
                                 produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                 produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                 libelle = x.FirstOrDefault().affairelibelle,
                                 libelle2 = x.FirstOrDefault().produitcmplibelle,
                                 sitelibelle = x.FirstOrDefault().sitelibelle,
                                 ficheproddate = x.FirstOrDefault().ficheproddate,
                                 datecreation = x.FirstOrDefault().datecreation,
                                 frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                 famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                 sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                 marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                 produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                 qtechiffre = x.Sum(j => j.qtechiffre),
                                 qtedemande = x.Sum(j => j.qtedemande),
                                 qtemanque = x.Sum(j => j.qtemanque),
                             }

                             ));

                        }
                        else if (gp2 == 2)
                        {
                            //group par fournisseur---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(

                             mylist.GroupBy(x => new { x.affairelibelle, x.frscmpid}).Select(x => new vdetficheprodchiffrage

                             {
                                 affairelibelle = x.FirstOrDefault().affairelibelle,
                                 chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                 produitid = x.FirstOrDefault().produitid,
                                 produitcode = x.FirstOrDefault().produitcode,
                                 produitlibelle = x.FirstOrDefault().produitlibelle,
                                 produitcmpid = x.FirstOrDefault().produitcmpid,
                                 produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                 produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                 libelle = x.FirstOrDefault().affairelibelle,
                                 libelle2 = x.FirstOrDefault().frscmplibelle,
                                 sitelibelle = x.FirstOrDefault().sitelibelle,
                                 ficheproddate = x.FirstOrDefault().ficheproddate,
                                 datecreation = x.FirstOrDefault().datecreation,
                                 frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                 famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                 sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                 marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                 produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                 qtechiffre = x.Sum(j => j.qtechiffre),
                                 qtedemande = x.Sum(j => j.qtedemande),
                                 qtemanque = x.Sum(j => j.qtemanque),
                             }

                             ));
                        }

                        else if (gp2 == 4)
                        {
                            //group par sous-famille---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(
                             mylist.GroupBy(x => new { x.produitcmpid, x.sousfamillecmpid }).Select(x => new vdetficheprodchiffrage

                             {
                             }
                             ));
                        }
                        else if (gp2 == 5)
                        {
                            //group par famille---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(
                             mylist.GroupBy(x => new { x.produitcmpid, x.famillecmpid}).Select(x => new vdetficheprodchiffrage

                             {
                             }
                             ));
                        }

                        else if (gp2 == 6)
                        {
                            //group par marque---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(
                             mylist.GroupBy(x => new { x.produitcmpid, x.marquecmpid}).Select(x => new vdetficheprodchiffrage
                             {
                             }
                             ));
                        }

                    }


                    else
                    {
                        //group par affaire---------------------------------------------------------
                        valuelist = new List<vdetficheprodchiffrage>(

                             mylist.GroupBy(x => new { x.affairelibelle }).Select(x => new vdetficheprodchiffrage

                             {
                                 produitid = x.FirstOrDefault().produitid,
                                 produitcode = x.FirstOrDefault().produitcode,
                                 produitlibelle = x.FirstOrDefault().produitlibelle,
                                 produitcmpid = x.FirstOrDefault().produitcmpid,
                                 produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                 produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                 libelle = x.FirstOrDefault().affairelibelle,
                                 libelle2 = x.FirstOrDefault().produitcmplibelle,
                                 sitelibelle = x.FirstOrDefault().sitelibelle,
                                 ficheproddate = x.FirstOrDefault().ficheproddate,
                                 datecreation = x.FirstOrDefault().datecreation,
                                 frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                 famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                 sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                 marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                 produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                 reference = x.FirstOrDefault().reference,
                                 qtechiffre = x.Sum(j => j.qtechiffre),
                                 qtedemande = x.Sum(j => j.qtedemande),
                                 qtemanque = x.Sum(j => j.qtemanque),
                                 qtestock = x.FirstOrDefault().qtestock
                             }

                             ));
                    }
                }



                // A positive gp selects the first axis; only 1 and 2 have a case, so any other
                // positive id leaves valuelist as the ungrouped copy of all rows.
                if (gp > 0)
                {

                    // Each case first checks that the second axis differs from the first; choosing
                    // the same axis twice falls through to a single-key grouping on that axis.
                    switch (gp)
                    {
                        // gp = 1 groups by component. When gp2 is also 1, the else branch groups
                        // by produitcmpid alone, sums the three quantities and copies reference
                        // and qtestock from the earliest row. The label shows in libelle, and
                        // libelle2 is left unset.
                        case 1:

                        //group par produit+++++++++++++++++++++++++++++++++++++++++++++++


                        if (gp2 >= 0 && gp2 != gp)
                        {
                            // With the default second axis (gp2 = 0), rows are grouped by
                            // (produitcmpid, affairelibelle): libelle carries the component label
                            // and libelle2 the affaire label. This swaps the order used when gp is
                            // 0 and gp2 is 1, so the top-level grid group becomes the component.
                            // gp2 = 2 instead pairs the component with frscmpid and puts the
                            // supplier label in libelle2.
                            if (gp2 == 0)
                            {
                                //group par affaire---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.produitcmpid, x.affairelibelle }).Select(x => new vdetficheprodchiffrage
                                 {
                                     affairelibelle = x.FirstOrDefault().affairelibelle,
                                     produitid = x.FirstOrDefault().produitid,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle2 = x.FirstOrDefault().affairelibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque)

                                 }
                                 ));

                            }
                            else

                            if (gp2 == 2)
                            {
                                //group par fournisseur---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.produitcmpid, x.frscmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                     produitid = x.FirstOrDefault().produitid,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle2 = x.FirstOrDefault().frscmplibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque)
                                 }
                                 ));
                            }
                            else


                            if (gp2 == 4)
                            {
                                //group par sous-famille---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.produitcmpid, x.sousfamillecmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                 }
                                 ));
                            }
                            else


                            if (gp2 == 5)
                            {
                                //group par famille---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.produitcmpid, x.famillecmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                 }
                                 ));
                            }
                            else


                            if (gp2 == 6)
                            {
                                //group par marque---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.produitcmpid, x.marquecmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                 }
                                 ));
                            }

                        }
                        else
                        {
                            //group par produit---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(

                             mylist.GroupBy(x => new { x.produitcmpid }).Select(x => new vdetficheprodchiffrage
                             {
                                 produitid = x.FirstOrDefault().produitid,
                                 produitcode = x.FirstOrDefault().produitcode,
                                 produitlibelle = x.FirstOrDefault().produitlibelle,
                                 produitcmpid = x.FirstOrDefault().produitcmpid,
                                 produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                 produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                 libelle = x.FirstOrDefault().produitcmplibelle,
                                 sitelibelle = x.FirstOrDefault().sitelibelle,
                                 ficheproddate = x.FirstOrDefault().ficheproddate,
                                 datecreation = x.FirstOrDefault().datecreation,
                                 frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                 famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                 sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                 marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                 produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                 reference = x.FirstOrDefault().reference,
                                 qtechiffre = x.Sum(j => j.qtechiffre),
                                 qtedemande = x.Sum(j => j.qtedemande),
                                 qtemanque = x.Sum(j => j.qtemanque),
                                 qtestock = x.FirstOrDefault().qtestock
                             }

                             ));

                        }
                        // Leaving case 1 skips case 2; valuelist now holds the product-based fold
                        // chosen above.
                        break;

                        // gp = 2 groups by supplier id frscmpid, with the supplier label always in
                        // libelle. When gp2 is also 2, the else branch groups by frscmpid alone,
                        // sums the quantities, and takes reference, qtestock and libelle2 (the
                        // component label) from the earliest row of each supplier.
                        case 2:
                        //group par fournisseur+++++++++++++++++++++++++++++++++++++++++++++++
                        if (gp2 >= 0 && gp2 != gp)
                        {
                            // Each gp2 value here pairs frscmpid with a second key and places that
                            // key's label in libelle2: 0 pairs it with affairelibelle, 1 with
                            // produitcmpid, 4 with sousfamillecmpid, 5 with famillecmpid and 6
                            // with marquecmpid. Quantities are summed per pair. For example,
                            // supplier A with two sub-families gives two lines, each summing only
                            // its own rows.
                            if (gp2 == 0)
                            {
                                //group par affaire---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.frscmpid, x.affairelibelle }).Select(x => new vdetficheprodchiffrage
                                 {
                                     affairelibelle = x.FirstOrDefault().affairelibelle,
                                     chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                     produitid = x.FirstOrDefault().produitid,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().frscmplibelle,
                                     libelle2 = x.FirstOrDefault().affairelibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque),

                                 }
                                 ));

                            }
                            else

                               if (gp2 == 1)
                            {
                                //group par produit---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.frscmpid, x.produitcmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                     produitid = x.FirstOrDefault().produitid,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().frscmplibelle,
                                     libelle2 = x.FirstOrDefault().produitcmplibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque),

                                 }
                                 ));
                            }

                            else


                            if (gp2 == 4)
                            {
                                //group par sous-famille---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.frscmpid, x.sousfamillecmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                     produitid = x.FirstOrDefault().produitid,
                                     chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().frscmplibelle,
                                     libelle2 = x.FirstOrDefault().sousfamillecmplibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque),

                                 }
                                 ));
                            }
                            else


                            if (gp2 == 5)
                            {
                                //group par famille---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.frscmpid, x.famillecmpid}).Select(x => new vdetficheprodchiffrage
                                 {
                                     produitid = x.FirstOrDefault().produitid,
                                     chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().frscmplibelle,
                                     libelle2 = x.FirstOrDefault().famillecmplibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque),

                                 }
                                 ));
                            }

                            else


                            if (gp2 == 6)
                            {
                                //group par marque---------------------------------------------------------
                                valuelist = new List<vdetficheprodchiffrage>(
                                 mylist.GroupBy(x => new { x.frscmpid, x.marquecmpid }).Select(x => new vdetficheprodchiffrage
                                 {
                                     produitid = x.FirstOrDefault().produitid,
                                     chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                     produitcode = x.FirstOrDefault().produitcode,
                                     produitlibelle = x.FirstOrDefault().produitlibelle,
                                     produitcmpid = x.FirstOrDefault().produitcmpid,
                                     produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                     produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                     libelle = x.FirstOrDefault().frscmplibelle,
                                     libelle2 = x.FirstOrDefault().marquecmplibelle,
                                     sitelibelle = x.FirstOrDefault().sitelibelle,
                                     ficheproddate = x.FirstOrDefault().ficheproddate,
                                     datecreation = x.FirstOrDefault().datecreation,
                                     frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                     famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                     sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                     marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                     produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                     qtechiffre = x.Sum(j => j.qtechiffre),
                                     qtedemande = x.Sum(j => j.qtedemande),
                                     qtemanque = x.Sum(j => j.qtemanque),


                                 }
                                 ));
                            }

                        }
                        else
                        {
                            //group par fournisseur---------------------------------------------------------
                            valuelist = new List<vdetficheprodchiffrage>(

                             mylist.GroupBy(x => new { x.frscmpid }).Select(x => new vdetficheprodchiffrage
                             {
                                 produitid = x.FirstOrDefault().produitid,
                                 chiffragenumero = x.FirstOrDefault().chiffragenumero,
                                 produitcode = x.FirstOrDefault().produitcode,
                                 produitlibelle = x.FirstOrDefault().produitlibelle,
                                 produitcmpid = x.FirstOrDefault().produitcmpid,
                                 produitcmpcode = x.FirstOrDefault().produitcmpcode,
                                 produitcmplibelle = x.FirstOrDefault().produitcmplibelle,
                                 libelle = x.FirstOrDefault().frscmplibelle,
                                 libelle2 = x.FirstOrDefault().produitcmplibelle,
                                 sitelibelle = x.FirstOrDefault().sitelibelle,
                                 ficheproddate = x.FirstOrDefault().ficheproddate,
                                 datecreation = x.FirstOrDefault().datecreation,
                                 frscmplibelle = x.FirstOrDefault().frscmplibelle,
                                 famillecmplibelle = x.FirstOrDefault().famillecmplibelle,
                                 sousfamillecmplibelle = x.FirstOrDefault().sousfamillecmplibelle,
                                 marquecmplibelle = x.FirstOrDefault().marquecmplibelle,
                                 produitcmpreference = x.FirstOrDefault().produitcmpreference,
                                 reference = x.FirstOrDefault().reference,
                                 qtechiffre = x.Sum(j => j.qtechiffre),
                                 qtedemande = x.Sum(j => j.qtedemande),
                                 qtemanque = x.Sum(j => j.qtemanque),
                                 qtestock = x.FirstOrDefault().qtestock
                             }

                             ));

                        }
                        // End of the supplier case; no default case exists, so unmatched gp values
                        // keep the ungrouped list.
                        break;
                    }

                 }


                // Listedets is a field of the view, so the bound collection stays reachable after
                // this method returns; a new collection is built on each call instead of clearing
                // the old one.
                Listedets = new ObservableCollection<vdetficheprodchiffrage>(valuelist);

                // From here only the grid is touched; no further data is loaded or folded.
                pb.UpdateProgress(50);

                // The grid is re-bound on each call, replacing any rows shown by a previous run.
                gridControl.ItemsSource = Listedets;
                // Headers are set after binding so they reflect the axes chosen for this run;
                // libelle holds the first axis label and libelle2 the second in every populated
                // branch above.
                gridControl.Columns["libelle"].Header = lbl;
                gridControl.Columns["libelle2"].Header = lbl2;


                // The first column, in the grid's column order, whose field name contains
                // "libelle" becomes the grouping column; which one that is depends on the order
                // initcolumns gives the columns.
                var column = gridControl.Columns.FirstOrDefault(o => o.FieldName.Contains("libelle"));
                // If no such column exists, the grid shows the rows flat, with no grouping and no
                // group sums.
                if (column != null)
                {
                    // Grouping index 0 makes this column the top-level group, so rows sharing its
                    // value are gathered under one group row.
                    gridControl.GroupBy(column, 0, true);

                    if (gridControl.GroupSummary != null)
                    {
                        // The group summaries are cleared before adding, so calling Afficher again
                        // does not stack duplicate sums under each group.
                        gridControl.GroupSummary.Clear();
                    }

                    // Each group row shows the total of qtemanque in the qtemanque column. Format
                    // "0.###" shows at most three decimals and drops trailing zeros: 8 shows as 8,
                    // 2.5 as 2.5, and 1.23456 as 1.235.
                    gridControl.GroupSummary.Add(new GridSummaryItem
                    {
                        SummaryType = DevExpress.Data.SummaryItemType.Sum,
                        FieldName = "qtemanque",
                        DisplayFormat = "0.###",
                        ShowInColumn = "qtemanque",
                    });

                    // Same sum and format for qtedemande, shown under its own column, so each
                    // group row shows both demanded and missing totals.
                    gridControl.GroupSummary.Add(new GridSummaryItem
                    {
                        SummaryType = DevExpress.Data.SummaryItemType.Sum,
                        FieldName = "qtedemande",
                        DisplayFormat = "0.###",
                        ShowInColumn = "qtedemande",
                    });


                    // RefreshData makes the grid recompute its grouping and the new summaries on
                    // the current ItemsSource before the groups are expanded.
                    gridControl.RefreshData();
                    // Expanding every group shows all lines at once instead of only the group rows
                    // with their totals.
                    gridControl.ExpandAllGroups();

                }

                // Steps 60 and 100 follow each other with no work between them, so the bar jumps
                // to full once the grid is ready.
                pb.UpdateProgress(60);

                

                pb.UpdateProgress(100);


            }
            catch (Exception h)
            {
                // Only the exception message is shown; there is no retry, and the grid keeps
                // whatever state the failed run had reached.
                DXMessageBox.Show(h.Message);
            }

            // This runs after both success and failure, so the dialog opened at the start is
            // closed either way. The null check covers the case where pb was never assigned.
            if (pb != null)
            {
                // Closing the dialog ends the progress display for this run; the next call to
                // Afficher creates a new one.
                pb.Close();
            }

        }

      


    }
}
