/*
 * Lighter record with the id, user id and date string also found in CYDiancan, plus Shitang and
 * Canci text; it does not inherit from or reference CYDiancan.
 */
namespace Model.WelleTra
{
    public class CYDiancanBase
    {
        private int _id;
        private int _userid;
        private string _riqi;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int UserId
        {
            get { return _userid; }
            set { _userid = value; }
        }
        public string Riqi
        {
            get { return _riqi; }
            set { _riqi = value; }
        }

        /// <summary>
        /// Both start null and are not tied to the backing fields above.
        /// </summary>
        public string Shitang { get; set; }
        public string Canci { get; set; }
    }
}
