/*
 * Criteria object that GetCreglementsAsync sends as its JSON body; unset properties go out as JSON
 * nulls for the server to interpret.
 */
using System;
using System.Collections.Generic;

public class CreglementFilter
{
    public DateTime? DateDebut { get; set; }
    public DateTime? DateFin { get; set; }
    public DateTime? DateDebut2 { get; set; }
    public DateTime? DateFin2 { get; set; }
    public List<int>? ModeIds { get; set; }
    public List<int>? StatusIds { get; set; }

    // Par groupe
    public string? GroupeType { get; set; }
    public long? GroupeId { get; set; }
}
