/*
 * Describes display settings for a tabular view: row height, fonts, colours, selection and summary
 * styling, and filter and sort switches. Column definitions (masterviewdet) and sort entries
 * (masterviewtrie) are attached through unmapped lists. The constructor seeds display defaults.
 * GetMasterviewInfo2 loads one view by id from a departmentContext and attaches its columns, while
 * GetMasterviewInfo and GetMasterviewInfo3 project queries to copies of the settings.
 * packmasterviews groups a view with observable collections of its columns and sort entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.Linq;

namespace Galvalia.Model
{
    /// <summary>
    /// All three members start as new empty instances, so callers can add columns and sort entries
    /// at once without null checks.
    /// </summary>
    public class packmasterviews
    {
        public masterview masterviews { get; set;  } = new masterview();
        public ObservableCollection<masterviewdet> masterviewdets { get; set;} = new ObservableCollection<masterviewdet>();
        public ObservableCollection <masterviewtrie> masterviewtries { get; set; } = new ObservableCollection<masterviewtrie>();
    }
    public class masterview
    {

        /// <summary>
        /// Gives a new view row height 30, Arial at size 12, no bold, a white background, a bold
        /// size 14 summary, both filter switches on, and showcriteria, hidefilterrow and
        /// trieascendant off. Values read from the database replace these for every mapped column.
        /// </summary>
        public masterview()
        {

            rowheight = 30;
            fontsize = 12;
            isgras = false;
            standard = false;
            fontfamily = "Arial";
            // Color.White.Name is the name string White, so backcolor holds a colour name here
            // while the selection colours hold hex strings.
            backcolor = System.Drawing.Color.White.Name;
            selectedrowcolor = "#00C000";
            selectedcontentrowcolor="#000000";
            
           
            backcolorsummary = "#FF3E1F1F";
            foregroundsummary = "#FFFFFF";
            fontsizesummary = 14;
            isgrassummary = true;
            allowfiltermulticolumn = true;
            allowfiltercolumn = true;
            showcriteria = false;
            hidefilterrow = false;
            trieascendant = false;
        }


        /// <summary>
        /// Loads one view and its column rows for the given id. Both lists are read with ToList, so
        /// those queries run inside the try. If no view has the id, FirstOrDefault yields null, the
        /// assignment to Mymasterviewdet throws, and the method returns null. Any database error
        /// also ends in null.
        /// </summary>
        public static masterview GetMasterviewInfo2(int masterviewid, departmentContext ctx )
        {

            try
            {

              var ss =  ctx.masterviews.Where(x => x.masterviewid == masterviewid).FirstOrDefault();

              var mymasterviewusers =  ctx.masterviewusers.Where(x => x.masterviewid == masterviewid).ToList();

               var mymasterviewdet =  ctx.masterviewdets.Where(x => x.masterviewid == masterviewid).ToList();



                ss.Mymasterviewdet = mymasterviewdet;


                return ss;




            }
            catch (Exception)
            {
                return null;

            }


        }


        /// <summary>
        /// Same copy as GetMasterviewInfo, plus Mymasterviewdet taken from the source row.
        /// </summary>
        public static IQueryable<masterview> GetMasterviewInfo3(IQueryable<masterview> query, IQueryable<masterviewuser>? query2 = null)
        {
            return query.Select(x => new masterview
            {
                masterviewid = x.masterviewid,
                libelle = x.libelle,
                classename = x.classename,
                tablename = x.tablename,

                rowheight = x.rowheight,
                fontfamily = x.fontfamily,
                fontsize = x.fontsize,
                fontcolor = x.fontcolor,
                isgras = x.isgras,
                backcolor = x.backcolor,
                standard = x.standard,
                selectedrowcolor = x.selectedrowcolor,
                selectedcontentrowcolor = x.selectedcontentrowcolor,
                isdefault = x.isdefault,
                ispublic = x.ispublic,
                filterrowposition = x.filterrowposition,
                allowfiltercolumn = x.allowfiltercolumn,
                allowresizecolumn = x.allowresizecolumn,
                allowSorting = x.allowSorting,
               
                titlesummary = x.titlesummary,
                backcolorsummary = x.backcolorsummary,
                foregroundsummary = x.foregroundsummary,
                isgrassummary = x.isgrassummary,
                fontsizesummary = x.fontsizesummary,
                allowfiltermulticolumn = x.allowfiltermulticolumn,
                Mymasterviewdet = x.Mymasterviewdet,
                filtermulticolumnposition = x.filtermulticolumnposition,
                showcriteria = x.showcriteria,
                hidefilterrow = x.hidefilterrow,
                trieascendant = x.trieascendant,




            });




        }
        /// <summary>
        /// showsummary, Mymasterviewdet and masterviewtrie are not copied, so each projected view
        /// needs its columns and sort entries loaded separately.
        /// </summary>
        public static IQueryable<masterview> GetMasterviewInfo(IQueryable<masterview> query)
        {
            return query.Select(x => new masterview
            {
                masterviewid = x.masterviewid,
                libelle = x.libelle,
                classename = x.classename,
                tablename = x.tablename,

                rowheight = x.rowheight,
                fontfamily = x.fontfamily,
                fontsize = x.fontsize,
                fontcolor = x.fontcolor,
                isgras = x.isgras,
                backcolor = x.backcolor,
                standard = x.standard,
                selectedrowcolor = x.selectedrowcolor,
                selectedcontentrowcolor = x.selectedcontentrowcolor,
                isdefault = x.isdefault,
                ispublic = x.ispublic,
                filterrowposition = x.filterrowposition,
                allowfiltercolumn = x.allowfiltercolumn,
                allowresizecolumn = x.allowresizecolumn,
                allowSorting = x.allowSorting,

                titlesummary = x.titlesummary,
                backcolorsummary = x.backcolorsummary,
                foregroundsummary = x.foregroundsummary,
                isgrassummary = x.isgrassummary,
                fontsizesummary = x.fontsizesummary,
                allowfiltermulticolumn = x.allowfiltermulticolumn,
                filtermulticolumnposition = x.filtermulticolumnposition,
                showcriteria = x.showcriteria,
                hidefilterrow = x.hidefilterrow,
                trieascendant = x.trieascendant,

               
                

            });




        }

        public int masterviewid { get; set; }
        public string libelle { get; set; }

        public string classename { get; set; }
        public string tablename { get; set; }

       
        public decimal rowheight { get; set; }
         public string fontfamily { get; set; }
       
        public decimal fontsize { get; set; }
       
        public  string fontcolor { get; set; }
       
        public  bool isgras { get; set; }
       
        public  string backcolor { get; set; }
       
        public  bool standard { get; set; }

       
        public  string selectedrowcolor { get; set; }
       
         public  string selectedcontentrowcolor { get; set; }

       

       
        public bool ispublic { get; set; }

        /// <summary>
        /// isdefault, Mymasterviewdet and masterviewtrie are not database columns; they are filled
        /// in memory, as GetMasterviewInfo2 does for Mymasterviewdet.
        /// </summary>
        [NotMapped]
        public bool isdefault { get; set; }

        [NotMapped]
        public List<masterviewdet> Mymasterviewdet { get; set; }

        [NotMapped]
        public List<masterviewtrie> masterviewtrie { get; set; }

       


        public string filterrowposition { get; set; }
       
        public bool allowresizecolumn { get; set; }
        public bool allowfiltercolumn { get; set; }

        public bool allowSorting { get; set; }

        public bool showsummary { get; set; }
       
        public string titlesummary { get; set; }
       
        public string backcolorsummary { get; set; }
       
        public string foregroundsummary { get; set; }
       
        public bool isgrassummary { get; set; }
       
        public decimal fontsizesummary { get; set; }
        /// <summary>
        /// DefaultValue is metadata only and assigns nothing; the true that a new instance sees
        /// comes from the constructor.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool allowfiltermulticolumn { get; set; }
       
        public int filtermulticolumnposition { get; set; }

       
        public bool showcriteria { get; set; }
        
        public bool hidefilterrow { get; set; }
        
        public bool trieascendant { get; set; }


       
    }
}
