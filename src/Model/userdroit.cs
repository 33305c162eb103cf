/*
 * Models a rights profile: a name and description, several integer mode ids, two integer recul
 * values, a modeupdatetransfert integer and a set of boolean flags, many of them named as
 * negatives. GetInfo projects a query onto new userdroit objects and copies every property the
 * class declares, so each result carries the stored value of every one. user rows point at a
 * profile through userdroitid, and userdroitdet rows attach details to it.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;



namespace Galvalia.Model
{
    public class userdroit
    {

        /// <summary>
        /// The projection lists the properties one by one, so a property added to the class reads
        /// as its default in GetInfo results until it is also added here. Any exception while
        /// composing the query returns null, and callers must handle that.
        /// </summary>
        public static IQueryable<userdroit> GetInfo(IQueryable<userdroit> query)
        {
            try
            {
                // notupdatedocregle, notacceptnonaffecte and lettrageauto are copied as well, so rows
                // from this query hold the stored values for them.
                return query.Select(x => new userdroit
                {
                    userdroitid = x.userdroitid,
                    libelle = x.libelle,
                    description = x.description,
                    modedevisid = x.modedevisid,
                    modecommandeid = x.modecommandeid,
                    modeblid = x.modeblid,
                    modefactureid = x.modefactureid,
                    modereglementid = x.modereglementid,
                    reculventeid = x.reculventeid,
                    reculachatid = x.reculachatid,
                    notdeletedocvente = x.notdeletedocvente,
                    notdeletedocachat = x.notdeletedocachat,
                    notupdatedocvente = x.notupdatedocvente,
                    notupdatedocachat = x.notupdatedocachat,
                    showmargeht = x.showmargeht,
                    showmargettc = x.showmargettc,
                    notupdatereglement = x.notupdatereglement,
                    notdeletereglement = x.notdeletereglement,
                    updatesitevente = x.updatesitevente,
                    notshowinfoachat = x.notshowinfoachat,
                    notshowstock = x.notshowstock,
                    notbackoffice = x.notbackoffice,
                    notcaisse = x.notcaisse,
                    notupdateclient = x.notupdateclient,
                    showallstock = x.showallstock,
                    docventebysite = x.docventebysite,
                    updatesoldeclient = x.updatesoldeclient,
                    notshowinfovente = x.notshowinfovente,
                    notupdatedocregle = x.notupdatedocregle,
                    notacceptnonaffecte = x.notacceptnonaffecte,
                    lettrageauto = x.lettrageauto,
                    modeupdatetransfert= x.modeupdatetransfert

                });
            }
            catch (Exception ex)
            {
                return (null);
            }
        }



        public int userdroitid { get; set; }

        public string libelle { get; set; }
        public string description { get; set; }

        /// <summary>
        /// These ids are plain integers with no navigation property, so nothing in this class ties
        /// them to another table.
        /// </summary>
        public int modedevisid { get; set; }
        public int modecommandeid { get; set; }
        public int modeblid { get; set; }
        public int modefactureid { get; set; }
        public int modereglementid { get; set; }

        public int reculventeid { get; set; }
        public int reculachatid { get; set; }
        /// <summary>
        /// Each flag defaults to false, so a userdroit created in code starts with every flag off,
        /// the negatively named ones included.
        /// </summary>
        public bool notdeletedocvente { get; set; }
        public bool notdeletedocachat { get; set; }
        public bool notupdatedocvente { get; set; }
        public bool notupdatedocachat { get; set; }
        public bool showmargeht { get; set; }
        public bool showmargettc { get; set; }
        public bool notupdatereglement { get; set; }
        public bool notdeletereglement { get; set; }
        public bool updatesitevente { get; set; }
        public bool notshowinfoachat { get; set; }
        public bool notshowstock { get; set; }
        public bool notbackoffice { get; set; }
        public bool notcaisse { get; set; }
        public bool showallstock { get; set; }
        public bool notupdateclient { get; set; }
        /// <summary>
        /// A property of this name on mydbinit.CurrentUserdroit forms one half of the site filter
        /// in vcollbontransfertsview.GetbtInfo.
        /// </summary>
        public bool docventebysite { get; set; }
        public bool updatesoldeclient { get; set; }
        public bool notshowinfovente { get; set; }
        public bool notupdatedocregle { get; set; }
        public bool notacceptnonaffecte { get; set; }
        public bool lettrageauto { get; set; }
        public int modeupdatetransfert { get; set; }



    }
}
