/*
 * Serializable catalogue row with an id, a code, a name, a note, two optional decimal amounts, an
 * image address string, an enabled flag, and an operation time and user.
 */
using System;

namespace Model.WelleTra
{
    [Serializable]
    public class CYTaocanKu
    {
        private int _id;
        private string _tcdm;
        private string _tcmc;
        private string _beizhu;
        /// <summary>
        /// Jiage and Yukou are nullable, so either can be absent; code that adds or compares them
        /// has to handle null first.
        /// </summary>
        private Nullable<decimal> _jiage;
        private Nullable<decimal> _yukou;
        private string _imgurl;
        /// <summary>
        /// Starts false, so a new instance is disabled until Enabled is set.
        /// </summary>
        private bool _enabled;
        /// <summary>
        /// A non-nullable DateTime, so an unset instance reads DateTime.MinValue; CYDiancan keeps
        /// its OpTime as a string instead.
        /// </summary>
        private DateTime _optime;
        private string _opuser;

        public CYTaocanKu()
        {
        }
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Tcdm
        {
            get { return _tcdm; }
            set { _tcdm = value; }
        }
        public string Tcmc
        {
            get { return _tcmc; }
            set { _tcmc = value; }
        }
        public string Beizhu
        {
            get { return _beizhu; }
            set { _beizhu = value; }
        }
        public Nullable<decimal> Jiage
        {
            get { return _jiage; }
            set { _jiage = value; }
        }
        public Nullable<decimal> Yukou
        {
            get { return _yukou; }
            set { _yukou = value; }
        }
        public string ImgUrl
        {
            get { return _imgurl; }
            set { _imgurl = value; }
        }
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public DateTime OpTime
        {
            get { return _optime; }
            set { _optime = value; }
        }
        public string OpUser
        {
            get { return _opuser; }
            set { _opuser = value; }
        }
    }
}
