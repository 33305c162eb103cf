/*
 * Data record for one station. It holds identifying strings (cpuid, adressemac,
 * volumeserialnumber, licenceid), module flags, licence state, an optional user and caisse, and
 * two lbtprint strings.
 */
namespace Galvalia.Model{
	using System;
	
	public class station 
    {
        public int stationid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public string cpuid { get; set; }
        public string adressemac { get; set; }
        public string volumeserialnumber { get; set; }
        public System.DateTime datecreation { get; set; }
        public string licenceid { get; set; }
        public bool modulecom { get; set; }
        public bool moduleprod { get; set; }
        public bool modulerh { get; set; }
        public Nullable<int> userid { get; set; }
        /// <summary>
        /// Paired with the nullable userid above; being virtual lets derived types override it.
        /// </summary>
        public virtual user user { get; set; }
        public bool licenseexpired { get; set; }
        public int periodeessai { get; set; }
        public string versioncom { get; set; }
        /// <summary>
        /// A nullable caisseid lets a station exist without a caisse, and the virtual caisse
        /// property holds the related object.
        /// </summary>
        public Nullable<int> caisseid { get; set; }
        public virtual caisse caisse { get; set; }
        public string urlapilbtprint { get; set; }
        public string apilbtprint { get; set; }

    }
}
