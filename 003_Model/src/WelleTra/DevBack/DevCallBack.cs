/*
 * Base shape for device callback data, extended by DevCallBack_Addperson; every field is a string
 * except consume_finish_voice_type.
 */
namespace Model.WelleTra.DevBack
{
    public class DevCallBack
    {
       public string build_time { get; set; }
       public int consume_finish_voice_type { get; set; }
       public string customer { get; set; }
       public string dev_id { get; set; }
       public string faceCount { get; set; }
       public string fireware { get; set; }
       public string ip { get; set; }
       public string mac { get; set; }
       public string model { get; set; }
       public string noncestr { get; set; }
       public string personCount { get; set; }
       public string serialno { get; set; }
       public string sign { get; set; }
       /// <summary>
       /// time and wallet_consume_mode are strings here, whereas DevCallBack_Infoquery types them
       /// as long and int, so the two shapes are not interchangeable.
       /// </summary>
       public string time { get; set; }
       public string total { get; set; }
       public string transaction_id { get; set; }
       public string version { get; set; }
       public string wallet_consume_mode { get; set; }
    }
}
