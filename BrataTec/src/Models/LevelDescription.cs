/*
 * Plain data holder pairing a key and a level number with title and message text.
 */
using SQLite;

namespace BrataTec.Models
{
    public class LevelDescription
    {
        public int Key;

        public string Title;

        public string Message;

        public object OriginalObject;

        public int level;
    }
}
