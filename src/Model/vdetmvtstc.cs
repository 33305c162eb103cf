/*
 * A flat record of one movement line holding produitid and produit2id, siteid, and modedocid with
 * doclibelle. It also holds the detid and docid it belongs to, separate decimal quantities for
 * vente, achat, transfert, inout and ecart, and dateoperation. No logic is attached.
 */
using System;

namespace Galvalia.Model
{
    public class vdetmvtstc
    {
        public long produitid { get; set; }
        public long produit2id { get; set; }
        public int siteid { get; set; }
        public int modedocid { get; set; }
        public string doclibelle { get; set; }
        public long detid { get; set; }
        public long docid { get; set; }
        public decimal qtevente { get; set; }
        public decimal qteachat { get; set; }
        public decimal qtetransfert { get; set; }
        public decimal qteinout { get; set; }
        public decimal qteecart { get; set; }
        public DateTime dateoperation { get; set; }
    }
}
