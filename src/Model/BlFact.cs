/*
 * Holds three pairs of a number and a date under the bl names, with no behavior.
 */
using System;

namespace Galvalia.Model
{
    public class BlFact
    {
       public Int64 numbl { get; set; }
       public DateTime datebl { get; set; }
       public Int64 numbl2 { get; set; }
       public DateTime datebl2 { get; set; }
       public Int64 numbl3 { get; set; }
       public DateTime datebl3 { get; set; }
    }
}
