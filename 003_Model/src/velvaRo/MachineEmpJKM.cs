/*
 * Holds one stored health-code record: ID, a Shenfenzheng string, JKCode, a nullable EveryDay
 * value, the PostJB and Response texts, a SourceType code and AddTime. Each property passes
 * straight to its backing field with no checks.
 */
using System;

namespace Model.velvaRo
{
    [Serializable]
    public class MachineEmpJKM
    {
        public MachineEmpJKM()
        { }

        private int _id;
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }
        private string _shenfenzheng;
        public string Shenfenzheng
        {
            set { _shenfenzheng = value; }
            get { return _shenfenzheng; }
        }
        private string _jkcode;
        public string JKCode
        {
            set { _jkcode = value; }
            get { return _jkcode; }
        }
        /// <summary>
        /// EveryDay is nullable, so having no value is distinct from 0.
        /// </summary>
        private int? _everyday;
        public int? EveryDay
        {
            set { _everyday = value; }
            get { return _everyday; }
        }
        private string _postjb;
        public string PostJB
        {
            set { _postjb = value; }
            get { return _postjb; }
        }
        private string _response;
        public string Response
        {
            set { _response = value; }
            get { return _response; }
        }
        private int _sourcetype;
        public int SourceType
        {
            set { _sourcetype = value; }
            get { return _sourcetype; }
        }
        /// <summary>
        /// AddTime is stamped from the local clock when the object is created, and a later set
        /// replaces it.
        /// </summary>
        private DateTime _addtime = DateTime.Now;
        public DateTime AddTime
        {
            set { _addtime = value; }
            get { return _addtime; }
        }
    }
}
