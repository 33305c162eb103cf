  /*
   * Plain data shapes with no behaviour: a DataSeries names a period and holds its labelled
   * DataPoints, and a comparatif row holds two values under a label, with their variations, an id
   * and an integer priority.
   */
  using System.Collections.ObjectModel;

  namespace Galvalia.Views
  {
      public class DataSeries
      {
          public string periodename { get; set; }
          public ObservableCollection<DataPoint> Values { get; set; }
      }
  
      public class DataPoint
      {
          public string libelle { get; set; }
          public decimal Value { get; set; }
      }
  
      public class comparatif
      {
          public int id { get; set; }
          public string libelle { get; set; }
          public int priorite { get; set; }
          public decimal valeur1 { get; set; }
          public decimal valeur2 { get; set; }
          public decimal vvariation { get; set; }
          public decimal pvariation { get; set; }
      }
  }
