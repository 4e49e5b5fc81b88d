/*
 * Defines two sqlite-net row types: PROFILE, keyed by an int ID, with status and agent codes and
 * the photo as bytes; and CONFIG, string values keyed by a string KEY.
 */
using SQLite;

namespace M.Models
{
    public class PROFILE
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string NAME { get; set; }
        public string MOBILE { get; set; }
        public int SEX { get; set; }
        public string AGE { get; set; }
        public string OCCUPATION { get; set; }
        public string CITY { get; set; }
        public string INCOME { get; set; }
        public byte[] PHOTO { get; set; }
        public int STATUS { get; set; }
        public int AGENTID { get; set; }
    }

    public class CONFIG
    {
        [PrimaryKey]
        public string KEY { get; set; }
        public string VALUE { get; set; }
    }
}
