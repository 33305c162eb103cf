/*
 * Holds a typedroit record with a code, abreviation, label, message and moduleid, plus three flags
 * that are not stored. GetInfo projects a query into new instances and sets autorise to the
 * opposite of bloque. Clone returns a shallow copy of an instance.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typedroit: ICloneable
    {
        public static IQueryable<typedroit> GetInfo(IQueryable<typedroit> query)
        {
            try
            {
                return query.Select(x => new typedroit
                {
                    typedroitid = x.typedroitid,
                    libelle = x.libelle,
                    code = x.code,
                    abreviation = x.abreviation,
                    message = x.message,
                    moduleid = x.moduleid,
                    bloque = x.bloque,
                    autorise= !x.bloque,
                    badge =x.badge,
                });
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        public object Clone()
        {
            // MemberwiseClone copies each field shallowly. Every field here is a value type or an
            // immutable string, so the copy shares no state that can change.
            return this.MemberwiseClone();
        }
        public int typedroitid { get; set; }
        public string code { get; set; }
        public string abreviation { get; set; }
        public string libelle { get; set; }
        public string message { get; set; }
        public int moduleid { get; set; }

        [NotMapped]
        public bool bloque { get; set; }
        /// <summary>
        /// DefaultValue does not set the property, so a new instance starts with autorise false
        /// until it is assigned.
        /// </summary>
        [NotMapped]
        [DefaultValue(true)]
        public bool autorise { get; set; }
        [NotMapped]
        public bool badge { get; set; }
    }
}
