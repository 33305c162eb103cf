/*
 * Plain data record with an empty constructor, so every field starts at its type default: zero for
 * the numbers, false for isbloque and null for the strings.
 */
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class tarif
    {
        public tarif()
        {  
        }
        public int tarifid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public int priorite { get; set; }
        public decimal remise { get; set; }
        public bool isbloque { get; set; }
        
    }
}
