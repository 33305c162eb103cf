/*
 * Describes a flat listing row for cavoir documents. Related records (client, modepiece,
 * etatfacture, employee, user) appear as plain text next to their ids instead of as navigation
 * objects. The class has no constructor, so unlike cavoir every value starts at its type default.
 * It carries journalcaisseid and retourargent, which cavoir lacks, and leaves out cavoir's
 * transport, currency, type and in-memory tax fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Galvalia.Model
{
    public class cavoirsview
    {
        public long cavoirid { get; set; }
        public long clientid { get; set; }
        /// <summary>
        /// The client as text, while clientid holds the key value.
        /// </summary>
        public string client { get; set; }
        public int siteid { get; set; }
        public long cavoirnumero { get; set; }
        public string numerointerne { get; set; }
        public int modepieceid { get; set; }
        public string modepiece { get; set; }
        public int etatfactureid { get; set; }
        public string etatfacture { get; set; }
        public bool cloture { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime cavoirdate { get; set; }
        /// <summary>
        /// DataType(Currency) is display metadata only; it does not round or validate the stored
        /// decimal.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal totalbrutht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal vremise { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalnetht { get; set; }
        [DataType(DataType.Currency)]
        public decimal totaldc { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalfodec { get; set; }
        [DataType(DataType.Currency)]
        public decimal totaltva { get; set; }
        [DataType(DataType.Currency)]
        public decimal droittimbre { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }
        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalrs { get; set; }
        [DataType(DataType.Currency)]
        public decimal rspaye { get; set; }
        [DataType(DataType.Currency)]
        public decimal tauxrs { get; set; }
        public long? cbrid { get; set; }
        public long? cfactureid { get; set; }
        public string description { get; set; }
        public int? employeeid { get; set; }
        public string employee { get; set; }
        public int? userid { get; set; }
        public string user { get; set; }
        public long? cticketid { get; set; }
        public long bonachatid { get; set; }
        public decimal montantinit { get; set; }
        public DateTime? dateimpression { get; set; }
        public string raison { get; set; }
        public bool declare { get; set; }
        public DateTime? datedeclaration { get; set; }
        /// <summary>
        /// These two fields exist here but not on cavoir, so their values come from whatever source
        /// fills this row rather than from the document record.
        /// </summary>
        public long? journalcaisseid { get; set; }
        public bool retourargent { get; set; }

    }
}
