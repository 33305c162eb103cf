// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: the request bodies the program sends, with the members its
// callers fill (filterproduit: declarationtvaView.xaml.cs; CreglementFilter.cs; customfilters:
// CommandesModels.cs), and the answer envelope it reads (Services/MainResponseModel.cs).
using System;
using System.Collections.Generic;

namespace UrlwebApi
{
    public class MainResponseModel
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public object Content { get; set; }
        public object Content2 { get; set; }
    }

    public class FilterProduit
    {
        public long? produitid { get; set; }
        public List<int> familleid { get; set; }
        public List<int> sousfamilleid { get; set; }
        public List<int?> category4id { get; set; }
        public List<int?> categoryid { get; set; }
        public long? fournisseurid { get; set; }
        public List<int> siteid { get; set; }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
    }

    /// <summary>Sent by ApiClient with System.Text.Json (camelCase); Newtonsoft matches it by name.</summary>
    public class CreglementFilter
    {
        public DateTime? DateDebut { get; set; }
        public DateTime? DateFin { get; set; }
        public DateTime? DateDebut2 { get; set; }
        public DateTime? DateFin2 { get; set; }
        public List<int> ModeIds { get; set; }
        public List<int> StatusIds { get; set; }
        public string GroupeType { get; set; }
        public long? GroupeId { get; set; }
    }

    public class CustomFilters
    {
        public long clientid { get; set; }
        public int modeid { get; set; }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
    }
}
