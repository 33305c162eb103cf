/*
 * A department entity with an integer key, a name and a parameterless constructor.
 */
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Galvalia.Model
{
    public class department
    {
        public int departmentid { get; set; }
        public string name { get; set; }
        public department() { }
    }
}
