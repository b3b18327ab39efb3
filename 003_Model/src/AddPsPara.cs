/*
 * Settings holder with two string keys, three integers, three string values, one flag and five
 * decimal amounts, all plain auto-properties.
 */
namespace Model
{
    public class AddPsPara
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public int txfs { get; set; }
        public int txfsgs { get; set; }
        public int sbjl { get; set; }
        public string gjglypsd { get; set; }
        public string glypsd { get; set; }
        public string mjjspsd { get; set; }
        public bool htjc { get; set; }
        /// <summary>
        /// None of the five decimal values has a range check, so negative or zero amounts are
        /// stored as given.
        /// </summary>
        public decimal dbfz { get; set; }
        public decimal kzfz { get; set; }
        public decimal htfz { get; set; }
        public decimal chdfz { get; set; }
        public decimal zlfz { get; set; }


    }
}
