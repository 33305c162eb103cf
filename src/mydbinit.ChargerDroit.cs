/*
 * Builds the list of rights for one userdroit. It copies the right types from initypedroits
 * through Clone, then sets each copy's bloque flag from the named flags of the userdroit. The
 * userdroitdets rows stored for that userdroit then override bloque and badge per right. With no
 * userdroit given, the result is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public static partial class mydbinit
    {
        /// <summary>
        /// Returns the adjusted clones, or null when uudroit is null. Any exception is swallowed,
        /// so the caller gets lsv as it stood when the error occurred.
        /// </summary>
        public static ObservableCollection<typedroit> chargerdroitbyid(userdroit uudroit=null)
        {
            ObservableCollection<typedroit> dtmemoir = initypedroits;
            ObservableCollection<typedroit> lsv = new ObservableCollection<typedroit>();
            try
            {
                
                // Changes are made on clones from Clone rather than on the items of initypedroits,
                // so setting bloque here does not touch that shared collection.
                lsv = new ObservableCollection<typedroit>((from objEntity in dtmemoir select (typedroit)objEntity.Clone()).ToList());
                // This check comes after cloning, so a null uudroit still pays for the copy before
                // returning null.
                if ((uudroit == null))
                {
                    return null;
                }


                // Each abbreviation is matched exactly, and only its first match is set. A right
                // type whose abbreviation is missing from the list is skipped, and clones with no
                // matching rule keep the bloque they were cloned with.
                var myd = lsv.Where(x => x.abreviation == "deletedocvente").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notdeletedocvente;
                }

                myd = lsv.Where(x => x.abreviation == "deletedocachat").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notdeletedocachat;
                }

                myd = lsv.Where(x => x.abreviation == "updatedocvente").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notupdatedocvente;
                }
                myd = lsv.Where(x => x.abreviation == "updatedocachat").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notupdatedocachat;
                }

                // Flags named without a "not" prefix grant a right, so they are negated:
                // showmargeht true gives bloque false.
                myd = lsv.Where(x => x.abreviation == "showmargeht").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = !uudroit.showmargeht;
                }

                myd = lsv.Where(x => x.abreviation == "showmargettc").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = !uudroit.showmargettc;
                }

                myd = lsv.Where(x => x.abreviation == "deletereglementvente").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notdeletereglement;
                }

                // Sale and purchase payment deletion both follow the single notdeletereglement
                // flag, and the two update rules below share notupdatereglement the same way.
                myd = lsv.Where(x => x.abreviation == "deletereglementachat").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notdeletereglement;
                }


                myd = lsv.Where(x => x.abreviation == "updatereglement").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notupdatereglement;
                }

                myd = lsv.Where(x => x.abreviation == "updatereglementachat").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notupdatereglement;
                }


                myd = lsv.Where(x => x.abreviation == "updatesitevente").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = !uudroit.updatesitevente;
                }

                myd = lsv.Where(x => x.abreviation == "showinfoachat").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notshowinfoachat;
                }

                myd = lsv.Where(x => x.abreviation == "showstock").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notshowstock;
                }

                myd = lsv.Where(x => x.abreviation == "updateclient").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notupdateclient;
                }


                myd = lsv.Where(x => x.abreviation == "showallstock").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = !uudroit.showallstock;
                }

                myd = lsv.Where(x => x.abreviation == "docventebysite").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = !uudroit.docventebysite;
                }

                myd = lsv.Where(x => x.abreviation == "updatesoldeclient").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = !uudroit.updatesoldeclient;
                }

                myd = lsv.Where(x => x.abreviation == "showinfovente").FirstOrDefault();
                if (myd != null)
                {
                    myd.bloque = uudroit.notshowinfovente;
                }
                // AsNoTracking loads the per-right overrides for this userdroitid without the
                // context tracking them, and they are only read here.
                List<userdroitdet> lsvright = (from x in mycontext.userdroitdets.AsNoTracking().Where(x => x.userdroitid == uudroit.userdroitid) select x).ToList();
                // This is a left join on typedroitid. A right with no stored row keeps the bloque
                // set above and its own badge, while a right with a row takes that row's bloque
                // and badge. If two rows share a typedroitid, the same clone appears twice and the
                // later row's values win.
                lsv = new ObservableCollection<typedroit>(
                     (from t1 in lsv
                     join t2 in lsvright on t1.typedroitid equals
                      t2.typedroitid into j1
                     from j2 in j1.DefaultIfEmpty()
                     select new
                     {
                         mydroit = t1,
                         bloque = j2 == null ? t1.bloque : j2.bloque,
                         badge = j2 == null ? t1.badge : j2.badge
                     }).Select(x =>
                     {
                         // The anonymous pair is mapped back onto the original clone object, so
                         // the result contains the same instances built above, now with their
                         // final bloque and badge.
                         typedroit mydroit = x.mydroit;
                         mydroit.bloque = x.bloque;
                         mydroit.badge = x.badge;
                         return mydroit;
                     }).ToList());


            }
            catch (Exception)
            {

            }

         

            // This is reached on success and after a swallowed exception. In the second case the
            // list can be only partly adjusted.
            return lsv;
        }
    }
}
