/*
 * Stores one flat row of layout configuration for a list report, linked by reportlistid, with
 * section and control settings side by side. It mirrors the section and control fields of the
 * report layout rows, but it has no navigation to its parent and no cross-band or line-style
 * fields. It also drops a few trailing control fields and adds champ_name.
 */
namespace Galvalia.Model
{
  public  class reportlistconfig
    {
        public int reportlistconfigid { get; set; }
        /// <summary>
        /// This Required attribute applies to reportlistid, the next member, even though a blank
        /// line separates them.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]

        public int reportlistid { get; set; }
      
        public string section_type { get; set; }
        public string section_name { get; set; }
        public int section_height { get; set; }
        public bool section_keeptogether { get; set; }
        /// <summary>
        /// Section paddings are four separate ints, one per side, matching the four control
        /// paddings below.
        /// </summary>
        public int section_padding_left { get; set; }
        public int section_padding_right { get; set; }
        public int section_padding_top { get; set; }
        public int section_padding_bottom { get; set; }
        public string section_stylename { get; set; }
        public int section_level { get; set; }
        public string section_groupfields { get; set; }
        public string section_groupunion { get; set; }
        public bool section_repeateveryPage { get; set; }
        public bool section_printatbottom { get; set; }
        public string section_textalignment { get; set; }
        public string section_parent { get; set; }
        public string control_name { get; set; }
        public string control_type { get; set; }
        public string control_parent { get; set; }
        public string control_value { get; set; }
        public string control_text { get; set; }
        public string control_backcolor { get; set; }
        public string control_forecolor { get; set; }
        public string control_fontname { get; set; }
        public bool control_warp { get; set; }
        /// <summary>
        /// Font size is a float, so fractional sizes can be stored.
        /// </summary>
        public float control_fontsize { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public bool control_isblod { get; set; }
        public bool control_isunderline { get; set; }
        public bool control_ismultiline { get; set; }
        public string control_textformatstring { get; set; }
        /// <summary>
        /// Size is kept three ways: int width and height, float width and height, and a double
        /// control_weight. Nothing here keeps them in step.
        /// </summary>
        public int control_wight { get; set; }
        public int control_height { get; set; }
        public float control_wightf { get; set; }
        public float control_heightf { get; set; }
        public double control_weight { get; set; }
        public string control_textalignment { get; set; }
        public int control_padding_left { get; set; }
        public int control_padding_right { get; set; }
        public int control_padding_top { get; set; }
        public int control_padding_bottom { get; set; }
        public string control_borders { get; set; }
        public string control_borders_color { get; set; }
        /// <summary>
        /// Position mixes float coordinates for the table origin, bottom and right with int top and
        /// left.
        /// </summary>
        public float xrtable_x { get; set; }
        public float xrtable_y { get; set; }
        public int control_top { get; set; }
        public float control_bottom { get; set; }
        public int control_left { get; set; }
        public float control_right { get; set; }

        public string control_level0 { get; set; }
        public string control_level1 { get; set; }
        public string control_expression { get; set; }
        public string control_propertyName { get; set; }
        /// <summary>
        /// Independent of control_textformatstring above; the names differ only in letter case.
        /// </summary>
        public string control_textFormatString { get; set; }
        public string control_summaryrunning { get; set; }
        public string group_filed1 { get; set; }
        public string group_filed2 { get; set; }
        public string pageinfo { get; set; }
        public int angle { get; set; }
        public string linedirection { get; set; }

        /// <summary>
        /// champ_name is the only field here with no counterpart in the report layout rows.
        /// </summary>
        public string champ_name { get; set; }


    }
}
