/*
 * Process-wide static dictionaries keyed by string, holding boolean flags and per-key task state
 * or lists of step, page and attendance-page entries. They are plain Dictionary instances with no
 * locking of their own, so any coordination between threads has to come from the code that uses
 * them.
 */
using System.Collections.Generic;

namespace DAL.torvoZa
{
    public static class TimerTaskLock
    {
        /// <summary>
        /// There are two separate flag maps, so each key can be flagged independently in each one.
        /// </summary>
        public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();
        public static Dictionary<string, bool> dbLockFK = new Dictionary<string, bool>();
    }

    public static class MacTaskLock
    {
        public static Dictionary<string, Model.torvoZa.MacTask> taskList = new Dictionary<string, Model.torvoZa.MacTask>();
    }


    public static class PersonRegistLock
    {
        public static Dictionary<string, List<Model.torvoZa.personRegist.personRegistStep>> taskList = new Dictionary<string, List<Model.torvoZa.personRegist.personRegistStep>>();
    }

    public static class MacPersonLock
    {
        public static Dictionary<string, List<Model.torvoZa.macperson.macpersonPage>> taskList = new Dictionary<string, List<Model.torvoZa.macperson.macpersonPage>>();
    }

       public static class AttendanceLock
    {
        public static Dictionary<string, List<Model.torvoZa.attendance.attendancePage>> taskList = new Dictionary<string, List<Model.torvoZa.attendance.attendancePage>>();
    }
}
