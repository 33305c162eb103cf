/*
 * Part of the complementcfacture window: nullable selection ids plus lookup lists of devise,
 * vehicule, employee, modalitereglement and agenceb records, all null until assigned.
 */
using Galvalia.Model;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Windows;
namespace Galvalia.Views;
public partial class complementcfacture : Window
{
    /// <summary>
    /// Each id is int?, so null stays distinct from any real id, zero included.
    /// </summary>
    public int? Mychauffeurid { get; set; }
    public int? Myvehiculeid { get; set; }
    public int? Mydeviseid { get; set; }
    public int? Mymodaliteid { get; set; }
    public int? Mybanqueid { get; set; }

    /// <summary>
    /// Same element type as Lookupagencebs but a separate property; assigning one leaves the other
    /// unchanged.
    /// </summary>
    public List<agenceb> banques { get; set; }

    public List<devise> Lookupdevises { get; set; }
    public List<vehicule> Lookupvehicules { get; set; }
    public List<employee> Lookupchauffeurs { get; set; }
    public List<modalitereglement> Lookupmodalitereglements { get; set; }
    public List<agenceb> Lookupagencebs { get; set; }
}
