/*
 * Stores one flat row of layout configuration for a report, linked by reportid and the report
 * navigation, with section, control and cross-band settings side by side in the same record.
 * Nothing stops many rows from sharing one reportid, each naming its own section or control. Only
 * reportname is required, so any other group of fields may stay empty, and the class checks
 * nothing about which group a row fills.
 */
namespace Galvalia.Model
{
    public class reportConfig
    {
        public int reportconfigid { get; set; }
        /// <summary>
        /// Plain id of the owning report; the report property below navigates to that same row.
        /// </summary>
        public int reportid { get; set; }
        public virtual report report { get; set; }
        /// <summary>
        /// Required makes validation reject a row whose reportname is null or empty; no other
        /// string in this class carries that check.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string reportname { get; set; }
        public string section_type { get; set; }
        public string section_name { get; set; }
        public int section_height { get; set; }
        public bool section_keeptogether { get; set; }
        /// <summary>
        /// Paddings are four separate ints, one per side, here for sections and again further down
        /// for controls.
        /// </summary>
        public int section_padding_left { get; set; }
        public int section_padding_right { get; set; }
        public int section_padding_top { get; set; }
        public int section_padding_bottom { get; set; }
        public string section_stylename { get; set; }
        /// <summary>
        /// section_level is an int and section_parent a string, so nesting is given by a name and a
        /// level rather than by object links.
        /// </summary>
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
        /// Font size is a float, so fractional sizes such as 9.5 can be stored.
        /// </summary>
        public float control_fontsize { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public bool control_isblod { get; set; }
        public bool control_isunderline { get; set; }
        public bool control_ismultiline { get; set; }
        public string control_textformatstring { get; set; }
        /// <summary>
        /// Size is kept three ways: int width and height, float width and height, and a double
        /// control_weight. Writing one of them does not update the others.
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
        /// Position mixes types: xrtable_x, xrtable_y, control_bottom and control_right are floats,
        /// while control_top and control_left are ints.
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
        /// Separate from control_textformatstring above; the two names differ only in letter case
        /// and hold independent values.
        /// </summary>
        public string control_textFormatString { get; set; }
        public string control_summaryrunning { get; set; }
        public string group_filed1 { get; set; }
        public string group_filed2 { get; set; }
        public string pageinfo { get; set; }
        /// <summary>
        /// angle holds whole numbers only; linedirection and linestyle are free text with no fixed
        /// set of values in this class.
        /// </summary>
        public int angle { get; set; }
        public string linedirection { get; set; }
        public string linestyle { get; set; }
        public string control_null_value { get; set; }
        public bool control_cangrow { get; set; }
        public string control_tag { get; set; }
        /// <summary>
        /// The xrcrossband fields give a band-spanning element its name, its start and end bands
        /// with their types, integer start and end points, a width and a type.
        /// </summary>
        public string xrcrossband_name { get; set; }
        public string xrcrossband_startband { get; set; }
        public string xrcrossband_endband { get; set; }
        public int xrcrossband_startpoint_x { get; set; }
        public int xrcrossband_startpoint_y { get; set; }
        public int xrcrossband_endpoint_x { get; set; }
        public int xrcrossband_endpoint_y { get; set; }
        public string xrcrossband_endband_type { get; set; }
        public string xrcrossband_startband_type { get; set; }
        public int xrcrossband_width { get; set; }
        public string xrcrossband_type { get; set; }
        
    }
}
