/*
 * Plain record for one hall-of-fame row: rank, player id, name, score and locale.
 */
namespace CopyCat
{
    public class HallOfFameEntry
    {
        public int rank { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public int score { get; set; }
        public string locale { get; set; }
    }
}
