/*
 * A list of persons given only by string ID, each wrapped in an object with one id field.
 */
using System.Collections.Generic;

namespace Model.MegVii
{
    public class persons_listRoot
    {
        public List<person_id> person_id_list { get; set; }
    }
    public class person_id
    {
        public string id { get; set; }
    }
}
